/*
 * Scales a button's tk2dSprite up and back down once per CallPulse, over pulseTime seconds of real
 * time, and passes the same multiplier to each BaseGraphicControl under it. A call made while a
 * pulse is running is ignored, and the base scale is captured only when a pulse starts.
 */
using UnityEngine;

public class OnClickPulse : MonoBehaviour
{
	private float _myScale;
	private Vector3 _defaultScale3f;
	private GameObject _senderButton;

	/// <summary>
	/// A negative value means no pulse has run yet; a value above 1 means the last pulse has
	/// finished, which stops Update.
	/// </summary>
	private	float	_pulseProgress = -1.0f;

	public	float	pulseTime = 0.5f;
	public	float	pulseStrength = 0.7f;


	public void CallPulse()
	{
		onButtonClickAction (gameObject);
	}

	private void onButtonClickAction (GameObject go)
	{	
		_senderButton = go;
		// Starting only a fresh pulse here keeps the captured default scale from including an
		// already enlarged scale.
		if( _pulseProgress < 0.0f || _pulseProgress > 1.0f )
		{
			_myScale = 1.0f;
			if( go.GetComponent<tk2dSprite> () )
			{
				_defaultScale3f = _senderButton.GetComponent<tk2dSprite>().scale;
			}
			
			_pulseProgress = 0.0f;
		}
	}

	private void Update()
	{
		if( _senderButton != null && _pulseProgress <= 1.0f )
		{
			_pulseProgress += Singleton.TimeMachine.deltaTimeReal / pulseTime;
	
			// The first half of the pulse grows the scale and the second half shrinks it. The
			// clamp below keeps the scale between 1 and 1 + pulseStrength, which is 1 to 1.7 with
			// the default values.
			if( _pulseProgress < 0.5f )
			{
				_myScale = 1.0f + MathUtils.Progress.Slowdown( _pulseProgress * 2.0f ) * pulseStrength; 
			}
			else
			{
				_myScale = 1.0f + (1.0f - MathUtils.Progress.Accelerated( (_pulseProgress - 0.5f)*2.0f )) * pulseStrength; 
			}
			_myScale = Mathf.Clamp( _myScale, 1.0f, 1.0f + pulseStrength );

			if( _senderButton.GetComponent<tk2dSprite> () )
			{
				_senderButton.GetComponent<tk2dSprite>().scale = new Vector3( _defaultScale3f.x * _myScale, _defaultScale3f.y * _myScale, _defaultScale3f.z );
			}

			for( int i=0; i<_senderButton.GetComponentsInChildren<BaseGraphicControl>().Length; ++i )
			{
				_senderButton.GetComponentsInChildren<BaseGraphicControl>()[i].SetTK2DScaleMultiplier( _myScale, _myScale );
			}
		}
	}
}
