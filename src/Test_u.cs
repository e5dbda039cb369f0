/// <summary>
/// Tracks a per-frame time step that ignores Unity's time scale, and wraps touch data in a struct.
/// Init records the current real time and starts the step at Time.maximumDeltaTime. Update, called
/// once per frame, either measures real elapsed time when the game is nearly paused or divides
/// Time.deltaTime by timeScale. tk2dUITouch copies a Unity Touch, or explicit values, into
/// read-only properties.
/// </summary>
public static class tk2dUITime {
	private static double lastRealTime;

	private static float _deltaTime = 0.016666668f;

	public static float deltaTime {
		get { return _deltaTime; }
	}

	public static void Init()  {
		lastRealTime = UnityEngine.Time.realtimeSinceStartup;
		_deltaTime = UnityEngine.Time.maximumDeltaTime;
	}

	public static void Update() {
		float timeNow = UnityEngine.Time.realtimeSinceStartup;
		if (UnityEngine.Time.timeScale < 0.001f) {
			// With timeScale near zero, Time.deltaTime is near zero too, so real elapsed time is
			// used instead, capped at 1/15 s: a 0.5 s stall gives 0.0667.
			_deltaTime = UnityEngine.Mathf.Min(1.0f/15.0f, (float)(timeNow - lastRealTime));
		} else {
			// Dividing undoes the scaling: timeScale 0.5 and Time.deltaTime 0.008 give 0.016.
			_deltaTime = UnityEngine.Time.deltaTime / UnityEngine.Time.timeScale;
		}
		lastRealTime = timeNow;
	}
} // end class tk2dUITime
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=1)] public struct tk2dUITouch {
	public const int MOUSE_POINTER_FINGER_ID = 9999;

	public UnityEngine.TouchPhase phase { get; private set; }

	public int fingerId { get; private set; }

	public UnityEngine.Vector2 position { get; private set; }

	public UnityEngine.Vector2 deltaPosition { get; private set; }

	public float deltaTime { get; private set; }

	public tk2dUITouch(UnityEngine.TouchPhase _phase, int _fingerId, UnityEngine.Vector2 _position, UnityEngine.Vector2 _deltaPosition, float _deltaTime) : this() {
		this.phase = _phase;
		this.fingerId = _fingerId;
		this.position = _position;
		this.deltaPosition = _deltaPosition;
		this.deltaTime = _deltaTime;
	}

	public tk2dUITouch(UnityEngine.Touch touch) : this() {
		this.phase = touch.phase;
		this.fingerId = touch.fingerId;
		this.position = touch.position;
		this.deltaPosition = touch.deltaPosition;
		this.deltaTime = touch.deltaTime;
	}

	public override string ToString() {
		return phase.ToString() + "," + fingerId + "," + this.position + "," + deltaPosition + "," + deltaTime;
	}

}
