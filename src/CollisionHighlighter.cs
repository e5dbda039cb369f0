/*
 * Draws each contact normal as a one-unit red debug ray on every frame a collision begins or
 * persists.
 */
using UnityEngine;

public class CollisionHighlighter: MonoBehaviour
{
    void OnCollisionEnter(Collision c)
    {
        foreach (ContactPoint point in c.contacts) Debug.DrawRay(point.point, point.normal, Color.red);
    }
	void OnCollisionStay(Collision c)
	{
		foreach (ContactPoint point in c.contacts) Debug.DrawRay(point.point, point.normal, Color.red);
	}
}
