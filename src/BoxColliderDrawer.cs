/*
 * Draws the outline of this object's BoxCollider bounds as four debug lines every frame. Start
 * turns drawing off, with a warning, when no BoxCollider is present.
 */
using UnityEngine;

public class BoxColliderDrawer : MonoBehaviour
{
	private BoxCollider boxCollider;
	public Color color = Color.green;
	public bool enable = true;
	
	void Start()
	{
		boxCollider = GetComponent<BoxCollider>();
		
		if (boxCollider == null)
		{
			enable = false;
			DebugUtils.LogWarning("Object: " + gameObject.name + " has no BoxCollider to draw!!");
		}
	}
	
	public void Update() 
	{
		if(enable)
		{
			DebugDrawRect();
		}
	}
	
	private void DebugDrawRect()
	{
		// The rectangle is flattened to the object's own z rather than the bounds' depth, so only
		// the x/y extent is shown.
		float initZ = gameObject.transform.position.z;
		
		Bounds bounds = boxCollider.bounds;
		
		Vector3 bl = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, initZ);
		Vector3 tl = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, initZ);
		Vector3 tr = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, initZ);
		Vector3 br = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y - bounds.extents.y, initZ);
		
		// Debug lines last one frame by default, which is why Update redraws them each time.
		Debug.DrawLine(bl, tl, color);
		Debug.DrawLine(tl, tr, color);
		Debug.DrawLine(tr, br, color);
		Debug.DrawLine(br, bl, color);
	}
}
