/*
 * Highlights a set of sprites with a sine-driven tint, using colorsForSprites indexed in parallel
 * with spritesToHighlight. Showing restores any tint, saves the current colors and restarts the
 * oscillation. Hiding fades down from the current progress and then restores the saved colors.
 */
using UnityEngine;

public class DefaultHighlightArray : MonoBehaviour {

	public tk2dSprite[]	spritesToHighlight;
	public Color[]		colorsForSprites;

	private State	_state = State.IDLE;
	private Color[]	_savedColors;

	private float t = 0.0f;
	private float progress= 0.0f;
	private float minimum = 0;
	private float speed = 4.666f;

	public enum State
	{
		IDLE,
		REQUEST_START_FADING,
		FADING,
		REQUEST_STOP_FADING,
	}

	
	void Start ()
	{
		// The saved-color array is sized to the sprite array only here, and the colors are saved
		// again on every show.
		_savedColors = new Color[ spritesToHighlight.Length ];
		SaveOriginalColors();
	}
	
	void onShowHighlight()
	{
		if( _state != State.IDLE ) // cancel ongoing fade and set saved color into sprite
		{
			for( int i=0; i<spritesToHighlight.Length; ++i )
			{
				spritesToHighlight[ i ].color = _savedColors[ i ];
			}
		}
		// Saves colors every time; any ongoing fade was cancelled above, so untinted colors
		// are saved as originals.
		SaveOriginalColors();
		_state = State.REQUEST_START_FADING;
	}

	void onHideHighlight()
	{
		_state = State.REQUEST_STOP_FADING;
	}

	void SaveOriginalColors()
	{
		for( int i=0; i<spritesToHighlight.Length; ++i )
		{
			_savedColors[ i ] = spritesToHighlight[ i ].color;
			colorsForSprites[ i ].a = spritesToHighlight[ i ].color.a;
		}
	}

	void Update ()
	{
		switch( _state )
		{
		case State.REQUEST_START_FADING:

			t = 0.0f;
			progress = 0.0f;
			_state = State.FADING;

			break;

		case State.FADING:

			t+= Singleton.TimeMachine.deltaTimeReal;
			
			// With minimum 0 this is (sin(t * speed) + 1) / 2, so it starts at 0.5 and runs one
			// cycle every 1.35 seconds or so.
			progress = minimum +( Mathf.Sin(t*speed) +1 )*( 1 - minimum )*0.5f;
			
			for( int i=0; i<spritesToHighlight.Length; ++i )
			{
				spritesToHighlight[ i ].color = Color.Lerp( _savedColors[ i ], colorsForSprites[ i ], progress );
			}
			
			break;

		case State.REQUEST_STOP_FADING:

			// Fades at three times real time from wherever the sine left progress, so from 1 it
			// takes about 0.33 seconds; from 0 it restores the saved colors and goes idle on the
			// first frame.
			progress -= Singleton.TimeMachine.deltaTimeReal*3 ;
			if( progress > 0.0f )
			{
				for( int i=0; i<spritesToHighlight.Length; ++i )
				{
					spritesToHighlight[ i ].color = Color.Lerp( _savedColors[ i ], colorsForSprites[ i ], progress );
				}
			}
			else
			{
				for( int i = 0; i < spritesToHighlight.Length; ++i )
				{
					spritesToHighlight[ i ].color = _savedColors[ i ];
				}
				_state = State.IDLE;
			}
			
			break;
		}

	}
}
