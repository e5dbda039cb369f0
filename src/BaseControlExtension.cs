/*
 * Holds a rectangle size and a center offset for a control, can draw that rectangle in red each
 * frame for debugging, and reports its size scaled by the transform's local scale. The drawn
 * rectangle uses the world lossy scale, while GetLocalSize uses only the local scale.
 */
using UnityEngine;

public class BaseControlExtension : MonoBehaviour 
{
	public bool debugDraw = false;
	
	public Vector2 controlSize = new Vector2(100,100);
	public Vector2 controlCenter = new Vector2(0,0);
	
	
	public void Update()
	{
		if(debugDraw)
		{
			DebugDrawRect();
		}
	}
	
	public void DebugDrawRect()
	{
		float 	z = gameObject.transform.position.z;
		Vector3 scale = gameObject.transform.lossyScale;
		Vector3 pos = gameObject.transform.position;	
		
		// The offset is scaled by lossyScale, so a controlCenter of (10,0) at scale 2 moves the
		// center by 20 units.
		pos.x += controlCenter.x * scale.x;
		pos.y += controlCenter.y * scale.y;
		
		// Corners run bottom-left, top-left, top-right, bottom-right, each half the scaled size
		// from the center; for example, size 100 at scale 1 gives a half-extent of 50.
		Vector3 v1 = new Vector3( pos.x - controlSize.x*scale.x*0.5f, pos.y - controlSize.y*scale.y*0.5f, z );
		Vector3 v2 = new Vector3( pos.x - controlSize.x*scale.x*0.5f, pos.y + controlSize.y*scale.y*0.5f, z );
		Vector3 v3 = new Vector3( pos.x + controlSize.x*scale.x*0.5f, pos.y + controlSize.y*scale.y*0.5f, z );
		Vector3 v4 = new Vector3( pos.x + controlSize.x*scale.x*0.5f, pos.y - controlSize.y*scale.y*0.5f, z );
	
		Debug.DrawLine(v1, v2, Color.red);
		Debug.DrawLine(v2, v3, Color.red);
		Debug.DrawLine(v3, v4, Color.red);
		Debug.DrawLine(v4, v1, Color.red);
	}

	public Vector2 GetLocalSize()
	{
		return new Vector2( controlSize.x * gameObject.transform.localScale.x, controlSize.y * gameObject.transform.localScale.y );
	}
}
