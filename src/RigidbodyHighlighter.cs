/*
 * Draws an editor gizmo for objects that have a Rigidbody2D. It is white while the body sleeps and
 * red while awake, at 0.75 alpha. The shape is a sphere for a SphereCollider and a flat box
 * otherwise.
 */
using UnityEngine;

public class RigidbodyHighlighter : MonoBehaviour 
{
    void OnDrawGizmos() 
    {
        if (GetComponent<Rigidbody2D>()) 
        {
            Color color = GetComponent<Rigidbody2D>().IsSleeping() ? Color.white : Color.red;
            color.a = 0.75f;

            Gizmos.color = color;

            // Рисуем куб, если тип Коллайдера другой! (сфера)
            if (GetComponent<Collider>().GetType() == typeof (SphereCollider))
            {
                Gizmos.DrawSphere(transform.position, 1.0f);
            }
            else
            {
                Gizmos.DrawCube(transform.position, new Vector3(2.0f, 2.0f, 0.2f));
            }
        }
    }
}
