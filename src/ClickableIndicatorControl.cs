/*
 * Shows an off-screen pointer for one game-world object. SetObjectRef supplies the target and two
 * GUI anchors that bound the allowed area. Each frame, Update hides the sprites while the main
 * menu camera can see the target; otherwise it places the pointer on the matching edge of that
 * area and rotates its arrow. Positions pass between the GUI and game cameras through screen
 * space, in both directions. Clicking pans the game camera to the target, and the control destroys
 * itself once the target is gone.
 */
using UnityEngine;

/// <summary>
/// This script is used in combination with <see cref="AchievementIndicatorControl"/> class, and it controls childs of <see cref="AchievementIndicatorControl"/> object.
/// </summary>
public class ClickableIndicatorControl : BaseButton
{
    	/// <summary>
    	/// Names the side of the anchor rectangle that the target lies beyond. NORTH is also the
    	/// default value of the field below.
    	/// </summary>
    	private enum IndicatorDirectionEnum {
    		NORTH,
    		SOUTH,
    		WEST,
    		EAST
    	}

    	/// <summary>
    	/// <b>REFERENCE FROM PREFAB</b> <br/>
    	/// Sprite Component with arrow that point into the direction.
    	/// </summary>
    	public GameObject IndicatorBackgroundSprite;

    	/// <summary>
    	/// <b>REFERENCE FROM PREFAB</b> <br/>
    	/// Sprite that translate action, type "Cloud, Resource or Achi".
    	/// </summary>
    	public GameObject IndicatorObjectSprite;

    	private GameObject _objectRef;
    	private GameObject _parentTopRightAnchor;
    	private GameObject _parentBottomLeftAnchor;

    	/// <summary>
    	/// This value is kept between calls, so when the target lies within the rectangle on both
    	/// axes, the previous side is reused.
    	/// </summary>
    	private IndicatorDirectionEnum indicatorDirection;

    	#region Core MonoBehaviour implementation
    	protected override void Start()
    	{
    		base.Start();
    		IndicatorBackgroundSprite.GetComponent<BaseControl>().Activate(false);
    		IndicatorObjectSprite.GetComponent<BaseControl>().Activate(false);
    	}

    	protected override void Update()
    	{
    		base.Update();
    		// This is also true before SetObjectRef has run, so SetObjectRef must be called before
    		// the first Update or the indicator removes itself.
    		if (_objectRef == null)
    			DestroyObject(gameObject);
    		else if (!Singleton.CameraManager.MainMenuCameraOperator.IsWorldPointVisibleOnScreen(_objectRef.transform.position))
    		{
    			IndicatorBackgroundSprite.GetComponent<BaseControl>().Activate(true);
    			IndicatorObjectSprite.GetComponent<BaseControl>().Activate(true);
    			UpdateIndicatorPosition();
    		}
    		else
    		{
    			IndicatorBackgroundSprite.GetComponent<BaseControl>().Activate(false);
    			IndicatorObjectSprite.GetComponent<BaseControl>().Activate(false);
    		}
    	}
    	#endregion

    	#region External methods

    	public void SetObjectRef(GameObject objectToTrace, GameObject bottomLeftAnchor, GameObject topRightAnchor)
    	{
    		_objectRef = objectToTrace;

    		_parentBottomLeftAnchor = bottomLeftAnchor;
    		_parentTopRightAnchor = topRightAnchor;
    	}

    	#endregion

    	#region Internal methods

