using UnityEngine;
using System.Collections;

/// <summary>
/// Flies a cannonball along a timed ballistic arc with a smoke trail and damages the catapult when
/// the time runs out.
/// </summary>
public class CannonballProjectile : MonoBehaviour 
{
	#region public members
	public GameObject sprite;
	private float 	flightDuration;
	public float 	speed;
	#endregion
	
	#region private members
	private float	damage;
	private ParticleControl smokeParticle;
	#endregion
	
	#region constants
	private const float PROJECTILE_SPEED 	= 0.04f;
	public	float gravity 					= 9.8f;
	#endregion

	#region Awake
	public void Awake()
	{
		speed = PROJECTILE_SPEED;
	}
	#endregion
	
	#region Shoot
	public void Shoot(Transform Target, float damageValue)
	{
		//Target position is randomized to simulate imperfect shot
		Vector3 targetPos 	= Target.transform.position + new Vector3(Random.Range(-2, 2), 0.0f, 0.0f);
		damage 				= damageValue;
		StartCoroutine(SimulateProjectile(targetPos));
	}

	#endregion

	#region SimulateProjectile
	/// <summary>
	/// Controls Projectile and destroys it when it hits target
	/// causing damage
	/// </summary>
	/// <returns>The projectile.</returns>
	/// <param name="Target">Target.</param>
	IEnumerator SimulateProjectile(Vector3 Target)
	{
		// Flight time scales with distance, with no jitter. For example, 50 units × 0.04 = 2 s.
		flightDuration 	= speed * Vector3.Distance(transform.position, Target);
		Vector3 velocity = calculateBestThrowSpeed(transform.position, Target, flightDuration );
		// The smoke is attached once per object and stopped in OnDisable.
		if(smokeParticle==null)
		{
			smokeParticle=Singleton.ParticleManager.SpawnAndAttachParticleControl("rocketFlyParticle", this.gameObject);
		}
		SoundManager.PlaySFX(SoundManager.Load("fxGameRoomCanonShootFly"), true);
		float elapse_time=0.0f;
		while (elapse_time<flightDuration)
		{
			
			// Frame-by-frame integration, so the end point only approximately matches the target.
			Vector3 move=new Vector3(velocity.x*Time.deltaTime, (velocity.y-gravity*elapse_time)*Time.deltaTime, 0.0f);

			float angle=Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg;
			
			//Rotate cannonball sprite
			sprite.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
			transform.Translate(move);
			elapse_time+=Time.deltaTime;
			yield return null;
		}
		// The hit is timed, not collided: damage always lands when the duration ends.
		Singleton.ParticleManager.SpawnParticleControl("cannonballHitCatapultParticle", transform.position);
		 
		Singleton.CatapultManager.AddDamage(damage);
		 
		SoundManager.PlaySFX(SoundManager.Load("fxGameCatapultCanonHit"), true);
		Destroy(gameObject);
		yield break;
	}
	#endregion

	#region calculateBestThrowSpeed
	private Vector3 calculateBestThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget)
	{
		//Calculate distance to target
		Vector3 toTarget=target-origin;
		
		//Get a horizontal direction
		Vector3 toTargetXZ=toTarget;
		toTargetXZ.y=0;
		
		//Get Y component from distance to target
		float yOffset=toTarget.y;
		
		//Get XZ distance
		float xzDist=toTargetXZ.magnitude;
		
		//Get time to target
		float t=timeToTarget;
		
		// Solves y = vy·t - g·t²/2 for vy. For example, yOffset 0 and t 2 gives vy = 9.8.
		float velocityY=yOffset/t + 0.5f*gravity*t;
		float velocityXZ=xzDist/t;
		
		Vector3 result=toTargetXZ.normalized;
		result*=velocityXZ; //Horizontal component of velocity, in the direction of the target
		result.y=velocityY; //Vertical component of velocity.
		
		return result;
	}
	#endregion
	
	/// <summary>
	/// Stops the trail when the ball is disabled or destroyed, so the particle does not keep
	/// emitting.
	/// </summary>
	private void OnDisable()
	{
		if(smokeParticle!=null)
		{
			smokeParticle.Stop(true);
		}
	}
}
