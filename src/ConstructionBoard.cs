using UnityEngine;

/// <summary>
/// The board put on a room while it is being built. When the building ends with particles it
/// bursts in a puff and goes.
/// </summary>
public class ConstructionBoard : MonoBehaviour
{
	public string endConstructionParticleId = "Puff_05";
	public int particleRenderOffset = 20;

	public void SpawnEndContructionParticles()
	{
		Singleton.ParticleManager.SpawnParticleControl(endConstructionParticleId, transform.position, particleRenderOffset, 1f, true);
		Destroy(gameObject);
	}
}
