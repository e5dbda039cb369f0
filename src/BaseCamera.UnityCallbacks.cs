/*
 * Drives a 2D orthographic camera each frame and keeps its view inside rectangular world bounds.
 * Start caches the Camera and resets all move, zoom and shake state, and ResetCameraState can be
 * called again later with real limits. LateUpdate runs the move, zoom and shake updates in that
 * order, then an optional override callback, and clamps the position last. Every size change goes
 * through SetNewCameraOrtoSize, which limits it to the min/max ortho range.
 */
using UnityEngine;

public partial class BaseCamera : MonoBehaviour
{
	private const float DEF_ORTHO_SIZE = 15.36f;
	private const float SCENE_VIRTUAL_HEIGHT = 1536f;
	private const float TIME_EPSILON = 0.001f;
	
	private Vector3 _v3StartPosition = Vector3.zero;
	private Vector3 _v3DestPosition = Vector3.zero;
	private Vector3 _v3CurrentPosition = Vector3.zero;
	
	/// <summary>
	/// float.MaxValue means no zoom is running: ZoomUpdate returns while this exceeds the zoom
	/// duration, and each zoom call sets it to 0 to start one.
	/// </summary>
	private float	_fZoomToCurrentTime = float.MaxValue;
	
	private Camera 			_myCamera = null;
	private Rigidbody2D 	_TargetRigidBody = null;
	
	private Vector2 _minXY = Vector2.zero;
	private Vector2 _maxXY = Vector2.zero;

	private ECameraState 	_cameraState = ECameraState.CAMERA_STOP_MOVE;
	
	private float _fCurrentCameraOrtho;
	/// <summary>
	/// Normalised 0..1 progress shared by the move, zoom and shake updates; each one recomputes it
	/// before using it in the same frame.
	/// </summary>
	private float _fLinearProgres = 0;
	private float _fMaxOrtho = 0;
	private float _fMinOrtho = 0;
	private float _fShakeAmplitude = 0;
	
	private bool _bShakeInProgress = false;
	
	private void Start () 
	{
		_myCamera = GetComponent<Camera>();
		
		_fStartOrtographicSize = _myCamera.orthographicSize;
		
		// Minimum ortho 1 and an unbounded maximum, which SetWorldBounds then crops to fit bounds
		// (0,0) to (1,1); the Vector3 arguments convert implicitly to Vector2.
		ResetCameraState(1, float.MaxValue, Vector3.zero, Vector3.one);
	}
	
	/// <summary>
	/// Stops any move, follow, zoom and shake and drops the rigidbody target. It must run after
	/// Start has cached the camera, because SetWorldBounds reads its aspect and size.
	/// </summary>
	public void ResetCameraState(float fMinOrtho, float fMaxOrtho, Vector2 minXY, Vector2 maxXY)
	{
		_fMinOrtho = fMinOrtho;
		_fMaxOrtho = fMaxOrtho;
		
		_TargetRigidBody = null;
		_fLinearProgres = 0.0f;
		
		_bSetTargetInTime = false;
		_fMoveToTime = 0.0f;
		_fZoomTime = 0.0f;
		_fShakeTime = 0.0f;

		_fMoveToCurrentTime = 0.0f;
		_fShakeCurrentTime = 0.0f;
		_fZoomToCurrentTime = float.MaxValue;
		
		_bShakeInProgress = false;
		
		_cameraState = ECameraState.CAMERA_STOP_MOVE;
		
		SetWorldBounds(minXY, maxXY);
	}
	
	private void SetWorldBounds(Vector2 minXY, Vector2 maxXY) 
	{
		// A static camera keeps its old bounds, and the max ortho passed to ResetCameraState is
		// not cropped.
		if (staticCamera)
			return;
		
		_minXY = minXY;
		_maxXY = maxXY;

		// Ortho size is half the visible height, so the largest size that fits is half the bounds
		// height or half the width divided by the aspect. Example: x -20..20, y -10..10, aspect
		// 1.6 gives 10 and 12.5, so the limit is 10.
		float heightSize 	= Mathf.Abs(_minXY.y - _maxXY.y) / 2f;
		float widthSize 	= Mathf.Abs(_minXY.x - _maxXY.x) / (_myCamera.aspect * 2f);
		
		float maxOrtho 	    = Mathf.Min(heightSize, widthSize);

		_fMaxOrtho = Mathf.Min (_fMaxOrtho, maxOrtho);
		
		if (_fMaxOrtho > maxOrtho)
			Debug.LogWarning ("World Bounds crops max ortho size to " + _fMaxOrtho);
		
		// just make sure ortho is in the current limit
		SetNewCameraOrtoSize(GetCurrentOrthoSize());
	}

	private void LateUpdate () 
	{

		if (staticCamera)
			return;
		
		MoveUpdate();
		ZoomUpdate();
		ShakeUpdate();
		
		// Runs after the built-in updates so it can change their result, but before clamping, so
		// its result is still clamped.
		if (overrideBaseCamera != null)
		{
			overrideBaseCamera();
		}
		
		// after all corrections do clamping
		ClampCameraPositionToWorldSize();
	}
	
