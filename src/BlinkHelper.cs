/*
 * Scrolls a blink texture across this object's first material on a timed loop, driven by a
 * StateMachine that Update ticks every frame. Awake creates the machine and routes its callback to
 * OnProcessStateAndPhase, and Start picks the material and enters WAIT_FOR_BLINK. WAIT_FOR_BLINK
 * waits a random time, then BLINK_IN_PROGRESS slides the texture offset until it leaves the range
 * -1..1 and control returns to waiting.
 */
using UnityEngine;


public class BlinkHelper: MonoBehaviour
{
	public enum BlinkMode
	{
		BLINK_VERTICAL,
		BLINK_HORIZONTAL,
	}

	private enum BlinkState
	{
		INIT,
		BLINK_IN_PROGRESS,
		WAIT_FOR_BLINK,
	}

	/// <summary>
	/// Each frame it is multiplied by the time spent in the phase and added to the offset, so the
	/// step grows as the blink runs. The negative default moves the offset from 1 toward -1.
	/// </summary>
	public float BlinkSpeed = -0.04f;
	public float MinWaitTime = 2.0f;
	public float MaxWaitTime = 5.0f;
	public BlinkMode mode = BlinkMode.BLINK_HORIZONTAL;

	private Vector2 _UVPosition;
	private float _dWaitTime;

	private Material material;
	private StateMachine _stateMachine;

	void Awake()
	{
		_stateMachine = new StateMachine();
		_stateMachine.SetTimeMode(TimeMachine.TimeMode.TIME_ENGINE);
		_stateMachine.OnProcessStateAndPhase += OnProcessStateAndPhase;
	}

	void Start()
	{
		if (mode == BlinkMode.BLINK_HORIZONTAL)
			_UVPosition = new Vector2(1.0f, 0.0f);
		else if (mode == BlinkMode.BLINK_VERTICAL)
			_UVPosition = new Vector2(0.0f, 1.0f);

		material = gameObject.GetComponent<MeshRenderer>().materials[0];
		// Without a material the state machine is never started, so nothing blinks.
		if (material != null)
			ChangeState(BlinkState.WAIT_FOR_BLINK);
	}

	private void OnProcessStateAndPhase(StateMachine.StatePhaseDesc statePhaseDesc)
	{
		switch ((BlinkState)statePhaseDesc.state)
		{
		case BlinkState.WAIT_FOR_BLINK:
		{
			if (statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT)
			{
				// A new random wait between MinWaitTime and MaxWaitTime is drawn on every cycle.
				_dWaitTime = MathUtils.Random.Range(MinWaitTime, MaxWaitTime);
			}
			if (statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS)
			{
				if (statePhaseDesc.timeInPhase > _dWaitTime)
					ChangeState(BlinkState.BLINK_IN_PROGRESS);
			}
		}
		break;
		case BlinkState.BLINK_IN_PROGRESS:
		{
			if (statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT)
			{
				if (mode == BlinkMode.BLINK_HORIZONTAL)
					_UVPosition = new Vector2(1.0f, 0.0f);
				else if (mode == BlinkMode.BLINK_VERTICAL)
					_UVPosition = new Vector2(0.0f, 1.0f);
			}
			if (statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS)
			{
				if (mode == BlinkMode.BLINK_HORIZONTAL)
					_UVPosition.x += BlinkSpeed * statePhaseDesc.timeInPhase;
				else if (mode == BlinkMode.BLINK_VERTICAL)
					_UVPosition.y += BlinkSpeed * statePhaseDesc.timeInPhase;

				material.mainTextureOffset = _UVPosition;
				// Horizontal mode starts at x = 1 and y = 0, so with the default negative speed
				// the cycle ends once x drops below -1.
				if (_UVPosition.x > 1.0f || _UVPosition.x < -1.0f || _UVPosition.y > 1.0f || _UVPosition.y < -1.0f)
					ChangeState(BlinkState.WAIT_FOR_BLINK);
			}
		}
		break;
		}
	}

	void Update()
	{
		_stateMachine.Update();
	}

	private void ChangeState(BlinkState state)
	{
		_stateMachine.ChangeState((int)state);
	}
}
