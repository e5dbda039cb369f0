/*
 * Highlights one sprite by tinting it toward colorForSprite, run by a state machine in Update. A
 * show request fades in over about a third of a second, then either blinks between saved and
 * highlight colors or holds the highlight. A hide fades back from the current progress and
 * restores the saved color. The original color is saved only while idle, and the highlight color
 * takes the sprite's alpha.
 */
using UnityEngine;

public class DefaultHighlight : MonoBehaviour {

	public tk2dSprite	spriteToHighlight;
	public Color	colorForSprite;

	private State	_state = State.DO_NOTHING;
	private Color	_savedColor;
	private float	_accumulatedTime = 0.0f;

	private float	_fadeProgress = 0.0f;
	private float	_blinkSpeed = 4.666f;

	public enum State
	{
		DO_NOTHING,
		FADE_IN_COLOR,
		FADING_IN_COLOR,
		SHOW_BLINK_COLOR,
		SHOW_CONSTANT_COLOR,
		FADE_OUT_COLOR,
	}

	public bool blink = true;

	void Start () {	}

	public void onShowHighlight()
	{
		if( _state == State.FADE_OUT_COLOR ) // cancel ongoing fade and set saved color into sprite
		{
			spriteToHighlight.color = _savedColor;
		}
		SaveOriginalColor();
		// Showing during fade-in or while displayed keeps the current state, so the highlight is
		// not restarted.
		if( _state == State.DO_NOTHING || _state == State.FADE_OUT_COLOR )
		{
			_state = State.FADE_IN_COLOR;
		}
	}

	public void onHideHighlight()
	{
		if( _state == State.DO_NOTHING )
		{
			return;
		}
		_state = State.FADE_OUT_COLOR;
	}

	void SaveOriginalColor()
	{
		if( _state != State.DO_NOTHING ) // we are in highlight state now
		{
			return;
		}
		_savedColor = spriteToHighlight.color;
		colorForSprite.a = spriteToHighlight.color.a;
	}

	void Update ()
	{
		switch( _state )
		{
		case State.DO_NOTHING:

			break;

		case State.FADE_IN_COLOR:

			_fadeProgress = 0.0f;
			_accumulatedTime = 0.0f;
			_state = State.FADING_IN_COLOR;

			break;

		case State.FADING_IN_COLOR:

			// At three times real time, progress reaches 1 after about 0.33 seconds.
			_fadeProgress += Singleton.TimeMachine.deltaTimeReal *3 ;
			if( _fadeProgress < 1.0f )
			{
				_fadeProgress = Mathf.Clamp01( _fadeProgress );
				spriteToHighlight.color = Color.Lerp( _savedColor, colorForSprite, _fadeProgress );
			}
			else
			{
				spriteToHighlight.color = colorForSprite;

				if( blink == true )
				{
				_state = State.SHOW_BLINK_COLOR;
				}
				else
				{
				_state = State.SHOW_CONSTANT_COLOR;
				}
			}

			break;

		case State.SHOW_BLINK_COLOR:

			_accumulatedTime += Singleton.TimeMachine.deltaTimeReal;
			
			// Cosine starts at 1, so blinking continues from full highlight where the fade-in
			// ended; one cycle lasts 2π / 4.666, about 1.35 seconds.
			_fadeProgress = ( Mathf.Cos( _accumulatedTime *_blinkSpeed ) + 1.0f )*0.5f;
			_fadeProgress = Mathf.Clamp01( _fadeProgress );
			spriteToHighlight.color = Color.Lerp( _savedColor, colorForSprite, _fadeProgress );
			
			break;

		case State.SHOW_CONSTANT_COLOR:

			// do nothing

			break;

		case State.FADE_OUT_COLOR:

			// Fading out starts from the current progress; from a blink at 0.5 it takes about 0.17
			// seconds.
			_fadeProgress -= Singleton.TimeMachine.deltaTimeReal *3 ;
			if( _fadeProgress > 0.0f )
			{
				_fadeProgress = Mathf.Clamp01( _fadeProgress );
				spriteToHighlight.color = Color.Lerp( _savedColor, colorForSprite, _fadeProgress );
			}
			else
			{
				spriteToHighlight.color = _savedColor;
				_state = State.DO_NOTHING;
			}
			
			break;
		}

	}
}
