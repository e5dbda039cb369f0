/*
 * Shows an edge-of-screen arrow for a projectile that has left the game camera's view. Each frame
 * Update destroys the indicator once the traced object is gone, hides the arrow while the object
 * is visible, and otherwise calls UpdateIndicatorPosition. That method maps the two GUI anchors
 * into game-world coordinates and picks the side the object left by. It pins the indicator to that
 * edge, maps the point back into GUI space and nudges it inward. SetObjectRef has to be called
 * before the first Update, or the indicator destroys itself.
 */
using UnityEngine;

public class ProjectileIndicatorControl : BaseControlContainer {
	
	public GameObject IndicatorSprite; 
	
	private GameObject _projectileRef;
	private GameObject _parentTopRightAnchor;
	private GameObject _parentBottomLeftAnchor;
	
	/// <summary>
	/// Keeps its last value when no bound is crossed, and starts as NORTH, the enum's 0.
	/// </summary>
	private IndicatorDirectionEnum indicatorDirection;
	
	private enum IndicatorDirectionEnum {
		NORTH = 0,
		SOUTH,
		WEST,
		EAST,
	}
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		
		IndicatorSprite.GetComponent<BaseControl>().Activate(false);
	}
	
	// Update is called once per frame
	override protected void Update () {
		base.Update();
		
		// A destroyed object compares equal to null in Unity, so the indicator removes itself once
		// its target is gone.
		if(_projectileRef == null) {
			DestroyObject(gameObject);
		} else if(!Singleton.CameraManager.BattleSceneCameraOperator.IsWorldPointVisibleOnScreen(_projectileRef.transform.position)) {
			IndicatorSprite.GetComponent<BaseControl>().Activate(true);
			UpdateIndicatorPosition();				
		} else {
			IndicatorSprite.GetComponent<BaseControl>().Activate(false);
		}
	}
	
	public void SetObjectRef(GameObject objectToTrace, GameObject bottomLeftAnchor, GameObject topRightAnchor) {
		_projectileRef = objectToTrace;
		_parentBottomLeftAnchor = bottomLeftAnchor;
		_parentTopRightAnchor = topRightAnchor;
	}
	
	public void UpdateIndicatorPosition() {
		Vector2 newCoords = new Vector2();
		Vector2 newCoordsCalibratedToMargins = new Vector2();
		
		// The anchors live in GUI camera space; passing through screen coordinates gives the same
		// corners in the game camera's world, where the projectile is.
		Vector2 screenCoordsBottomLeftAnchor = Singleton.CameraManager.GUICamera.WorldToScreenPosition(_parentBottomLeftAnchor.transform.position);
		Vector2 screenCoordsTopRightAnchor = Singleton.CameraManager.GUICamera.WorldToScreenPosition(_parentTopRightAnchor.transform.position);

		Vector2 gameWorldCoordsBottomLeftAnchor = Singleton.CameraManager.GameCamera.ScreenToWorldPosition(screenCoordsBottomLeftAnchor);
		Vector2 gameWorldCoordsTopRightAnchor = Singleton.CameraManager.GameCamera.ScreenToWorldPosition(screenCoordsTopRightAnchor);
		
		
		// Horizontal checks come first, so an object beyond both the left and the top bound gets
		// WEST.
		if(_projectileRef.transform.position.x < gameWorldCoordsBottomLeftAnchor.x) {
			indicatorDirection = IndicatorDirectionEnum.WEST;
		} else if (_projectileRef.transform.position.x > gameWorldCoordsTopRightAnchor.x) {
			indicatorDirection = IndicatorDirectionEnum.EAST;
		} else if(_projectileRef.transform.position.y < gameWorldCoordsBottomLeftAnchor.y) {
			indicatorDirection = IndicatorDirectionEnum.SOUTH;
		} else if(_projectileRef.transform.position.y > gameWorldCoordsTopRightAnchor.y) {
			indicatorDirection = IndicatorDirectionEnum.NORTH;
		}
		
		switch(indicatorDirection) {
		case IndicatorDirectionEnum.EAST://RIGHT
			IndicatorSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,90));
			// On the side edges y is clamped between the anchors; on the top and bottom edges the
			// object's x is used as is.
			newCoords = new Vector2(gameWorldCoordsTopRightAnchor.x, Mathf.Clamp(_projectileRef.transform.position.y, gameWorldCoordsBottomLeftAnchor.y, gameWorldCoordsTopRightAnchor.y));
			break;
		case IndicatorDirectionEnum.WEST://LEFT
			IndicatorSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,-90));
			newCoords = new Vector2(gameWorldCoordsBottomLeftAnchor.x, Mathf.Clamp(_projectileRef.transform.position.y, gameWorldCoordsBottomLeftAnchor.y, gameWorldCoordsTopRightAnchor.y));
			break;
		case IndicatorDirectionEnum.NORTH:
			IndicatorSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,180));
			newCoords = new Vector2(_projectileRef.transform.position.x, gameWorldCoordsTopRightAnchor.y);
			break;
		case IndicatorDirectionEnum.SOUTH:
			IndicatorSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
			newCoords = new Vector2(_projectileRef.transform.position.x, gameWorldCoordsBottomLeftAnchor.y);
			break;
		}
		
		// The edge point goes back through screen space into the GUI camera's world, where the
		// indicator lives.
		Vector2 newScreenCoords = Singleton.CameraManager.GameCamera.WorldToScreenPosition(newCoords);
		Usefull.SetWorldPosition(gameObject, (Vector3)Singleton.CameraManager.GUICamera.ScreenToWorldPosition(newScreenCoords));
		
		
		// Shifts 75 local units back toward the inside; for example, EAST with local x 500 becomes
		// 425.
		Vector2 moveToEdgeOffset = new Vector2();
		switch(indicatorDirection) {
		case IndicatorDirectionEnum.EAST://RIGHT
			moveToEdgeOffset = new Vector2(gameObject.transform.localPosition.x - 75, gameObject.transform.localPosition.y);
			break;
		case IndicatorDirectionEnum.WEST://LEFT
			moveToEdgeOffset = new Vector2(gameObject.transform.localPosition.x + 75, gameObject.transform.localPosition.y);
			break;
		case IndicatorDirectionEnum.NORTH:
			moveToEdgeOffset = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - 75);
			break;
		case IndicatorDirectionEnum.SOUTH:
			moveToEdgeOffset = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + 75);
			break;
		}
		
		Usefull.SetLocalPosition(gameObject, moveToEdgeOffset);
	}
}