	public AnimationCurve GetCurve(ECameraCurve curve)
	{
		switch (curve)
		{
		case ECameraCurve.CURVE_LINEAR:
			return linearCurve;
				
		case ECameraCurve.CURVE_ACCELERATE:
			return accelerateCurve;
				
		case ECameraCurve.CURVE_SLOWDOWN:
			return slowdownCurve;
				
		case ECameraCurve.CURVE_ACCELERATE_SLOWDOWN:
			return acceleratedSlowdownCurve;
				
		case ECameraCurve.CURVE_SHAKE:
			return shakeCurve;
		
		default:
			return linearCurve;
		}
	}
	
	private void ClampCameraPositionToWorldSize()
	{
		// The bottom-left and top-right screen corners, mapped to world space, give the visible
		// rectangle; offsetX/Y are its half extents, used to put one edge exactly on a bound.
		Vector3 v3LeftScreen = new Vector3(0.0f, 0.0f, 0.0f);
		Vector3 v3RightScreen = new Vector3(Screen.width, Screen.height, 0.0f);
		
		Vector3 v3LeftWorld = _myCamera.ScreenToWorldPoint(v3LeftScreen);
		Vector3 v3RightWorld = _myCamera.ScreenToWorldPoint(v3RightScreen);
		
		float offsetX 	= (v3RightWorld.x - v3LeftWorld.x) / 2.0f;
		float offsetY 	= (v3RightWorld.y - v3LeftWorld.y) / 2.0f;
		
		// Only one side per axis is corrected, so if the view is wider than the bounds the left
		// bound wins.
		if (v3LeftWorld.x < _minXY.x)
		{
			_myCamera.transform.position = new Vector3(_minXY.x + offsetX, _myCamera.transform.position.y, _myCamera.transform.position.z);
		}else if (v3RightWorld.x > _maxXY.x)
		{
			_myCamera.transform.position = new Vector3(_maxXY.x - offsetX, _myCamera.transform.position.y, _myCamera.transform.position.z);
		}
		
		if (v3LeftWorld.y < _minXY.y)
		{
			_myCamera.transform.position = new Vector3(_myCamera.transform.position.x, _minXY.y + offsetY, _myCamera.transform.position.z);
		}else if (v3RightWorld.y > _maxXY.y)
		{
			// The top edge is not clamped while following, so a followed target can pull the view
			// above the upper bound.
			if (_cameraState != ECameraState.CAMERA_FOLLOW)
				_myCamera.transform.position = new Vector3(_myCamera.transform.position.x, _maxXY.y - offsetY, _myCamera.transform.position.z);
		}
	}

	public void SetNewCameraOrtoSize (float newCameraOrtographicSize)
	{
		_myCamera.orthographicSize = newCameraOrtographicSize;
		_myCamera.orthographicSize = Mathf.Clamp(_myCamera.orthographicSize, _fMinOrtho, _fMaxOrtho);
		
		if (onCameraOrthoChange != null)
			onCameraOrthoChange();
	}
	
	public float GetCurrentOrthoSize ()
	{
		return _myCamera.orthographicSize;
	}
	
	public float GetMaxOrthoSize ()
	{
		return _fMaxOrtho;
	}
	
	public float GetMinOrthoSize()
	{
		return _fMinOrtho;
	}
	
	public float GetAspectRatio()
	{
		return _myCamera.aspect;
	}
	
	public float GetPixelWidth()
	{
		return _myCamera.pixelWidth;
	}
	
	public float GetPixelHeight()
	{
		return _myCamera.pixelHeight;
	}
	
	public float GetVirtualWidth()
	{
		return SCENE_VIRTUAL_HEIGHT * _myCamera.aspect;
	}
	
	public float GetVirtualHeight()
	{
		return SCENE_VIRTUAL_HEIGHT;
	}
	
	public Vector2 ScreenToWorldPosition(Vector2 v2ScreenPosition)
	{
		return _myCamera.ScreenToWorldPoint((Vector3)v2ScreenPosition);
	}
	
	public Vector2 WorldToScreenPosition(Vector2 v2ScreenPosition)
	{
		return _myCamera.WorldToScreenPoint((Vector3)v2ScreenPosition);
	}
	
	/// <summary>
	/// Maps a world point to a virtual screen 1536 units high and 1536 × aspect wide, with its
	/// origin at the screen centre. Example: a point on the top-right pixel gives (virtual width /
	/// 2, 768).
	/// </summary>
	public Vector2 WorldToVirtualScreenPosition(Vector2 v2ScreenPosition)
	{
		Vector3 pos = _myCamera.WorldToScreenPoint(v2ScreenPosition);
		
		Vector2 resolutionPos;
		resolutionPos = new Vector2();
		
		resolutionPos.x = (SCENE_VIRTUAL_HEIGHT * _myCamera.aspect * pos.x) / _myCamera.pixelWidth;
		resolutionPos.y = (SCENE_VIRTUAL_HEIGHT * pos.y) / _myCamera.pixelHeight;
		
		resolutionPos -= new Vector2(GetVirtualWidth() / 2f, GetVirtualHeight() / 2f);
		
		return resolutionPos;
	}
	
	public int GetCullingMask()
	{
		return _myCamera.cullingMask;
	}
	
	public Vector2 GetLeftAndRightWorldBounds()
	{
		return new Vector2(_minXY.x, _maxXY.x);
	}
}
