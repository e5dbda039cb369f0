/*
 * Darkens a button while it is pressed and restores it on release. On press, the button's
 * tk2dSprite takes pressedColor, and each child BaseGraphicControl is either lowered by 0.3 in HSV
 * value or set to pressedColor. On release, the sprite gets back the color saved at press time,
 * and the child controls restore their default color.
 */
using UnityEngine;

public class OnPressChangeColor : MonoBehaviour
{
	private	Color	_myColor;

	public	Color	pressedColor = Color.gray;
	public	Color	pressedColorText = Color.black;
	public	bool	bUseDefaultPressColor = true;


	private void onButtonPressAction (GameObject go)
	{	
		if( go.GetComponent<tk2dSprite> () )
		{
			// Saved here and put back by onButtonReleaseAction, so a press is expected before its
			// release.
			_myColor = go.GetComponent<tk2dSprite>().color;
			go.GetComponent<tk2dSprite>().color = pressedColor;
		}

		for( int i=0; i<go.GetComponentsInChildren<BaseGraphicControl>().Length; ++i )
		{
			BaseGraphicControl bc = go.GetComponentsInChildren<BaseGraphicControl>()[i];

			if( bUseDefaultPressColor )
			{
				Color newColor = Usefull.Color.SetHSV_AddValue( bc.GetColor(), -0.3f );
				bc.SetColor( newColor, false, true, false );
			}
			else
			{
				bc.SetColor( pressedColor, false, true, false );
			}
		}
	}
	
	private void onButtonReleaseAction (GameObject go)
	{
		if( go.GetComponent<tk2dSprite> () )
		{
			go.GetComponent<tk2dSprite>().color = _myColor;
		}

		for( int i=0; i<go.GetComponentsInChildren<BaseGraphicControl>().Length; ++i )
		{
			go.GetComponentsInChildren<BaseGraphicControl>()[i].RestoreTK2DDefaultColor( false, false );
		}
	}
}
