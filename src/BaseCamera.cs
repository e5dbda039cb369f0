/*
 * Implements the camera's timed behaviours: moving to a point, snapping to a target, following a
 * Rigidbody2D with a speed-based lead and zoom, shaking, and zooming by several rules. Each public
 * call only records start values, a duration and an AnimationCurve chosen through GetCurve. The
 * per-frame MoveUpdate, ZoomUpdate and ShakeUpdate advance elapsed time, evaluate the curve on
 * 0..1 progress and write to the camera. _cameraState selects the movement mode, and following
 * switches to a plain move when the target stops horizontally, then back to following when it
 * moves again.
 */
using UnityEngine;

public partial class BaseCamera : MonoBehaviour
{
	public delegate void CameraMoveEndHandler();
	public delegate void CameraOrthoChange();
	public delegate void OverrideBaseCamera();
	
	public enum ECameraCurve
	{
		CURVE_LINEAR = 0,
		CURVE_SLOWDOWN = 1,
		CURVE_ACCELERATE = 2,
		CURVE_ACCELERATE_SLOWDOWN = 3,
		CURVE_SHAKE = 4,
	}
	
	public enum ECameraState
	{
		CAMERA_STOP_MOVE = 0,
		CAMERA_MOVE_TO = 1,
		CAMERA_SET_TARGET = 2,
		CAMERA_FOLLOW = 3,
	}
	
	/// <summary>
	/// Raised when a timed move finishes with no rigidbody target; the empty default delegate lets
	/// it be invoked without a null check.
	/// </summary>
	public event CameraMoveEndHandler OnCameraMoveEnd = delegate(){ return; }; 
	
	/// <summary>
	/// Set only by the timed SetTarget overload; when true, following eases toward the lead
	/// position and size instead of snapping to them.
	/// </summary>
	private bool	 _bSetTargetInTime = false;
	private float	 _fOffsetMin = 0;
	private float	 _fOffsetSpeedFactory = 0;
	private float	 _fZoomSpeedFactory = 0;
	
	private float	_fMoveToTime = 0;
	private float	_fMoveToCurrentTime = 0;
	private AnimationCurve _currentMoveCurve = null;
	
	private float	_fShakeTime = 0;
	private float	_fShakeCurrentTime = 0;
	private AnimationCurve _currentShakeCurve = null;
	private Vector3	_v3LastShakeOffset = Vector3.zero;
	
	private float	_fStartOrtographicSize = 0;
	private float	_fDestOrtho = 0;
	private float	_fZoomTime = 0;
	private AnimationCurve _currentZoomCurve = null;
	
	public bool staticCamera = false;
	
	public AnimationCurve 	linearCurve = null;
	public AnimationCurve 	accelerateCurve = null;
	public AnimationCurve	slowdownCurve = null;
	public AnimationCurve	acceleratedSlowdownCurve = null;
	public AnimationCurve 	shakeCurve = null;
	
	public OverrideBaseCamera	overrideBaseCamera;
	public CameraOrthoChange	onCameraOrthoChange;
	
