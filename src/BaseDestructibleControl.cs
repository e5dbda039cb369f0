/*
 * Gives a physics object health that hard impacts and direct damage wear down. At zero health it
 * is destroyed with a puff and a sound. Every frame, it is also removed once it leaves the
 * battle's world bounds on either axis. Collisions and ApplyDamageAndForce both feed
 * OnDestructibleCollisionFromBase, which triggers OnDestructibleDestroyed.
 */
using UnityEngine;

public class BaseDestructibleControl : MonoBehaviour
{
    public enum DestructibleType { DESTRUCTIBLE_COMMON, DESTRUCTIBLE_FORTIFICATION };
    
    [HideInInspector]
    public DestructibleType destructileType;
	
    public float MaxHealthPoints = 50;
    [HideInInspector]
    protected float _fHealthPoints;
	
    /// <summary>
    /// Used in place of the other body's mass in the impact formula when the object hit has no
    /// Rigidbody2D.
    /// </summary>
    public float FloorImpactMultiplier = 1f;
    /// <summary>
    /// Scales only damage passed to ApplyDamageAndForce, not collision damage.
    /// </summary>
    public float fDamageMultiplier = 1f;
    
    
    protected virtual void Start()
    {
        _fHealthPoints = MaxHealthPoints;
    }
    
    protected virtual void Update()
    {
        //Out of bounds, DestroyObject.
        if (transform.position.x < Singleton.BattleManager.MIN_WORLD_BOUNDS.x || transform.position.x > Singleton.BattleManager.MAX_WORLD_BOUNDS.x)
        {
            GameObject.DestroyObject(gameObject);
        }
        else if (transform.position.y < Singleton.BattleManager.MIN_WORLD_BOUNDS.y || transform.position.y > Singleton.BattleManager.MAX_WORLD_BOUNDS.y)
        {
            GameObject.DestroyObject(gameObject);
        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D coll)
    {
        //NULL object means, the room has been shattered, move on
        if (coll.contacts == null || coll.gameObject == null)
        {
            return;
        }

        // Impact is the relative velocity along the first contact normal times both masses: 4
        // units/s with masses 2 and 3 gives 24, which passes the threshold.
        float collisionMag;
        if (coll.rigidbody != null)
            collisionMag = Mathf.Abs(Vector3.Dot(coll.contacts[0].normal, coll.relativeVelocity) * coll.rigidbody.mass * GetComponent<Rigidbody2D>().mass);
        else
            collisionMag = Mathf.Abs(Vector3.Dot(coll.contacts[0].normal, coll.relativeVelocity) * GetComponent<Rigidbody2D>().mass * FloorImpactMultiplier);

        // Impacts of 20 or less do nothing; above that, the full magnitude is taken as damage.
        if (collisionMag > 20)
        {
            OnDestructibleCollisionFromBase(collisionMag, Vector3.zero);
        }
    }

    protected virtual void OnDestructibleCollisionFromBase(float damage, Vector3 force)
    {
        _fHealthPoints -= damage;
        if (_fHealthPoints <= 0)
        {
            OnDestructibleDestroyed(force);
        }
    }
	
    public virtual void OnDestructibleDestroyed(Vector3 appliedForce)
    {        
        Singleton.ParticleManager.SpawnParticleControl("Puff_03", transform.position, 50, 1f, true);
        SoundManager.PlaySFX(SoundManager.LoadFromGroup("destruction"));
		GameObject.DestroyObject(this.gameObject);
    }
    
    /// <summary>
    /// If health reaches zero, the object is queued for destruction before the impulse is applied.
    /// </summary>
    public virtual void ApplyDamageAndForce(float damage, Vector2 force)
    {
        OnDestructibleCollisionFromBase(damage * fDamageMultiplier, force);
        GetComponent<Rigidbody2D>().AddForce(force, ForceMode2D.Impulse);
    }
}
