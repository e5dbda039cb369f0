/*
 * Keeps an object drifting in a sine pattern around a base position and can glide that base to a
 * new spot. Update first advances any move begun by SetBasePosition, easing x and y and raising
 * OnChangePosComplete when the move ends. It then adds the sine offsets to the base and writes the
 * sum as the local position.
 */
using UnityEngine;

/// <summary>
/// Floating island.
/// </summary>
public class FloatingObjectBehaviour : MonoBehaviour {
	public delegate void BehaviourComplete();
	public event BehaviourComplete OnChangePosComplete = delegate {};

	#region Private Fields
	public Vector2 period = new Vector2 (1f, 2f);
	public Vector2 periodOffset = new Vector2 (0.0f, 0.8f);
	public Vector2 amplitude = new Vector2(10, 10f);
	private float _fTimeCounter = 0f;

	private Vector3 _v3BaseIslandPosition = Vector3.zero;
	private Vector3 _v3OldPosition = Vector3.zero;
	private Vector3 _v3NewPosition = Vector3.zero;

	private bool _bLerpPos;
	private float _fLerpTime;
	private float _fChangePosProgress;
	#endregion
	
	#region GameObject
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// Basic time
		_fTimeCounter = 0f;

		// Both vectors are zero unless SetBasePosition ran before Start. In that case the
		// requested target is kept rather than replaced by the current position.
		if (_v3BaseIslandPosition == _v3NewPosition)
		{
			_v3BaseIslandPosition = gameObject.transform.localPosition;
			_v3BaseIslandPosition.z = 0f;
			_v3NewPosition = _v3BaseIslandPosition;
		}
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		if (_bLerpPos == true)
		{
			_fChangePosProgress += Singleton<TimeMachine>.Instance.deltaTimeReal;
			// A zero lerp time makes this ratio infinite or NaN, and neither is below 1, so the
			// move completes on that frame.
			float iProgress = _fChangePosProgress / _fLerpTime;
			if (iProgress < 1f)
			{
				float iSlowdown = MathUtils.Progress.AcceleratedSlowdown(iProgress);
				_v3BaseIslandPosition.x = Mathf.Lerp(_v3OldPosition.x, _v3NewPosition.x, iSlowdown);
				_v3BaseIslandPosition.y = Mathf.Lerp(_v3OldPosition.y, _v3NewPosition.y, iSlowdown);
			}
			else
			{
				_v3BaseIslandPosition = _v3NewPosition;
				_fLerpTime = 0f;
				_fChangePosProgress = 0f;
				_bLerpPos = false;
				OnChangePosComplete();
			}
		}

		// Time advances at 0.65 of real time. With the default periods the y swing runs twice as
		// fast as the x swing, and each swings up to 10 units either way.
		_fTimeCounter += Singleton<TimeMachine>.Instance.deltaTimeReal * 0.65f;

		// Calculate the final position applying the floating island formula, and the calling base position
		Vector3 v3FinalPosition = new Vector3(Mathf.Sin( _fTimeCounter * period.x + periodOffset.x ) * amplitude.x, Mathf.Sin(_fTimeCounter * period.y + periodOffset.y) * amplitude.y, 0f);
		Usefull.SetLocalPosition(gameObject, _v3BaseIslandPosition + v3FinalPosition);
	}

	public void SetBasePosition(Vector3 newPos, float fLerpTime = 1f)
	{
		_v3OldPosition = _v3BaseIslandPosition;
		_v3NewPosition = newPos;
		_fLerpTime = fLerpTime;
		_fChangePosProgress = 0f;
		_bLerpPos = true;
	}
	#endregion
}
