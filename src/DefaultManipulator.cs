/*
 * Applies scale, world position and rotation sent by a manipulator to this object, each skipped
 * while its lock flag is set. Scale is local, rotation is world, and position goes through
 * Usefull.SetWorldPosition.
 */
using Constants;
using UnityEngine;
using GameHelpers;



public class DefaultManipulator : MonoBehaviour
{
    public bool lockPosition;
    public bool lockRotation;
    public bool lockScale;

    /// <summary>
    /// Cached in Awake and used by the scale and rotation handlers.
    /// </summary>
    private Transform thisTransform;

    void Awake()
    {
        thisTransform = transform;
    }


    public virtual void onManipulatorScale(Vector3 newScale)
    {
        if (lockScale == false)
        {
            thisTransform.localScale = newScale;
        }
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
