using UnityEngine;

/// <summary>
/// The battle's game-state machine. A battle enters GAME_IN_PROGRESS when BattleManager begins it,
/// CHECK_BATTLE_RESULT when BattleManager detects an end condition, and GAME_END when
/// DisableGameManager is called. Listeners of OnGameStateChange see DEINIT of the old state and
/// INIT of the new one on each change, then PROGRESS every frame while a battle runs.
/// </summary>
public class GameManager : BaseSingletonObject
{
    public enum EGameState
    {
        GAME_NONE,
        GAME_IN_PROGRESS,
        CHECK_BATTLE_RESULT,
        GAME_END
    }

    public delegate void GameStateChangeHandler(EGameState state, StateMachine.StateMachinePhase phase);
    public event GameStateChangeHandler OnGameStateChange = delegate { };

    private StateMachine _stateMachine;
    private bool _bEnabled = false;

    protected override void InitInternal()
    {
        base.InitInternal();

        _stateMachine = new StateMachine((int)EGameState.GAME_NONE, StateMachine.StateMachinePhase.PROGRESS);
        _stateMachine.OnProcessStateAndPhase += OnProcessStateAndPhase;
        _bEnabled = false;

        Singleton.BattleManager.OnBattleBegin += OnBattleBegin;
        Singleton.BattleManager.OnBattleEndConditionDetected += OnBattleEndConditionDetected;
    }

    protected override void DeinitInternal()
    {
        if (Singleton.BattleManager != null)
        {
            Singleton.BattleManager.OnBattleBegin -= OnBattleBegin;
            Singleton.BattleManager.OnBattleEndConditionDetected -= OnBattleEndConditionDetected;
        }

        if (_stateMachine != null)
        {
            _stateMachine.ClearOnProcessStateAndPhase();
            _stateMachine = null;
        }
        _bEnabled = false;

        base.DeinitInternal();
    }

    /// <summary>
    /// Runs the state machine only while a battle is on.
    /// </summary>
    public void Update()
    {
        if (_bEnabled && _stateMachine != null)
        {
            _stateMachine.Update();
        }
    }

    public EGameState GetState()
    {
        if (_stateMachine == null)
        {
            return EGameState.GAME_NONE;
        }
        return (EGameState)_stateMachine.GetCurrentState();
    }

    /// <summary>
    /// True from the battle's start until DisableGameManager, including the result check.
    /// </summary>
    public bool IsBattleInProgress()
    {
        EGameState state = GetState();
        return state == EGameState.GAME_IN_PROGRESS || state == EGameState.CHECK_BATTLE_RESULT;
    }

    /// <summary>
    /// Ends the running battle (GAME_END) and stops the state machine; does nothing when no battle
    /// runs.
    /// </summary>
    public void DisableGameManager()
    {
        if (IsBattleInProgress())
        {
            _stateMachine.ChangeState((int)EGameState.GAME_END);
        }
        _bEnabled = false;
    }

    /// <summary>
    /// The battle and replay layouts forward every button press here; the game state does not
    /// change on buttons, so the press is only logged with the state it came in.
    /// </summary>
    public void OnGuiButtonPressed(GameObject button)
    {
        Debug.Log("GameManager: button " + button.name + " pressed in " + GetState());
    }

    private void OnBattleBegin()
    {
        _bEnabled = true;
        _stateMachine.ChangeState((int)EGameState.GAME_IN_PROGRESS, true);
    }

    private void OnBattleEndConditionDetected()
    {
        if (GetState() == EGameState.GAME_IN_PROGRESS)
        {
            _stateMachine.ChangeState((int)EGameState.CHECK_BATTLE_RESULT);
        }
    }

    private void OnProcessStateAndPhase(StateMachine.StatePhaseDesc statePhaseDesc)
    {
        OnGameStateChange((EGameState)statePhaseDesc.state, statePhaseDesc.phase);
    }
}
