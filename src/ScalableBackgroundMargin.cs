using UnityEngine;

/// <summary>
/// Behaviour that puts margins to scalable background in UIScaler.
/// </summary>
public class ScalableBackgroundMargin : MonoBehaviour {
	
	public Vector2 marginSize = new Vector2(100f, 100f);
	public Vector2 marginCenter = new Vector2(0f, 0f);
}