	private void MoveUpdate()
	{		
		if (_cameraState == ECameraState.CAMERA_STOP_MOVE)
			return;
		
		switch (_cameraState)
		{
		case ECameraState.CAMERA_MOVE_TO:
		{
			_fMoveToCurrentTime += Time.deltaTime;
			_fLinearProgres = 0.0f;						
			
			// While a rigidbody is still assigned, the move never completes on time; progress then
			// keeps growing past 1 as the target is checked each frame.
			if (_fMoveToCurrentTime > _fMoveToTime && _TargetRigidBody == null)
			{
				_fLinearProgres = 1.0f;
				_cameraState = ECameraState.CAMERA_STOP_MOVE;
			}else
				_fLinearProgres = _fMoveToCurrentTime / _fMoveToTime;
			
			// The rigidbody survives the plain move started when a followed target stopped, so
			// horizontal motion here resumes timed following.
			if (_TargetRigidBody)
			{
				if (_TargetRigidBody.velocity.x != 0)
				{
				  	SetTarget(_TargetRigidBody, _fZoomSpeedFactory, _fOffsetMin, _fOffsetSpeedFactory, ECameraCurve.CURVE_ACCELERATE_SLOWDOWN, _fMoveToTime);
				}
			}
			
			float linearEvaluate = _currentMoveCurve.Evaluate(_fLinearProgres);
			
			_v3CurrentPosition = Vector3.Lerp(_v3StartPosition, _v3DestPosition, linearEvaluate);
			
			_myCamera.transform.position = new Vector3(_v3CurrentPosition.x, _v3CurrentPosition.y, _myCamera.transform.position.z);
			
			// The event fires after the final position is written, so handlers see the camera at
			// its destination.
			if (_cameraState == ECameraState.CAMERA_STOP_MOVE)
				OnCameraMoveEnd();
		
			break;
		}
		
		case ECameraState.CAMERA_SET_TARGET:
		{
			// Snaps every frame to the point captured by SetTarget(GameObject); the object's later
			// movement is not tracked.
			_myCamera.transform.position = new Vector3(_v3DestPosition.x, _v3DestPosition.y, _myCamera.transform.position.z);
			break;	
		}
			
		case ECameraState.CAMERA_FOLLOW:
		{	
			_fMoveToCurrentTime += Time.deltaTime;
			_fLinearProgres = _fMoveToCurrentTime / _fMoveToTime;
		
				float linearEvaluate = _currentMoveCurve.Evaluate(_fLinearProgres);
			
				if (_TargetRigidBody != null)
				{
					if (_TargetRigidBody.velocity.x != 0.0f)
					{
						float absoluteVelocity = Mathf.Abs(_TargetRigidBody.velocity.x);
						// Leads the target in its direction of travel by offsetSpeedFactor × |vx|.
						// Example: x 10, vx -4 and factor 0.5 give 8.
						_v3CurrentPosition.x = 
							_TargetRigidBody.position.x + _fOffsetSpeedFactory * absoluteVelocity * Mathf.Sign(_TargetRigidBody.velocity.x);
						_v3CurrentPosition.y = _TargetRigidBody.position.y;
						_v3CurrentPosition.z = _myCamera.transform.position.z;
						
						// Faster targets widen the view, limited to 7..15 before
						// SetNewCameraOrtoSize clamps it again. Example: min ortho 8, factor 0.5
						// and |vx| 4 give 10.
						float fTargetOrtho = Mathf.Clamp(_fMinOrtho + _fZoomSpeedFactory * absoluteVelocity, 7f, 15f);
						
						// set from animation time
						if (_bSetTargetInTime)
						{
							_fCurrentCameraOrtho = _myCamera.orthographicSize;
							// The start is re-read from the camera every frame, so each frame
							// covers a curve-weighted share of the remaining distance rather than
							// following a fixed path.
							_v3StartPosition.x = _myCamera.transform.position.x;
							_v3StartPosition.y = _myCamera.transform.position.y;
							
							// If the speed lead is no larger than the minimum offset, or speed
							// would not widen the view past the minimum, the camera sits at the
							// fixed minimum offset and keeps its current size.
							if (absoluteVelocity * _fOffsetSpeedFactory > _fOffsetMin && fTargetOrtho > _fMinOrtho)
							{
								_v3CurrentPosition.x = _v3StartPosition.x + (_v3CurrentPosition.x - _v3StartPosition.x) * linearEvaluate;
								_fCurrentCameraOrtho = Mathf.Lerp(_fCurrentCameraOrtho, fTargetOrtho, linearEvaluate);
							}
							else
							{
								_v3CurrentPosition.x = _TargetRigidBody.position.x + _fOffsetMin * Mathf.Sign(_TargetRigidBody.velocity.x);
								fTargetOrtho  = _fMinOrtho;
							}
							
							_v3CurrentPosition.y = _v3StartPosition.y + ((_TargetRigidBody.transform.position.y - _v3StartPosition.y) * linearEvaluate);
							SetNewCameraOrtoSize(_fCurrentCameraOrtho);
						}else
						{
							SetNewCameraOrtoSize(fTargetOrtho);
						}
						
						_myCamera.transform.position = _v3CurrentPosition;
					}
					else
					{
						// The third component is ignored because MoveToInternal keeps the camera's
						// z. Switching to MOVE_TO first is what lets the Zoom below pass its
						// follow-state check.
						MoveToInternal(new Vector3(_TargetRigidBody.transform.position.x + _fOffsetMin , _TargetRigidBody.transform.position.y, _myCamera.transform.position.y), BaseCamera.ECameraCurve.CURVE_ACCELERATE_SLOWDOWN, _fMoveToTime);
						// Scales the current size by min/_fCurrentCameraOrtho, which lands on the
						// minimum ortho when _fCurrentCameraOrtho matches the camera's size.
						Zoom(_fMinOrtho / _fCurrentCameraOrtho, ECameraCurve.CURVE_ACCELERATE_SLOWDOWN, _fMoveToTime);
					}
				}
				else // standard move to
				{
					// With no rigidbody, the camera moves back to the recorded start position.
					MoveToInternal(
						new Vector3(_v3StartPosition.x, _v3StartPosition.y, _myCamera.transform.position.z),
						ECameraCurve.CURVE_ACCELERATE_SLOWDOWN, _fMoveToTime);
				}
			}
			break;
		}
	}
	
