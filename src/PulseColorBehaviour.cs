/*
 * Swings a BaseGraphicControl's color between colorFrom and colorTo and back, each leg taking
 * fPulsePeriodTime seconds of real time, until disabled. Only red, green and blue are
 * interpolated. The alpha of the color passed on is never assigned in this class, so it keeps the
 * field's default. Enabling does not reset progress or apply a first step, and Update skips the
 * call when no control was found.
 */
using UnityEngine;

public class PulseColorBehaviour : MonoBehaviour 
{
	private float _fProgress;
	private PulseState _currentState;
	private Color _curreentColor;

	//The period time of pulsing
	public float fPulsePeriodTime = 1.0f;

	//Starting color of pulsing
	public Color colorFrom = Color.black;

	//Ending color of pulsing
	public Color colorTo = Color.white;

	private BaseGraphicControl _graphicControl;

	public enum PulseState
	{
		IDLE = 0,
		COLOR_UP,
		COLOR_DOWN
	}

	/// <summary>
	/// Runs before the first Update, so an EnablePulse call made before this point is undone by the
	/// reset to IDLE.
	/// </summary>
	private void Start()
	{
		_fProgress = 0;
		_currentState = PulseState.IDLE;
	}

	//Enable the switch
	public void EnablePulse(bool bEnable, bool bUseDefaultColor = true)
	{		
		_graphicControl = this.gameObject.GetComponent<BaseGraphicControl> ();
		if(bUseDefaultColor && _graphicControl != null)
		{
			colorFrom = _graphicControl.GetTK2DDefaultColor();
		}

		if(bEnable)
		{			
			// Progress is not reset, so re-enabling continues the cycle from where it stopped.
			_currentState = PulseState.COLOR_UP;
		}
		else
		{
			_currentState = PulseState.IDLE;
			if(_graphicControl != null)
			{
				_graphicControl.RestoreTK2DDefaultColor(false, false);
			}
		}
		//To avoid zero divide
		if( fPulsePeriodTime <= 0 )
		{
			_currentState = PulseState.IDLE;
			DebugUtils.LogWarning("Period must be greater than 0");
		}
	}

	private void Update()
	{
		if(_currentState == PulseState.IDLE)
		{
			return;
		}

		if(_currentState == PulseState.COLOR_UP)
		{
			_fProgress += Singleton.TimeMachine.deltaTimeReal;
		}
		else if(_currentState == PulseState.COLOR_DOWN)
		{
			_fProgress -= Singleton.TimeMachine.deltaTimeReal;
		}

		// Progress bounces between 0 and fPulsePeriodTime. With a period of 2, reaching 2.03
		// clamps to 2 and turns downward; dropping below 0 clamps to 0 and turns upward.
		if(_fProgress >= fPulsePeriodTime)
		{
			_fProgress = fPulsePeriodTime;
			_currentState = PulseState.COLOR_DOWN;
		}
		else if(_fProgress <= 0)
		{
			_fProgress = 0;
			_currentState = PulseState.COLOR_UP;
		}

		float fPercent = _fProgress / fPulsePeriodTime;
		
		// With colorFrom black, colorTo white and fPercent 0.5, each of r, g and b becomes 0.5.
		_curreentColor.r = Mathf.Lerp (colorFrom.r, colorTo.r, fPercent);
		_curreentColor.g = Mathf.Lerp (colorFrom.g, colorTo.g, fPercent);
		_curreentColor.b = Mathf.Lerp (colorFrom.b, colorTo.b, fPercent);

		if(_graphicControl != null)
		{
			_graphicControl.SetColor (_curreentColor, false,  true, false);
		}
	}
}
