/*
 * Flies an arrow from its current position to a point near a target along a hand-stepped ballistic
 * arc, then damages the catapult, plays hit effects and destroys itself. Shoot stores the damage
 * and starts the flight coroutine. The coroutine derives the flight time from distance, gets a
 * launch velocity from calculateBestThrowSpeed and moves the object each frame under the same
 * gravity field. Speed is set in Awake, so Awake must run before Shoot.
 */
using UnityEngine;
using System.Collections;

public class ArrowProjectile : MonoBehaviour 
{
	#region public members
	public GameObject sprite;
	public float 	speed;
	#endregion

	#region private members
	private float	flightDuration;
	private float 	damage;
	#endregion

	#region constants
	private const float PROJECTILE_SPEED 	= 0.06f;
	public	float gravity 					= 9.8f;
	#endregion

	#region Awake
	public void Awake()
	{
		speed = PROJECTILE_SPEED;
	}
	#endregion

	#region Shoot
	/// <summary>
	/// The integer Random.Range overload excludes its maximum, so the aim is shifted by -2, -1, 0
	/// or 1 units on x.
	/// </summary>
	public void Shoot(Transform Target, float damageValue)
	{
		//Target position is randomized to simulate imperfect shot 
		Vector3 targetPos = Target.transform.position + new Vector3(Random.Range(-2, 2), 0.0f, 0.0f);
		damage = damageValue;
		StartCoroutine(SimulateProjectile(targetPos));
	}
	#endregion
	#region SimulateProjectile

	IEnumerator SimulateProjectile(Vector3 Target)
	{
		// Flight time grows linearly with distance: 10 units at speed 0.06 gives 0.6 s.
		flightDuration 	= speed * Vector3.Distance(transform.position, Target);
		// Jitters the time by ±20%, so 0.6 s becomes a value from 0.48 to 0.72 s. The velocity
		// below is solved for that time.
		flightDuration = Random.Range(flightDuration - flightDuration*0.2f, flightDuration + flightDuration*0.2f);
		Vector3 velocity = calculateBestThrowSpeed(transform.position, Target, flightDuration );
		
		SoundManager.PlaySFX(SoundManager.Load("fxGameRoomArcherShootFly"), true);
		float elapse_time=0.0f;
		while (elapse_time<flightDuration)
		{

			// Each step is one Euler step, with vertical speed falling by gravity × elapsed time.
			// The arrow lands only approximately on the target, depending on frame times.
			Vector3 move=new Vector3(velocity.x*Time.deltaTime, (velocity.y-gravity*elapse_time)*Time.deltaTime, 0.0f);
			
			float angle=Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg;
			
			//Rotate arrow sprite
			sprite.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
			transform.Translate(move);
			elapse_time+=Time.deltaTime;
			yield return null;
		}
		Singleton.ParticleManager.SpawnParticleControl("arrowHitCatapultParticle", transform.position);
		Singleton.CatapultManager.AddDamage(damage);

		SoundManager.PlaySFX(SoundManager.Load("fxGameCatapultArcherHit"), true);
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
		
		// Chosen so that vy·t − g·t²/2 equals the height offset. With a flat shot, t = 0.6 and g =
		// 9.8, vy = 2.94.
		float velocityY=yOffset/t + 0.5f*gravity*t;
		float velocityXZ=xzDist/t;
		
		Vector3 result=toTargetXZ.normalized;
		result*=velocityXZ; //Horizontal component of velocity, in the direction of the target
		result.y=velocityY; //Vertical component of velocity.
		
		return result;
	}
	#endregion
}
