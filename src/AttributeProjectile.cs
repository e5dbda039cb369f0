using UnityEngine;

/// <summary>
/// A catapult projectile whose flight attributes (speed, damage, range) field rooms can reduce. It
/// flies under its own gravity scale, so the catapult rescales its launch speed to keep the aimed
/// arc, and predicts that arc for the trajectory preview.
/// </summary>
public class AttributeProjectile : BaseProjectile
{
    /// <summary>
    /// World gravity the catapult aims for; the projectile falls with GravityScale times it.
    /// </summary>
    private static readonly Vector2 REFERENCE_GRAVITY = new Vector2(0f, -9.81f);

    public float GravityScale = 1f;

    /// <summary>
    /// Share of an attribute taken away per unit of reduction; a reduction of 1 halves it.
    /// </summary>
    public float AttributeReduceStep = 0.5f;

    /// <summary>
    /// Scale of the damage this projectile deals; field rooms lower it.
    /// </summary>
    public float DamageMultiplier = 1f;

    private Vector2 _trajectoryVelocity;

    /// <summary>
    /// Scales a launch speed computed for the reference gravity so the projectile, falling with
    /// GravityScale, flies the same path: the path is the same when speed squared scales with
    /// gravity.
    /// </summary>
    public Vector2 RecalculateVelocityWithNewGravityScale(Vector2 velocity)
    {
        return velocity * Mathf.Sqrt(Mathf.Max(GravityScale, 0f));
    }

    /// <summary>
    /// Starts a trajectory prediction at the launch speed.
    /// </summary>
    public void InitTrajetory(Vector2 initialVelocity)
    {
        _trajectoryVelocity = initialVelocity;
    }

    /// <summary>
    /// One step of the prediction: the speed takes gravity and the projectile's own extra force,
    /// and the position moves by it.
    /// </summary>
    public Vector3 GetNextTrajectoryPosition(Vector3 position, float deltaTime)
    {
        Vector2 acceleration = REFERENCE_GRAVITY * GravityScale + GetAdditionalForce(_trajectoryVelocity);
        _trajectoryVelocity += acceleration * deltaTime;
        return position + new Vector3(_trajectoryVelocity.x * deltaTime, _trajectoryVelocity.y * deltaTime, 0f);
    }

    /// <summary>
    /// Lowers one attribute by amount steps of AttributeReduceStep: speed slows the flight at once,
    /// damage lowers DamageMultiplier, range makes the projectile fall faster.
    /// </summary>
    public void ReduceAttribute(BaseFieldRoomBattle.AttributeReduceEnum attribute, float amount)
    {
        float factor = Mathf.Clamp01(1f - AttributeReduceStep * amount);

        switch (attribute)
        {
            case BaseFieldRoomBattle.AttributeReduceEnum.ATTRIBUTE_SPEED:
                Rigidbody2D body = GetComponent<Rigidbody2D>();
                if (body != null)
                {
                    body.velocity = body.velocity * factor;
                }
                break;
            case BaseFieldRoomBattle.AttributeReduceEnum.ATTRIBUTE_DAMAGE:
                DamageMultiplier *= factor;
                break;
            case BaseFieldRoomBattle.AttributeReduceEnum.ATTRIBUTE_RANGE:
                if (factor > 0f)
                {
                    GravityScale /= factor;
                }
                break;
        }
    }
}
