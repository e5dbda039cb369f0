/*
 * Snaps an object's local position to one edge of the scene on Start, or whenever ResetLayout is
 * called, and changes only the axis that edge controls. The target is half the scene size minus an
 * inward offset. When a BaseControlContainer is on the same object, that value is divided by the
 * container's device scale multiplier.
 */
using UnityEngine;

public class ControlLayoutExtension : MonoBehaviour 
{
	public enum EAllignType
	{
		NONE = 0,
		SCENE_TOP,			// allign to top of scene
		SCENE_BOTTOM,		// allign to bottom of scene
		SCENE_LEFT,			// allign to left of scene
		SCENE_RIGHT			// allign to right of scene
	}

	public EAllignType allignType;			// allign type
	/// <summary>
	/// Distance inward from the chosen scene edge, in the same units as the scene size.
	/// </summary>
	public float fAllignOffset;				// offset value

	public void Start()
	{
		ResetLayout();
	}

	// Reset control to allign type
	public void ResetLayout()
	{
		if(allignType != EAllignType.NONE)
		{				
			float fPos = 0;
			switch (allignType) {
				// Example: a scene height of 800 and an offset of 50 give 400 - 50 = 350; with a
				// multiplier of 2, the local y becomes 175.
				case EAllignType.SCENE_TOP:
					fPos = Usefull.Sprite.GetSceneSize().y / 2 - fAllignOffset;
					if( GetComponent<BaseControlContainer>() != null )
					{
						fPos /= GetComponent<BaseControlContainer>().GetCurrentDeviceGlobalScaleMultiplier();
					}
					// Every case passes 0 as z instead of keeping the current local z.
					Usefull.SetLocalPosition( gameObject, new Vector3( gameObject.transform.localPosition.x, fPos, 0 ) );					
				break;
				case EAllignType.SCENE_BOTTOM:
					// Bottom and left are negated, so a positive offset still moves the object
					// toward the scene center.
					fPos = -Usefull.Sprite.GetSceneSize().y / 2 + fAllignOffset;
					if( GetComponent<BaseControlContainer>() != null )
					{
						fPos /= GetComponent<BaseControlContainer>().GetCurrentDeviceGlobalScaleMultiplier();
					}
					Usefull.SetLocalPosition( gameObject, new Vector3( gameObject.transform.localPosition.x, fPos, 0 ) );
				break;
				case EAllignType.SCENE_LEFT:
					fPos = -Usefull.Sprite.GetSceneSize().x / 2 + fAllignOffset;
					if( GetComponent<BaseControlContainer>() != null )
					{
						fPos /= GetComponent<BaseControlContainer>().GetCurrentDeviceGlobalScaleMultiplier();
					}
					Usefull.SetLocalPosition( gameObject, new Vector3( fPos, gameObject.transform.localPosition.y, 0 ) );
				break;
				case EAllignType.SCENE_RIGHT:
					fPos = Usefull.Sprite.GetSceneSize().x / 2 - fAllignOffset;
					if( GetComponent<BaseControlContainer>() != null )
					{
						fPos /= GetComponent<BaseControlContainer>().GetCurrentDeviceGlobalScaleMultiplier();
					}
					Usefull.SetLocalPosition( gameObject, new Vector3( fPos, gameObject.transform.localPosition.y, 0 ) );
				break;				
			}
		}
	}


}
