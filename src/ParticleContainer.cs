/*
 * Holds particle prefabs and creates fresh instances of them. It either scans its public particles
 * array for a matching ParticleType or loads a prefab from Resources by name; ParticleManager
 * spawns its effects through it.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ParticleContainer : MonoBehaviour
{
	public GameObject[] particles;

	private ParticleManager.ParticleType[] availableParticles;

	private const string sParticlesPath = "Prefabs/Castle/Particles/";

	public ParticleContainer()
	{
	}

	private void Start()
	{
		// availableParticles runs parallel to particles; an entry without a ParticleControl keeps
		// the enum default, THRONE_ROOM_EXPLOSION.
		this.availableParticles = new ParticleManager.ParticleType[this.particles.Length];
		for (int i = 0; i < this.particles.Length; i++)
		{
			ParticleControl component = this.particles[i].GetComponent<ParticleControl>();
			if (component == null)
			{
				Debug.LogWarning(string.Concat("Particle[", i, "] hasn't got ParticleControl component !!!"));
			}
			else
			{
				this.availableParticles[i] = component.particleType;
			}
		}
	}

	private void Update()
	{
	}

	public ParticleControl GetParticleInstance(ParticleManager.ParticleType particleType)
	{
		ParticleControl component;
		// Linear scan: the first prefab whose ParticleControl has the requested type is
		// instantiated; null if none match.
		for (int i = 0; i < this.particles.Length; i++)
		{
			component = this.particles[i].GetComponent<ParticleControl>();
			if (!(component != null) || component.particleType != particleType)
			{
				continue;
			}
			return UnityEngine.Object.Instantiate<GameObject>(this.particles[i]).GetComponent<ParticleControl>();
		}
		return null;
	}

	public ParticleControl GetParticleInstance(string particleID)
	{
		// Loads a new instance on every call from the particles folder plus the id, e.g.
		// "Prefabs/Castle/Particles/tutorialMapParticle".
		ParticleControl component = (UnityEngine.Object.Instantiate(Resources.Load(string.Concat("Prefabs/Castle/Particles/", particleID), typeof(GameObject))) as GameObject).GetComponent<ParticleControl>();
		if (component == null)
		{
			Debug.LogWarning(string.Concat("GetParticleInstance: Particle[", particleID, "] hasn't got ParticleControl component !!!"));
		}
		return component;
	}
}