	public void MoveTo(GameObject obj, ECameraCurve curveType, float t)
	{
		_TargetRigidBody = null;
		MoveToInternal(obj.transform.position, curveType, t);
	}
	
	public void MoveTo(Vector3 v3DestPoint, ECameraCurve curveType, float t)
	{
		_TargetRigidBody = null;
		MoveToInternal(v3DestPoint, curveType, t);
	}
	
	/// <summary>
	/// The Vector2 sum converts to a Vector3 with z 0, but MoveToInternal replaces z with the
	/// camera's, so only x and y change.
	/// </summary>
	public void Move(Vector2 v2MoveVector, ECameraCurve curveType, float t)
	{
		_TargetRigidBody = null;
		Vector2 newVector = _myCamera.transform.position.ToVector2() + v2MoveVector;
		MoveToInternal(newVector, curveType, t);
	}
	
	/// <summary>
	/// Turns the current position into a zero-length move. The next MoveUpdate completes it at
	/// once, because elapsed time exceeds 0, and raises OnCameraMoveEnd if no rigidbody is
	/// assigned.
	/// </summary>
	public void StopMoveTo()
	{
		_v3StartPosition = _myCamera.transform.position;
		_v3DestPosition = _v3StartPosition;
		_v3CurrentPosition = _v3StartPosition;
		_fMoveToTime = 0;
		_fMoveToCurrentTime = 0;
		_currentMoveCurve = GetCurve(ECameraCurve.CURVE_LINEAR);
		_cameraState = ECameraState.CAMERA_MOVE_TO;
	}
	
	/// <summary>
	/// Leaves _TargetRigidBody as it is, which lets a stopped follow target resume following; the
	/// public Move and MoveTo calls clear it first.
	/// </summary>
	private void MoveToInternal(Vector3 v3DestPoint, ECameraCurve curveType, float t)
	{
		_v3StartPosition = _myCamera.transform.position;
		_v3DestPosition = new Vector3(v3DestPoint.x, v3DestPoint.y, _myCamera.transform.position.z);
		_v3CurrentPosition = _v3StartPosition;
		_fMoveToTime = t;
		_fMoveToCurrentTime = 0;
		_currentMoveCurve = GetCurve(curveType);
		
		_cameraState = ECameraState.CAMERA_MOVE_TO;
	}
	
	public void SetTarget(GameObject obj)
	{
		_v3DestPosition = new Vector3((float)(obj.transform.position.x), (float)(obj.transform.position.y), (float)(_myCamera.transform.position.z));
		_cameraState  =  ECameraState.CAMERA_SET_TARGET;
	}
	
	public void SetTarget(GameObject obj, ECameraCurve curveType, float t)
	{
		MoveTo(obj, curveType, t);
	}
	
	/// <summary>
	/// MoveTo rewrites the start and destination set here, so the result is a plain move to the
	/// object's x plus offset.
	/// </summary>
	public void SetTarget(GameObject obj, float offset, ECameraCurve curveType, float t)
	{
		_v3StartPosition = _myCamera.transform.position;
		_v3DestPosition = new Vector3((float)(obj.transform.position.x + offset), (float)(obj.transform.position.y), (float)(_myCamera.transform.position.z));
		
		MoveTo (_v3DestPosition, curveType, t);
	}
	
