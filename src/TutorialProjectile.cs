using UnityEngine;
using System.Collections;

/// <summary>
/// A scripted tutorial shot: flies a timed ballistic arc (like CannonballProjectile) to the target
/// plus an offset, lands at a random spread in x, and on landing raises its TutorialProjectileType
/// as an SiEvent, bursts in a puff and goes.
/// </summary>
public class TutorialProjectile : MonoBehaviour
{
	public enum TutorialProjectileType
	{
		ENEMY_PROJECTILE,
		CROSSBOW_BOLT,
	}

	public TutorialProjectileType projectileType;
	public GameObject sprite;
	/// <summary>
	/// Seconds of flight per world unit of distance.
	/// </summary>
	public float speed = 0.04f;
	public float gravity = 9.8f;
	public string hitParticleId = "Puff_03";

	/// <summary>
	/// Flies to target position plus targetOffset; the landing x is spread by a random amount
	/// between spread.x and spread.y.
	/// </summary>
	public void Shoot(Transform target, Vector3 targetOffset, Vector2 spread)
	{
		Vector3 targetPosition = target.position + targetOffset + new Vector3(Random.Range(spread.x, spread.y), 0f, 0f);
		StartCoroutine(SimulateProjectile(targetPosition));
	}

	private IEnumerator SimulateProjectile(Vector3 targetPosition)
	{
		Vector3 toTarget = targetPosition - transform.position;
		toTarget.z = 0f;
		float flightDuration = Mathf.Max(speed * toTarget.magnitude, 0.01f);

		// Solves y = vy·t - g·t²/2 for the start speed that reaches the target at flightDuration.
		Vector3 velocity = new Vector3(toTarget.x / flightDuration, toTarget.y / flightDuration + 0.5f * gravity * flightDuration, 0f);

		float elapsedTime = 0f;
		while (elapsedTime < flightDuration)
		{
			Vector3 move = new Vector3(velocity.x * Time.deltaTime, (velocity.y - gravity * elapsedTime) * Time.deltaTime, 0f);
			if (sprite != null)
			{
				sprite.transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg, Vector3.forward);
			}
			transform.Translate(move);
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		Singleton.ParticleManager.SpawnParticleControl(hitParticleId, transform.position, 20, 1f, true);
		Singleton.SiEventManager.RaiseSiEvent(projectileType);
		Destroy(gameObject);
	}
}
