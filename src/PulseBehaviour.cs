using UnityEngine;

public class PulseBehaviour : MonoBehaviour
{
	// The duration of one pulse phase
	public float pulseTime = 1.0f;

	// The starting scale of pulsing
	public float startingScale = 1.0f;

	// The ending scale of pulsing
	public float endingScale = 2.0f;

	public delegate void PulseMaxScaleReached(GameObject go);
	/// <summary>
	/// An empty handler is assigned so the event can be raised without a null check.
	/// </summary>
	public event PulseMaxScaleReached OnPulseMaxScaleReached = (GameObject go) => {};

	private Vector3 _defaultScale3f = Vector3.zero;

	public enum PulseState
	{
		IDLE = 0,
		INCREASE_SCALE,
		DECREASE_SCALE
	}

	private float _pulseProgress = 0;
	private PulseState _currentState;
	private float _newScale = 1.0f;

	// The pulsing is done just once ?
	private bool _bPulseOnce = false;
	// By setting this value true, the pulsing will be done in the last cycle and go back to the idle state
	private bool _bGoToIdle = false;

	private void Awake()
	{
		_defaultScale3f = this.transform.localScale;
	}

	public PulseState GetPulseState()
	{
		return _currentState;
	}

	// The pulse behaviour will work once
	public void PulseOnce()
	{
		_bPulseOnce = true;
		_bGoToIdle = false;

		EnablePulsing (true);
	}
	// Throwing the switch !!
	public void EnablePulsing(bool bEnable)
	{
		if(bEnable)
		{
			_bGoToIdle = false;
			if( _currentState == PulseState.IDLE )
			{
				// The scale at enable time becomes the rest scale that stopping returns to.
				_defaultScale3f = this.transform.localScale;
				
				_pulseProgress = 0;
				ChangeState( PulseState.INCREASE_SCALE );
			}
		}
		else
		{
			// Indicate that we will go back to the idle state in the last cycle
			_bGoToIdle = true;
		}
	}

	private void ChangeState(PulseState newState)
	{
		_currentState = newState;
	}

	private void Update()
	{
		switch(_currentState)
		{
		case PulseState.INCREASE_SCALE:
			_pulseProgress += Singleton.TimeMachine.deltaTimeReal / pulseTime;
			_newScale = Evaluate( startingScale, endingScale, _pulseProgress );

			if(_bGoToIdle)
			{
				// A negative product means the new scale and the current scale lie on opposite
				// sides of the rest scale, so this frame crosses it.
				if( (_newScale - _defaultScale3f.x) * (this.transform.localScale.x - _defaultScale3f.x) < 0 )
				{
					this.transform.localScale = _defaultScale3f;
					ChangeState( PulseState.IDLE );
					break;
				}
			}

			this.transform.localScale = new Vector3( _newScale, _newScale, this.transform.localScale.z );

			if(_pulseProgress >= 1.0f )
			{
				// Raised once per cycle, at the top of the growing phase, before the shrink
				// starts.
				OnPulseMaxScaleReached( this.gameObject );
				_pulseProgress = 0;
				ChangeState( PulseState.DECREASE_SCALE );
			}
			break;
		case PulseState.DECREASE_SCALE:
			_pulseProgress += Singleton.TimeMachine.deltaTimeReal / pulseTime;
			_newScale = Evaluate( startingScale, endingScale, 1.0f - _pulseProgress );

			if(_bGoToIdle)
			{
				// Here the test also accepts zero, so landing exactly on the rest scale while
				// shrinking stops too.
				if( (_newScale - _defaultScale3f.x) * (this.transform.localScale.x - _defaultScale3f.x) <= 0 )
				{
					this.transform.localScale = _defaultScale3f;
					ChangeState( PulseState.IDLE );
					break;
				}
			}

			this.transform.localScale = new Vector3( _newScale, _newScale, this.transform.localScale.z );

			if(_pulseProgress >= 1.0f )
			{
				_pulseProgress = 0;
				if(_bPulseOnce)
				{
					ChangeState( PulseState.IDLE );
					_bPulseOnce = false;
				}
				else
				{
					ChangeState( PulseState.INCREASE_SCALE );
				}
			}
			break;
		case PulseState.IDLE:
			_bGoToIdle = false;
			break;
		}
	}

	/// <summary>
	/// Maps 0..1 progress to a scale between startingScale and endingScale; subclasses replace the
	/// shape.
	/// </summary>
	protected virtual float Evaluate(float startingScale, float endingScale, float pulseProgress)
	{
		return Mathf.Lerp( startingScale, endingScale, MathUtils.Progress.Linear( pulseProgress ) );
	}
}