	public void SetTarget (Rigidbody2D rb, 
							float zoomSpeedFactor, 
							float offsetMin, 
							float offsetSpeedFactor, 
							ECameraCurve curveType, 
							float t)
	{
		SetTarget(rb, zoomSpeedFactor, offsetMin, offsetSpeedFactor);

		_fCurrentCameraOrtho = _myCamera.orthographicSize;
		
		_currentMoveCurve = GetCurve(curveType);
		_fMoveToTime = t;
		_bSetTargetInTime = true;
		_fMoveToCurrentTime = 0;
	}
	
	/// <summary>
	/// Enters follow mode at once but leaves _bSetTargetInTime and the move duration as they were,
	/// so following that was timed stays timed.
	/// </summary>
	public void SetTarget (Rigidbody2D rb, float zoomSpeedFactor, float offsetMin, float offsetSpeedFactor)
	{
		_v3StartPosition = _myCamera.transform.position;
		_v3DestPosition = new Vector3(rb.transform.position.x, rb.transform.position.y, _myCamera.transform.position.z);
		
		_TargetRigidBody = rb;
		
		_fOffsetMin = offsetMin;
		
		_fZoomSpeedFactory = zoomSpeedFactor;
		_fOffsetSpeedFactory = offsetSpeedFactor;
		_cameraState = ECameraState.CAMERA_FOLLOW;
	}
	
	//
	// Shake
 	//
	
	public void ShakeUpdate()
	{
		if (_bShakeInProgress)
		{
			_fShakeCurrentTime += Time.deltaTime;
		
			if (_fShakeCurrentTime > _fShakeTime)
			{
				_fLinearProgres = 1.0f;
				_bShakeInProgress = false;
			}else
				_fLinearProgres = _fShakeCurrentTime / _fShakeTime;	
			
			// The offset radius is the curve value times the amplitude, in a new random direction
			// each frame.
			float linearEvaluate = _currentShakeCurve.Evaluate(_fLinearProgres) * _fShakeAmplitude;
			Vector3 v3ShakeOffset = new Vector3(Random.insideUnitCircle.x * linearEvaluate, Random.insideUnitCircle.y * linearEvaluate, 0);
			// While stopped nothing rewrites the position, so the previous offset is removed first
			// and none is left once the shake ends.
			bool bStopped = _cameraState == ECameraState.CAMERA_STOP_MOVE;
			if (bStopped)
			{
				_myCamera.transform.position -= _v3LastShakeOffset;
				if (!_bShakeInProgress)
					v3ShakeOffset = Vector3.zero;
			}
			_myCamera.transform.position += v3ShakeOffset;
			_v3LastShakeOffset = bStopped ? v3ShakeOffset : Vector3.zero;
		}
	}
	
	public void Shake(float amplitude, ECameraCurve curveType, float t)
	{
		_fShakeAmplitude = amplitude;
		_fShakeTime = t;
		_fShakeCurrentTime = 0;
		_currentShakeCurve = GetCurve(curveType);
		_bShakeInProgress = true;
	}
	
	//
	// Zoom
	//
	
	public void ZoomUpdate()
	{	
		// Idle once elapsed time exceeds the duration; the frame that crosses it still runs with
		// progress 1, so the exact destination size is applied.
		if (_fZoomToCurrentTime > _fZoomTime)
			return;
		
		_fZoomToCurrentTime += Time.deltaTime;
		
		if (_fZoomToCurrentTime > _fZoomTime)
			_fLinearProgres = 1.0f;
		else
			_fLinearProgres = _fZoomToCurrentTime / _fZoomTime;

		float linearEvaluate = _currentZoomCurve.Evaluate(_fLinearProgres);
				
		// Interpolates from the size captured when the zoom began, so the result depends only on
		// progress, not on earlier frames.
		_fCurrentCameraOrtho = Mathf.Lerp(_fStartOrtographicSize, _fDestOrtho, linearEvaluate);
		
		SetNewCameraOrtoSize(_fCurrentCameraOrtho);
	}
	
