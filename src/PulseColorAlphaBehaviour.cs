/*
 * Swings a BaseGraphicControl's color between colorFrom and colorTo: it rises over
 * fPulsePeriodTime seconds of real time, falls back over the same time, and repeats until
 * disabled. EnablePulse finds the control on the same object, can take its default color as
 * colorFrom, and runs one Update immediately so the color changes in the same frame. Disabling
 * restores the control's default color. All four channels, alpha included, are interpolated.
 */
using UnityEngine;

public class PulseColorAlphaBehaviour : MonoBehaviour 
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

	private void Awake()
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
			_currentState = PulseState.COLOR_UP;
			_fProgress = 0;
			// Applies the first step in this frame rather than waiting for the next one.
			Update();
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

		// Progress bounces between 0 and fPulsePeriodTime. With a period of 1, reaching 1.02
		// clamps to 1 and turns downward; dropping to -0.01 clamps to 0 and turns upward.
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

		// fPercent runs from 0 to 1 over each half of the cycle; for example, 0.25 s into a 1 s
		// period gives a color a quarter of the way to colorTo.
		float fPercent = _fProgress / fPulsePeriodTime;

		_curreentColor = Color.Lerp (colorFrom, colorTo, fPercent);

		_graphicControl.SetColor (_curreentColor, true, true, false);
	}
}
