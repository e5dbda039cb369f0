/// <summary>
/// Machine state.
///</summary>
public class StateMachine
{
    public delegate void ProcessStateAndPhaseHandler(StatePhaseDesc statePhaseDesc);

    public event ProcessStateAndPhaseHandler OnProcessStateAndPhase = delegate {};

    private StatePhaseDesc _stateAndPhase;

    private TimeMachine.TimeMode _timeMode = TimeMachine.TimeMode.TIME_GAME;

    private int _initState;
    private StateMachinePhase _initPhase;

    /// <summary>
    /// State defaults to the value of INIT cast to int, and the phase to PROGRESS.
    /// </summary>
    public StateMachine(int state = (int)StateMachinePhase.INIT, StateMachinePhase phase = StateMachinePhase.PROGRESS)
    {
        _initState = state;
        _initPhase = phase;
        ResetStateMachine();
    }

    public void SetTimeMode(TimeMachine.TimeMode timeMode)
    {
        _timeMode = timeMode;
    }

    public void ClearOnProcessStateAndPhase()
    {
        OnProcessStateAndPhase = delegate {};
    }

    public void ResetStateMachine()
    {
        _stateAndPhase.state = _initState;
        _stateAndPhase.phase = _initPhase;
    }

    /// <summary>
    /// Counts time and frames in the chosen clock, then passes a copy of the descriptor to handlers
    /// each call.
    /// </summary>
    public void Update()
    {
        if (_timeMode == TimeMachine.TimeMode.TIME_GAME)
        {
            _stateAndPhase.timeInState += Singleton.TimeMachine.deltaTimeGame;
            _stateAndPhase.timeInPhase += Singleton.TimeMachine.deltaTimeGame;

            // Per Game time machine. Dividing by 0 is bad, bad, bad.
            if (Singleton.TimeMachine.deltaTimeGame > 0)
            {
                _stateAndPhase.framesInState += 1;
                // start frames count from second call. In Unity first call of Update take place as first call of Awake() too early for some of the profiles.
                if (_stateAndPhase.framesInState > 1)
                {
                    _stateAndPhase.framesInPhase += 1;
                }
            }
        }
        else
        {
            _stateAndPhase.timeInState += Singleton.TimeMachine.deltaTimeReal;
            _stateAndPhase.timeInPhase += Singleton.TimeMachine.deltaTimeReal;

            _stateAndPhase.framesInState += 1;
            // start frames count from second call. In Unity first call of Update take place as first call of Awake() too early for some of the profiles.
            if (_stateAndPhase.framesInState > 1)
            {
                _stateAndPhase.framesInPhase += 1;
            }
        }

        ProcessStateAndPhase(_stateAndPhase);
    }

    private void ProcessStateAndPhase(StatePhaseDesc statePhaseDesc)
    {
        OnProcessStateAndPhase(statePhaseDesc);
    }

    /// <summary>
    /// Handlers see DEINIT for the old state, then INIT for the new one; a same-state request does
    /// nothing unless forced.
    /// </summary>
    public void ChangeState(int newState, bool bForce = false)
    {
        if (!bForce && _stateAndPhase.state == newState)
            return;

        _stateAndPhase.timeInPhase = 0;
        _stateAndPhase.framesInPhase = 0;
        _stateAndPhase.phase = StateMachinePhase.DEINIT;
        ProcessStateAndPhase(_stateAndPhase);

        _stateAndPhase.timeInState = 0;
        _stateAndPhase.framesInState = 0;
        _stateAndPhase.state = newState;
        _stateAndPhase.phase = StateMachinePhase.INIT;
        ProcessStateAndPhase(_stateAndPhase);

        // Calling ChangeState from an INIT handler sets a new phase, and that phase is then kept
        // as it is.
        if (_stateAndPhase.phase == StateMachinePhase.INIT)
        {
            _stateAndPhase.phase = StateMachinePhase.PROGRESS;
        }
    }

    /// <summary>
    /// Only marks the phase; handlers see DONE on the next Update.
    /// </summary>
    public void StateAccomplished()
    {
        _stateAndPhase.timeInPhase = 0;
        _stateAndPhase.framesInPhase = 0;

        _stateAndPhase.phase = StateMachinePhase.DONE;
    }

    public int GetCurrentState()
    {
        return _stateAndPhase.state;
    }

    public StateMachinePhase GetCurrentPhase()
    {
        return _stateAndPhase.phase;
    }

    public enum StateMachinePhase
    {
        INIT,
        PROGRESS,
        DONE,
        DEINIT
    };

    public struct StatePhaseDesc
    {
        public int state;
        public StateMachinePhase phase;

        // How many frames are gone?
        public int framesInState;
        // How much time exactly is gone?
        public float timeInState;

        // How many frames are gone?
        public int framesInPhase;
        // How much time exactly is gone?
        public float timeInPhase;
    };
}
