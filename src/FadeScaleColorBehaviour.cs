/*
 * Pulses a tk2d sliced sprite once per cycle of cycleTime real seconds. delayTime seconds into
 * each cycle the sprite is shown. Over the next fadeTime seconds it grows from startingScale to
 * endingScale times the dimensions saved in Awake, while its alpha drops. EnableFading(true)
 * restarts the cycle, and EnableFading(false) stops further pulses and restores the saved size and
 * the default colour.
 */
using UnityEngine;

public class FadeScaleColorBehaviour : MonoBehaviour
{
	#region Private Fields

	public float fadeTime=1.0f;
	public float cycleTime=3.0f;
	public float delayTime=0;
	public float startingScale=1.0f;
	public float endingScale=2.0f;

	public Color defaultColor;

	private Vector3 _defaultDimensions2f = Vector2.one;
	private float _newScale=1;
	private float _cycleProgress=0;
	private float _fadeProgress=0;
	private tk2dSlicedSprite slicedSprite;
	private bool _bCanReset=false;
	private bool _bFadeInProgress=false;
	private bool _bFadingEnabled=true;
	#endregion
	#region GameObject
	private void Awake()
	{
		slicedSprite=gameObject.GetComponent<tk2dSlicedSprite>();
		if(slicedSprite==null)
		{
			DebugUtils.LogError("gameObject with FadeScaleColorBehaviour doesn't contain tk2dSlicedSprite component!");
		}
		else
		{
			_defaultDimensions2f = slicedSprite.dimensions;
		}
	}

	public void EnableFading( bool bEnable )
	{
		if ( slicedSprite != null )
		{
			if ( bEnable == true )
			{
				_cycleProgress=0;
				_bCanReset=true;
				_bFadingEnabled=true;
				// The sprite stays hidden until the delay point of the restarted cycle, where
				// Update shows it again.
				slicedSprite.enabled=false;
			}
			else
			{
				_bFadingEnabled=false;
				_bCanReset=false;
				slicedSprite.dimensions = _defaultDimensions2f;
				slicedSprite.color= defaultColor;
			}
		}
	}

	void Update()
	{

		_cycleProgress+= Singleton<TimeMachine>.Instance.deltaTimeReal/cycleTime;

		// Both sides are fractions of a cycle, so cycleTime 3 and delayTime 1.5 start the pulse
		// 1.5 seconds in. Clearing _bCanReset allows only one pulse per cycle.
		if(_cycleProgress>delayTime/cycleTime && _bCanReset==true) 
		{
			slicedSprite.enabled=true;
			_bFadeInProgress=true;
			_bCanReset=false;
			_fadeProgress=0;
		}

		if(_cycleProgress>=1) 
		{
			_cycleProgress=0;		
			// Another pulse is armed only while fading is enabled.
			_bCanReset=_bFadingEnabled;
		}

		if(_bFadeInProgress==true)
		{
			_fadeProgress+= Singleton<TimeMachine>.Instance.deltaTimeReal/fadeTime;
			_newScale = Evaluate(startingScale, endingScale, _fadeProgress);
			slicedSprite.dimensions = new Vector2(_defaultDimensions2f.x,_defaultDimensions2f.y)*_newScale;
			// With alpha 1, a fade progress of 0.25 gives alpha 0.75 and a progress of 1 gives 0.
			slicedSprite.color = new Color(defaultColor.r,defaultColor.g,defaultColor.b,defaultColor.a - Mathf.Clamp(_fadeProgress,0,defaultColor.a));
			
			//Check if fadeProgress is over
			if(_fadeProgress>=1) 
			{
				_bFadeInProgress=false;
				_fadeProgress=0;				
			}
		}

		
		
	}

	protected virtual float Evaluate(float startingScale, float endingScale, float pulseProgress)
	{
		return Mathf.Lerp(startingScale, endingScale, MathUtils.Progress.Slowdown(pulseProgress));
	}

	#endregion
}