	private void SetZoomImidiate()
	{
		// MaxValue keeps ZoomUpdate idle so it does not replay the zoom just applied.
		_fZoomToCurrentTime = float.MaxValue;
		_fLinearProgres = 1.0f;
		
		_fCurrentCameraOrtho = _fDestOrtho;
		SetNewCameraOrtoSize(_fDestOrtho);
	}
	
	public void Zoom(float zoomPerc, ECameraCurve curveType, float t)
	{
		// Refused while following a rigidbody, because following sets the size itself every frame.
		if (_cameraState == ECameraState.CAMERA_FOLLOW && _TargetRigidBody != null)
		{
			DebugUtils.LogWarning("Can't Zoom camera while following rigid body target");
			
			return;
		}
		
		_fStartOrtographicSize = _myCamera.orthographicSize;
		
		// This is the zoom percentage on the orhographic of the camera
		_fDestOrtho = _fStartOrtographicSize * zoomPerc;
		
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
	}
	
	public void ZoomTo(float TargetOrthosize, ECameraCurve curveType, float t)
	{
		if (_cameraState == ECameraState.CAMERA_FOLLOW && _TargetRigidBody != null)
		{
			DebugUtils.LogWarning("Can't Zoom camera while following rigid body target");
			return;
		}
		
		_fStartOrtographicSize = _myCamera.orthographicSize;
		
		_fDestOrtho = TargetOrthosize;
		
		if(_fDestOrtho < 5f)
		{
			_fDestOrtho = 5f;
		}
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
		
	}
	
	public void ScrollZoom(float Orthosize, ECameraCurve curveType, float t)
	{
		if (_cameraState == ECameraState.CAMERA_FOLLOW && _TargetRigidBody != null)
		{
			DebugUtils.LogWarning("Can't Zoom camera while following rigid body target");
			return;
		}
		
		_fStartOrtographicSize = _myCamera.orthographicSize;
		
		//
		// This is the percentage added to the orhographic (not the total)
		//
		
		_fDestOrtho = _fStartOrtographicSize + Orthosize;
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
		
	}
	
	public void ResetZoom(ECameraCurve curveType, float t)
	{
		if (_cameraState == ECameraState.CAMERA_FOLLOW && _TargetRigidBody != null)
		{
			DebugUtils.LogWarning("Can't Zoom camera while following rigid body target");
			return;
		}
		
		_fStartOrtographicSize = _myCamera.orthographicSize;
		_fDestOrtho = DEF_ORTHO_SIZE;
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
		
	}
	
	/// <summary>
	/// Unlike Zoom, ZoomTo, ScrollZoom and ResetZoom, the width, height and rect zooms do no
	/// follow-state check.
	/// </summary>
	public void ZoomToWidth(float fRectWidth, ECameraCurve curveType, float t)
	{
		_fStartOrtographicSize = _myCamera.orthographicSize;
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		// Visible width is 2 × size × aspect, so size = width / aspect / 2. Example: width 32 at
		// aspect 1.6 gives 10.
		_fDestOrtho = fRectWidth / GetAspectRatio() * 0.5f;
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
	}
	
	public void ZoomToHeight(float fRectHeight, ECameraCurve curveType, float t)
	{
		_fStartOrtographicSize = _myCamera.orthographicSize;
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		_fDestOrtho = fRectHeight * 0.5f;
		
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
	}
	
	
	public void ZoomToRect(Vector2 v2RectSize, ECameraCurve curveType, float t)
	{
		_fStartOrtographicSize = _myCamera.orthographicSize;
		_fCurrentCameraOrtho = _fStartOrtographicSize;
		// Takes the larger of the height-based and width-based sizes so the whole rect is visible.
		// Example: 32 × 24 at aspect 1.6 gives max(12, 10) = 12.
		_fDestOrtho = Mathf.Max(v2RectSize.y * 0.5f, v2RectSize.x / GetAspectRatio() * 0.5f);
		
		_fZoomTime = t;
		_fZoomToCurrentTime = 0;
		_currentZoomCurve = GetCurve(curveType);
		
		if (t < TIME_EPSILON)
			SetZoomImidiate();
	}
}
