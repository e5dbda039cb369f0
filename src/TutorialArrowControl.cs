/*
 * A tutorial arrow that tracks a scene object and sits offset from it on the side its orientation
 * names. FollowObjectOnScene stores the target, offset and mode, rotates the icon, and can raise
 * the label's render priority. LateUpdate then repositions the arrow every frame while the target
 * exists. An object seen by the game camera is first projected into the GUI camera's world.
 */
using UnityEngine;

public class TutorialArrowControl : BaseControlContainer {
	
	public enum TutorialArrowOrientationEnum {
		NORTH = 0,
		SOUTH,
		EAST,
		WEST,
	}
	
	public GameObject ArrowLabel;
	public GameObject ArrowIcon;

	private TutorialArrowOrientationEnum _arrowOrientation = TutorialArrowOrientationEnum.SOUTH;
	
	private GameObject _gameObjRef;
	private float _offset;
	private bool _bProjectCoordsFromGameCamera;
	
	private const int RENDER_PRIORITY_OFFSET_MARGIN = 10;

	// Use this for initialization
	protected override void Awake () {
		base.Awake();
		
		GetComponent<UIScaler>().Enabled = false;
	}

	/// <summary>
	/// LateUpdate runs after all Update calls, so it uses the target's position for this frame.
	/// </summary>
	protected void LateUpdate () {
		if(_gameObjRef != null) {
			if(!_bProjectCoordsFromGameCamera) {
				// The position is reset to the target each frame before the offset is applied, so
				// the shift does not build up.
				Usefull.SetWorldPosition(transform, new Vector3(_gameObjRef.transform.position.x, _gameObjRef.transform.position.y, 0.0f));
				SetLocalPositionForOrientation(_arrowOrientation);
			} else {
				// Game-camera world to screen, then screen to GUI-camera world, puts the arrow
				// over where the object appears.
				Vector2 objectScreenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(new Vector2(_gameObjRef.transform.position.x, _gameObjRef.transform.position.y));
				Vector2 objectProjectedPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(objectScreenPos);
				Usefull.SetWorldPosition(transform, new Vector3(objectProjectedPos.x, objectProjectedPos.y, 0.0f));
				SetLocalPositionForOrientation(_arrowOrientation);
			}
		}
		
	}
	
	public void FollowObjectOnScene(GameObject objectRef, float offset, bool convertCordsFromGameCamera = false, bool showArrowLabel = false, TutorialArrowOrientationEnum arrowOrientation = TutorialArrowOrientationEnum.SOUTH) {
		_gameObjRef = objectRef;
		_offset = offset;
		_bProjectCoordsFromGameCamera = convertCordsFromGameCamera;
		_arrowOrientation = arrowOrientation;
		
		RotateArrowIconForOrientation(_arrowOrientation);
		
		ArrowLabel.GetComponent<BaseControl>().Activate(showArrowLabel);
		if(showArrowLabel) {
			//calculate offset
			int deltaObjectRef = Singleton.DataViewer.RenderPriorityData.GetGlobalOffestInLayer(objectRef);
			int selfOffset = Singleton.DataViewer.RenderPriorityData.GetGlobalOffestInLayer(gameObject);

			// Puts the label above the target: a target offset of 30 and an own offset of 25 give
			// 30-25+10 = 15, and a negative result becomes 0.
			int finalOffset = deltaObjectRef - selfOffset + RENDER_PRIORITY_OFFSET_MARGIN;			
			ArrowLabel.GetComponent<ComponentRenderPriorityOffset>().offset = finalOffset > 0 ? finalOffset : 0;
			ArrowLabel.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
		}
	}
	
	private void RotateArrowIconForOrientation(TutorialArrowOrientationEnum arrowOrientation) {
		switch(arrowOrientation) {
		case TutorialArrowOrientationEnum.EAST: ArrowIcon.transform.localRotation = Quaternion.Euler(0, 0, 90); break;
		case TutorialArrowOrientationEnum.NORTH: ArrowIcon.transform.localRotation = Quaternion.Euler(0, 0, 180); break;
		case TutorialArrowOrientationEnum.SOUTH: ArrowIcon.transform.localRotation = Quaternion.Euler(0, 0, 0); break;
		case TutorialArrowOrientationEnum.WEST: ArrowIcon.transform.localRotation = Quaternion.Euler(0, 0, -90); break;
		}
		
		// The icon's rotation and its PointingBehaviour get the same orientation.
		ArrowIcon.GetComponent<PointingBehaviour>().SetPointingOrientation(arrowOrientation);
	}
	
	private void SetLocalPositionForOrientation(TutorialArrowOrientationEnum arrowOrientation) {
		switch(arrowOrientation) {
		case TutorialArrowOrientationEnum.EAST: 
			// The shift is the offset times the arrow's own scale on the orientation's axis: SOUTH
			// moves up, NORTH down, EAST left and WEST right. For example, an offset of 50 with
			// scale.y 2 moves a SOUTH arrow up by 100.
			Usefull.MoveLocalPosition(gameObject, new Vector3(-_offset * transform.localScale.x, 0.0f, 0.0f)); break;
		case TutorialArrowOrientationEnum.NORTH: 
			Usefull.MoveLocalPosition(gameObject, new Vector3(0.0f, -_offset * transform.localScale.y, 0.0f)); break;
		case TutorialArrowOrientationEnum.SOUTH: 
			Usefull.MoveLocalPosition(gameObject, new Vector3(0.0f, _offset * transform.localScale.y, 0.0f)); break;
		case TutorialArrowOrientationEnum.WEST: 
			Usefull.MoveLocalPosition(gameObject, new Vector3(_offset * transform.localScale.x, 0.0f, 0.0f)); break;
		}
	}
}