    	public void UpdateIndicatorPosition()
    	{
    		Vector2 pos = new Vector2();
    		Vector2 curc = new Vector2();

    		//pozicija u sceni 
    		Vector2 pBottomLeftScreenPos = Singleton.CameraManager.GUICamera.WorldToScreenPosition(
    			_parentBottomLeftAnchor.transform.position
    			);
    		// The anchor corners go from GUI world to screen to game world, so the allowed
    		// rectangle is in the same space as the target's position.
    		Vector2 pTopRightScreenPos = Singleton.CameraManager.GUICamera.WorldToScreenPosition(
    			_parentTopRightAnchor.transform.position
    			);

    		Vector2 pBottomLeft = Singleton.CameraManager.GameCamera.ScreenToWorldPosition(
    			pBottomLeftScreenPos
    			); ;
    		Vector2 pTopRight = Singleton.CameraManager.GameCamera.ScreenToWorldPosition(
    			pTopRightScreenPos
    			);

    		// X is tested before Y, so a target that is both left of and below the rectangle gets
    		// WEST.
    		if (_objectRef.transform.position.x < pBottomLeft.x)
    		{
    			indicatorDirection = IndicatorDirectionEnum.WEST;
    		}
    		else if (_objectRef.transform.position.x > pTopRight.x)
    		{
    			indicatorDirection = IndicatorDirectionEnum.EAST;
    		}
    		else if (_objectRef.transform.position.y < pBottomLeft.y)
    		{
    			indicatorDirection = IndicatorDirectionEnum.SOUTH;
    		}
    		else if (_objectRef.transform.position.y > pTopRight.y)
    		{
    			indicatorDirection = IndicatorDirectionEnum.NORTH;
    		}

    		switch (indicatorDirection)
    		{
    			case IndicatorDirectionEnum.EAST:
    				IndicatorBackgroundSprite.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
    				// The pointer is pinned to the crossed edge on one axis and follows the target
    				// on the other. For EAST it sits at the right edge at the target's Y.
    				pos = new Vector2(pTopRight.x, _objectRef.transform.position.y);
    				break;
    			case IndicatorDirectionEnum.WEST:
    				IndicatorBackgroundSprite.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
    				pos = new Vector2(pBottomLeft.x, _objectRef.transform.position.y);
    				break;
    			case IndicatorDirectionEnum.NORTH:
    				IndicatorBackgroundSprite.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 270));
    				pos = new Vector2(_objectRef.transform.position.x, pTopRight.y);
    				break;
    			case IndicatorDirectionEnum.SOUTH:
    				IndicatorBackgroundSprite.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
    				pos = new Vector2(_objectRef.transform.position.x, pBottomLeft.y);
    				break;
    			default:
    				break;
    		}

    		// This is the reverse path, from game world to screen to GUI world, so the pointer
    		// lands on the GUI layer.
    		curc = Singleton.CameraManager.GameCamera.WorldToScreenPosition(pos);
    		Usefull.SetWorldPosition(gameObject,
    			Singleton.CameraManager.GUICamera.ScreenToWorldPosition(curc)
    			);

    		// The pointer is then moved 75 local units back inward from the edge; for example,
    		// EAST moves it left by 75.
    		Vector2 localPos = new Vector2();
    		switch (indicatorDirection)
    		{
    			case IndicatorDirectionEnum.EAST:
    				localPos = new Vector2(transform.localPosition.x - 75, transform.localPosition.y);
    				break;
    			case IndicatorDirectionEnum.WEST:
    				localPos = new Vector2(transform.localPosition.x + 75, transform.localPosition.y);
    				break;
    			case IndicatorDirectionEnum.NORTH:
    				localPos = new Vector2(transform.localPosition.x, transform.localPosition.y - 75);
    				break;
    			case IndicatorDirectionEnum.SOUTH:
    				localPos = new Vector2(transform.localPosition.x, transform.localPosition.y + 75);
    				break;
    			default:
    				break;
    		}

    		Usefull.SetLocalPosition(gameObject, localPos);
    	}
    	#endregion

    	#region Core BaseButton implementation
    	protected override void ClickActionInternal()
    	{
    		base.ClickActionInternal();
    		// Pans the game camera to the target's current position over 0.5 with a linear curve.
    		Singleton.CameraManager.GameCamera.MoveTo(_objectRef.transform.position,
    			BaseCamera.ECameraCurve.CURVE_LINEAR,
    			0.5f);
    	}
    	#endregion
}
