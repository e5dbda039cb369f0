using UnityEngine;

/// <summary>
/// Wobbles scale around 1 on two sine waves, e.g. amplitude 0.1 swings between 0.9 and 1.1.
/// </summary>
public class GellyBehaviour : MonoBehaviour
{
	#region Private Fields
	public Vector2 period = new Vector2 (5f, 5f);
	public Vector2 periodOffset = new Vector2 (0.0f, 0.8f);
	public Vector2 amplitude = new Vector2(0.1f, 0.1f);
	private float _fTimeCounter = 0f;
	
	#endregion

	#region GameObject
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// Basic time
		_fTimeCounter = 0f;
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Update time counter
		_fTimeCounter += Singleton<TimeMachine>.Instance.deltaTimeReal * 0.65f;
		
		// Calculate the final scale applying the floating formula around the base scale
		gameObject.transform.localScale = new Vector3(
			1f + Mathf.Sin( _fTimeCounter * period.x + periodOffset.x ) * amplitude.x, 
			1f + Mathf.Sin( _fTimeCounter * period.y + periodOffset.y ) * amplitude.y,
			0f);
	}
	#endregion
}
