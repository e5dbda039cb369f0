/*
 * Each physics step, applies a constant acceleration to the object's Rigidbody while it is not
 * kinematic. The acceleration is zero until SetConstantForce sets it.
 */
using UnityEngine;

public class DefaultAcceleration : MonoBehaviour
{
    private Vector3 _constantForceBuffer = Vector3.zero;

    private Rigidbody thisRigidbody;

    private void Awake()
    {
        if (thisRigidbody == null)
        {
            thisRigidbody = GetComponent<Rigidbody>();
        }
    }

    public void SetConstantForce(Vector3 constantForce)
    {
        _constantForceBuffer = constantForce;
    }

    //Use this for change rigibody in FixedUpdate
    void FixedUpdate()
    {
        // Kinematic bodies are skipped because forces do not move them.
        if (!thisRigidbody.isKinematic)
        {
            thisRigidbody.AddForce(_constantForceBuffer,ForceMode.Acceleration);
        }
    }
}
