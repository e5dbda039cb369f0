/*
 * Does the same as DefaultManipulator, but ignores scale requests below a minimum.
 */
using Constants;
using UnityEngine;
using GameHelpers;



public class DefaultManipulatorScaleLimited : MonoBehaviour
{
    public bool lockPosition;
    public bool lockRotation;
    public bool lockScale;
    public float minScale;

    private Transform thisTransform;

    void Awake()
    {
        thisTransform = transform;
    }


    public virtual void onManipulatorScale(Vector3 newScale)
	{
		if (lockScale == true)
		{
			return;
		}

		// Only the x component is checked, and a too-small request is dropped rather than clamped:
		// with minScale 0.5, a request of 0.4 keeps the previous scale.
		if (newScale.x < minScale)
		{
			return;
		}

		thisTransform.localScale = newScale;
	}

    public virtual void onManipulatorPosition(Vector3 newPosition)
    {
        if (lockPosition == false)
        {
            Usefull.SetWorldPosition(gameObject, newPosition);
        }
    }

    public virtual void onManipulatorRotate(Quaternion rotation)
    {
        if (lockRotation == false)
        {
            thisTransform.rotation = rotation;
        }
    }
}
