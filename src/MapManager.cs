/*
 * Fills the map's slots from the player profile and puts boss castles over clouds. Start fills the
 * slots once, subscribes RefreshSlots to MapLogic.OnMapRefreshed, then asks the server for a map
 * refresh; OnDestroy removes that subscription. Each refresh rescans the child MapSlot and
 * MapCloud components and hands each profile map entry to the slot at its locationId. It then
 * deactivates slots that got no data, places castles through ShowPokingCastles, and trims the map
 * when a tutorial is running.
 */
using UnityEngine;
using JSONClasses;
using static DataManager;
using static DataViewer;
using System.Collections.Generic;

public class MapManager : BaseControlContainer {
	
	public Vector2 mapSize;
	
	public MapCloud[] clouds;
	
	public MapSlot[] mapSlots;
	
	protected override void Start () {
		base.Start();
		
		RefreshSlots();
		
		MapLogic.OnMapRefreshed += RefreshSlots;
		
		Usefull.Request.GetRefreshMap(MapLogic.OnMapRefreshComplete);
	}
	
	private void RefreshSlots () {
		// Both arrays are rebuilt on every refresh and include inactive children, so a locationId
		// indexes slots in hierarchy order.
		mapSlots = gameObject.GetComponentsInChildren <MapSlot> (true);
		clouds = gameObject.GetComponentsInChildren<MapCloud>(true);
		
		PlayerJSONProfile profile = Singleton.DataManager.ProfileManager.JSONData;
		
		Debug.Log ("Slots count = "+profile.map.Count);
		
		int totalCastles = 0;
		
		for (int i = 0; i < profile.map.Count; i++) {
			int iSlotID = profile.map[i].locationId;
			// Ids of 0 or below, and ids at or past the slot count, are logged and skipped; a
			// valid id addresses mapSlots by position.
			if (iSlotID > 0 && iSlotID < mapSlots.Length) {
				mapSlots[iSlotID].SetSlot (profile.map[i]);
				if (profile.map[i].defeated) {
					totalCastles++;
				}
			}else{
				Debug.LogWarning ("iSlotID is out of map slot range | ID = "+iSlotID);
			}
		}
		
		for (int i = 0; i < mapSlots.Length; i++) {
			// A slot whose own iSlotID is 0 stays active even without data.
			if (!mapSlots[i].HasSlotData()&&mapSlots[i].iSlotID!=0) {
				mapSlots[i].Activate (false);
			}
		}
		
		ShowPokingCastles(mapSlots);
		
		if (Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress()) {
			TutorialPrepareMap();
		}
	}
	
	protected override void OnDestroy () {
		base.OnDestroy ();
		MapLogic.OnMapRefreshed -= RefreshSlots;
	}
	
	protected override void Update () {
		base.Update ();
	}

    public void ShowPokingCastles(MapSlot[] mapSlots)
    {
        List<BalconomyDataManager.BossData> bossList = Singleton.DataManager.BalconomyManager.Viewer.GetBossIndexes(Singleton.DataManager.BalconomyManager.Viewer.GetNextLevelSlotRange());

        foreach(BalconomyDataManager.BossData boss in bossList)
        {
            int defaultLayerMask = 1 << LayerMask.NameToLayer("Default");
            // Bosses are handled in list order, and the loop stops at the first boss whose slot
            // index is past the array, so later bosses are not placed either.
            if (boss.bossSlotId >= mapSlots.Length)
            {
				Debug.LogWarning(boss.bossSlotId + " lvl" + boss.bossLevel);
                break;
            }
            // A tiny circle cast with zero direction acts as a point probe on the Default layer at
            // the slot position; if several clouds cover it, the last hit wins.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(mapSlots[boss.bossSlotId].transform.position, 0.01f, Vector2.zero, 1.0f, defaultLayerMask);

            bool cloudPresent = false;
            GameObject cloudObj = null;
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.transform.gameObject.GetComponent<MapCloud>() != null)
                {
                    cloudObj = hit.transform.gameObject;
                    cloudPresent = true;
                }
            }

            // The child named "poking" marks a cloud that already carries a castle, so repeated
            // refreshes, or two bosses under one cloud, add at most one castle to it.
            if (cloudPresent && cloudObj.transform.FindChild("poking") == null)
            {
                GameObject enemyCastle = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Map/EnemyCastleOnMap"));
                enemyCastle.transform.parent = cloudObj.transform;
                Usefull.SetWorldPosition(enemyCastle, mapSlots[boss.bossSlotId].gameObject.transform.position);
                enemyCastle.GetComponent<EnemyCastleOnMap>().InitEnemyCastleOverCloudsOnMapSlot(mapSlots[boss.bossSlotId].gameObject, boss.bossLevel);
                enemyCastle.name = "poking";
            }
        }
    }
	
	private void TutorialPrepareMap() {	
		// Indices follow the order in which GetComponentsInChildren returned the clouds.
		for(int i = 0; i < clouds.Length; ++i) {
			if(i==67 || i==77 || i==85){ //exclude first, middle and last castle
				continue;
			}
			clouds[i].TutorialDisableCloud();
		}
		mapSlots[2].GetComponent<BaseControl>().Activate(false);
		mapSlots[3].GetComponent<BaseControl>().Activate(false);
	}
}
