/*
 * When zFreeze is set and ChangeZPosition has supplied a depth, LateUpdate zeroes the rotation's x
 * and y components and pins position z to that depth.
 */
using UnityEngine;

public class RotationConstraintXY : MonoBehaviour
{
    private float zPosition;

    public bool zFreeze = false;
    private bool isRenderPrioPresent = false;

    public void ChangeZPosition(float newValue)
    {
        zPosition = newValue;
        isRenderPrioPresent = true;
    }

    void LateUpdate()
    {
        if(zFreeze && isRenderPrioPresent)
        {
            gameObject.transform.rotation = new Quaternion(0f, 0f, gameObject.transform.rotation.z, gameObject.transform.rotation.w);
            gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, zPosition); //do a z constraint
        }
    }
}
