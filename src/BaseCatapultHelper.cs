/*
 * Places this object just past the right edge of the player's castle while the main scene loads,
 * and lets parallax shifts move it only after loading ends. It listens to scene-load phases until
 * END, then unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseCatapultHelper : MonoBehaviour
{
	public List<tk2dSpriteCollectionData> spriteCollections;

	public tk2dSprite arm;

	public tk2dSprite frame;

	private static float EDGE_MARGIN;

	private bool _bInited;

	private void Start()
	{
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
	}

	/// <summary>
	/// Finds a sprite collection by name; an unknown name logs an error and falls back to the first
	/// entry.
	/// </summary>
	public tk2dSpriteCollectionData GetCollectionData(string _name)
	{
		for (int i = 0; i < spriteCollections.Count; i++)
		{
			if (spriteCollections[i].name == _name)
			{
				return spriteCollections[i];
			}
		}
		Debug.LogError("no such collection");
		return spriteCollections[0];
	}

	public void SetParallaxInfluence(Vector3 Parallax)
	{
		if (_bInited)
		{
			Usefull.MoveLocalPosition(base.gameObject, Parallax.x);
		}
	}

	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if (base.gameObject == null)
		{
			return;
		}
		if (phase == ScenesManager.LevelStatePhase.PROGRESS && sceneType == ScenesManager.ESceneType.SCENE_MAIN && Singleton.CastleManager.myCastle != null)
		{
			// Castle centre x plus half its width gives the castle's right edge, offset by
			// EDGE_MARGIN.
			float num = Singleton.CastleManager.myCastle.GetCenterOfCastle().x + Singleton.CastleManager.myCastle.GetCastleSize().x / 2f + EDGE_MARGIN;
			Vector3 pos = new Vector3(num, base.gameObject.transform.localPosition.y, base.gameObject.transform.localPosition.z);
			Usefull.SetLocalPosition(base.gameObject, pos);
		}
		if (phase == ScenesManager.LevelStatePhase.END)
		{
			_bInited = true;
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
		}
	}
}
