/*
 * Spawns particle effects through a ParticleContainer found in the loaded scene. On each scene
 * load's BEGIN phase it looks up the object named particleContainer and caches its component, and
 * every spawn method depends on that cache. The string-based spawns also write replay events while
 * ReplayManager is recording, while the ParticleType overloads do not. On the END phase of the map
 * scene it highlights the slot of the last defeated user once and then clears that stored id.
 */
using System;
using UnityEngine;

public class ParticleManager : BaseSingletonObject
{
	/// <summary>
	/// Null until a BEGIN phase finds the scene object, and cleared again by a scene-close END
	/// phase or by deinit.
	/// </summary>
	private ParticleContainer particleContainer;

	public ParticleManager()
	{
	}

	~ParticleManager()
	{
	}

	protected override void DeinitInternal()
	{
		if (Singleton.IsValid)
		{
			Singleton.ScenesManager.OnSceneLoad -= new ScenesManager.LevelStateCallback(this.OnSceneLoad);
			Singleton.ScenesManager.OnSceneClose -= new ScenesManager.LevelStateCallback(this.OnSceneClose);
		}
		this.particleContainer = null;
		base.DeinitInternal();
	}

	protected override void InitInternal()
	{
		base.InitInternal();
		Singleton.ScenesManager.OnSceneLoad += new ScenesManager.LevelStateCallback(this.OnSceneLoad);
	}

	private void OnSceneClose(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if (phase != ScenesManager.LevelStatePhase.END)
		{
			return;
		}
		this.particleContainer = null;
	}

	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		string lastDefeatedUserId;
		MapManager mapManager;
		switch (phase)
		{
			case ScenesManager.LevelStatePhase.BEGIN:
			{
				// If the object is missing, the field is left as it was.
				if (GameObject.Find("particleContainer") != null)
				{
					this.particleContainer = GameObject.Find("particleContainer").GetComponent<ParticleContainer>();
					break;
				}
				else
				{
					Debug.LogWarning("particleContainer not found");
					break;
				}
			}
			case ScenesManager.LevelStatePhase.END:
			{
				if (sceneType == ScenesManager.ESceneType.SCENE_MAP)
				{
					lastDefeatedUserId = Singleton.DataManager.TemporaryManager.Viewer.GetLastDefeatedUserId();
					if (!string.IsNullOrEmpty(lastDefeatedUserId))
					{
						int mapLocationIdByUserId = Singleton.DataManager.ProfileManager.Viewer.GetMapLocationIdByUserId(lastDefeatedUserId);
						// -1 means no map slot for that user: the particle and camera move are
						// skipped, but the id is still cleared and the sound still plays.
						if (mapLocationIdByUserId != -1)
						{
							mapManager = UnityEngine.Object.FindObjectOfType<MapManager>();
							Singleton.ParticleManager.SpawnParticleControl("tutorialMapParticle", mapManager.mapSlots[mapLocationIdByUserId].transform.position, 20, 1f, true);
							Singleton.CameraManager.GameCamera.MoveTo(mapManager.mapSlots[mapLocationIdByUserId].gameObject, BaseCamera.ECameraCurve.CURVE_SLOWDOWN, 0.1f);
						}
						// Clearing and saving right away makes the map highlight a one-time effect
						// per defeat.
						Singleton.DataManager.TemporaryManager.Writer.SetLastDefeatedUserId(string.Empty);
						Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
						SoundManager.PlaySFX(SoundManager.Load("fxProjectileHM"), true, false, 0f, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack)null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
						break;
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
		}
	}

	public ParticleControl SpawnAndAttachParticleControl(string particleID, GameObject goToAttach, int renderOffsetZ = 0, bool attachRecorder = true)
	{
		ParticleControl particleInstance = this.particleContainer.GetParticleInstance(particleID);
		particleInstance.transform.parent = goToAttach.transform;
		Vector3 vector3 = Vector3.zero;
		// Each render offset unit lowers z by 0.00000099; PARTICLE_UNDER_UI (100) gives about
		// -0.000099 from the parent origin.
		vector3.z = vector3.z - (0.000000990000036f * (float)renderOffsetZ);
		particleInstance.transform.localPosition = vector3;
		// Attached particles play at normal speed and are not destroyed after playing.
		particleInstance.Play(1f, false);
		if (Singleton.ReplayManager.IsRecording && attachRecorder)
		{
			// The recorder gets the world z after parenting and offset, plus the prefab name;
			// attachRecorder false skips recording.
			ParticleEventReplayRecorder eventRecorder = particleInstance.gameObject.AddComponent<ParticleEventReplayRecorder>();
			ReplayManager.AttachedParticleEvent attachedParticleEvent = new ReplayManager.AttachedParticleEvent()
			{
				zPosition = particleInstance.transform.position.z,
				ParticleName = particleID,
				EventType = ReplayManager.EventTypeEnum.ATTACHED_PARTICLE
			};
			eventRecorder.Init(attachedParticleEvent);
		}
		return particleInstance;
	}

	public ParticleControl SpawnAndAttachParticleControl(ParticleManager.ParticleType particleType, GameObject goToAttach, int renderOffsetZ = 0)
	{
		ParticleControl particleInstance = this.particleContainer.GetParticleInstance(particleType);
		particleInstance.transform.parent = goToAttach.transform;
		Vector3 vector3 = Vector3.zero;
		vector3.z = vector3.z - (0.000000990000036f * (float)renderOffsetZ);
		particleInstance.transform.localPosition = vector3;
		particleInstance.Play(1f, false);
		return particleInstance;
	}

	public ParticleControl SpawnParticleControl(string particleID, Vector3 worldPos, int renderOffsetZ = 0, float playbackSpeed = 1f, bool destroyAfterPlaying = true)
	{
		ParticleControl particleInstance = this.particleContainer.GetParticleInstance(particleID);
		Vector3 vector3 = worldPos;
		vector3.z -= 0.000000990000036f * (float)renderOffsetZ;
		particleInstance.transform.position = vector3;
		particleInstance.Play(playbackSpeed, destroyAfterPlaying);
		if (Singleton.ReplayManager.IsRecording)
		{
			// The replay event stores the requested worldPos, before the z offset is applied.
			Singleton.ReplayManager.RegisterAndInitEvent(new ReplayManager.ParticleEvent(particleID, worldPos));
		}
		return particleInstance;
	}

	public ParticleControl SpawnParticleControl(ParticleManager.ParticleType particleType, Vector3 worldPos, int renderOffsetZ = 0)
	{
		// Unlike the string overload, this one always plays at speed 1 without destroy-after-play
		// and records no replay event.
		ParticleControl particleInstance = this.particleContainer.GetParticleInstance(particleType);
		Vector3 vector3 = worldPos;
		vector3.z -= 0.000000990000036f * (float)renderOffsetZ;
		particleInstance.transform.position = vector3;
		particleInstance.Play(1f, false);
		return particleInstance;
	}

	public void Update()
	{
	}

	/// <summary>
	/// Render offsets (renderOffsetZ) for SpawnParticleControl; PARTICLE_UNDER_UI is in front of the other particle offsets used (10-50), under the GUI.
	/// </summary>
	public static class TYPE
	{
		public const int PARTICLE_UNDER_UI = 100;
	}

	public enum ParticleType
	{
		THRONE_ROOM_EXPLOSION,
		WIZARD_ROOM_PROTECT,
		FINISH_CONSTRUCTION
	}
}
