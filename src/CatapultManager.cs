/*
 * Manages the battle catapult found in each scene. On a scene's BEGIN phase it looks up the
 * "catapult" object and sets its health from the workshop room level. It then swaps the catapult's
 * frame and arm sprites to that level. In battle it also listens for projectile shots and game
 * state changes. When the game moves into progress, RequestProjectileToLoad picks an owned ammo
 * type, waits out cooldowns, raises OnProjectileLoaded and loads the catapult. AddDamage lowers
 * health and hides the catapult once a hit is at least its remaining health. _maxHP is only set by
 * ResetCatapult, so that call comes before the health getters are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CatapultManager : BaseSingletonObject
{

    /// <summary>
    /// The empty delegate lets the event be invoked without a null check, even when nothing has
    /// subscribed.
    /// </summary>
    public event ProjectileLoaded OnProjectileLoaded = delegate { };
    public GameObject Catapult;
    public GameObject Projectile;
    /// <summary>
    /// Holds a raw projectile ID. It is empty after a fallback search that finds no owned ammo.
    /// </summary>
    public string currentlyUsedAmmo;
    /// <summary>
    /// Current health, measured in the same units as the balance "HEALTH" stat. ResetCatapult sets
    /// it to _maxHP.
    /// </summary>
    private float _healthPoints;
    private float _maxHP;

    public delegate void ProjectileLoaded(ProjectileManager.BaseProjectileData projectile);

    ~CatapultManager()
    {
    }

    protected override void InitInternal()
    {
        base.InitInternal();
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
        Singleton.ScenesManager.OnSceneClose += OnSceneClose;
    }

    protected override void DeinitInternal()
    {
        // Unsubscribing only happens while the singleton is valid, so teardown after the singleton
        // is gone skips the scene manager calls.
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
            Singleton.ScenesManager.OnSceneClose -= OnSceneClose;
        }

        base.DeinitInternal();
    }
    public void ResetCatapult()
    {

        if (Catapult == null)
        {
            return;
        }

        int level = Singleton.DataManager.CastleManager.Viewer.GetCatapultWorkshopRoomLevel();
        // A room level of 0 is raised to 1, so health and sprite names both use level 1.
        if(level == 0){
            level = 1;
        }
        _maxHP = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(level,"HEALTH");
        _healthPoints = _maxHP;
        // Reactivation happens only in battle scenes. This undoes the SetActive(false) that
        // AddDamage performs when the catapult is destroyed.
        if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE &&
            !this.Catapult.activeSelf)
        {
            Catapult.gameObject.SetActive(true);
        }
        VisualUpgradeCatapultToLevel(level);
    }

    void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
	    if( sceneType == ScenesManager.ESceneType.SCENE_BATTLE )
        {
            if( phase == ScenesManager.LevelStatePhase.BEGIN )
            {
                // The object is found by name on each BEGIN phase. The battle branch also hooks up
                // firing and game state, while the main scene only resets.
                Catapult = GameObject.Find("catapult");
                if (Catapult != null)
                {
                    Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired += OnProjectileShoot;

                    ResetCatapult();
                    Debug.Log("Catapult found");
              		Debug.Log("HP: "+ _healthPoints);
                }
		        else
		        {
                    Debug.LogWarning("Catapult not found");
		        }


                // This subscription is made even when no catapult was found. OnSceneClose removes
                // it at the BEGIN phase of closing a battle scene.
                Singleton.GameManager.OnGameStateChange += OnGameStateChange;	
            }
	    }
        else if( sceneType == ScenesManager.ESceneType.SCENE_MAIN )
        {
            if (phase == ScenesManager.LevelStatePhase.BEGIN)
            {
                Catapult = GameObject.Find("catapult");
                if (Catapult != null)
                {
                    ResetCatapult();
                    Debug.Log("Catapult found");
                }
                else
                {
                    Debug.LogWarning("Catapult not found");
                }
            }
        }
    }

    void OnSceneClose(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
	    if( sceneType != ScenesManager.ESceneType.SCENE_BATTLE )
        {
            return;
        }

        if (phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            // The object is found again by name, to remove the fired handler that OnSceneLoad
            // added.
            Catapult = GameObject.Find("catapult");
            if (Catapult != null)
            {
                Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired -= OnProjectileShoot;
            }
            Singleton.GameManager.OnGameStateChange -= OnGameStateChange;
        }
    }

    public void Update()
    {
    }

    public void RepeatShoot()
    {
        if (Catapult != null)
        {
            Catapult.GetComponent<BaseCatapultControl>().RepeatShoot();
        }
    }

    void OnGameStateChange(GameManager.EGameState state, StateMachine.StateMachinePhase phase)
    {
        // Only the INIT phase matters, so a projectile is requested once as GAME_IN_PROGRESS
        // starts.
        if (phase != StateMachine.StateMachinePhase.INIT)
            return;

        switch (state)
        {
			case GameManager.EGameState.GAME_IN_PROGRESS:
                RequestProjectileToLoad();
                break;
        }
    }

    void OnProjectileShoot(GameObject projectile)
    {
        Projectile = projectile;
        // Null tells subscribers that the catapult no longer holds a loaded projectile.
        OnProjectileLoaded(null);
        Singleton.ProjectileManager.DestroyShootedProjectile(currentlyUsedAmmo);
    }
	
	public float GetHpLeft()
	{
        if (Catapult != null && Catapult.activeSelf)
		    return _healthPoints;
        else
            return 0.0f;
	}

	public float GetScaledHpLeft()
	{
        // Converts health to a percentage, for example 50 of 200 gives 25. Unlike GetHpLeft, it
        // does not check Catapult for null.
        if (this.Catapult.activeSelf)
            return _healthPoints / _maxHP * 100.0f;
        else
            return 0.0f;
	}

	public void AddDamage(float damage)
	{
        if (this.Catapult.activeSelf)
        {
            // The comparison is strict, so damage equal to the remaining health (30 against 30)
            // takes the destruction branch. That branch sends a 0/0 health bar, spawns a particle
            // and hides the catapult.
            if (_healthPoints > damage)
            {
                _healthPoints -= damage;
                Singleton.SiEventManager.RaiseSiEvent(new BattleManager.HealthBarEvent(this.Catapult, _healthPoints, _maxHP));
            }
            else
            {
                Singleton.SiEventManager.RaiseSiEvent(new BattleManager.HealthBarEvent(this.Catapult, 0.0f, 0.0f));
                Singleton.ParticleManager.SpawnParticleControl("Punch_03", Catapult.transform.position, ParticleManager.TYPE.PARTICLE_UNDER_UI, 1.0f, true);
                this.Catapult.gameObject.SetActive(false);
            }
        }
	}

    public void RequestProjectileToLoad()
	{
        if (Catapult == null)
        {
            return;
        }

        // When no ammo is chosen or it has run out, this falls back to the first entry in the
        // player's projectile list with Amount above 0, converted to its raw ID.
        if (string.IsNullOrEmpty(currentlyUsedAmmo) || !CheckIfAmmoTypeIsOwned(currentlyUsedAmmo))
        {
            List<ProjectileManager.BaseProjectileData> projectileList = Singleton.ProjectileManager.GetPlayerProjectilesList();
            currentlyUsedAmmo = string.Empty;
            for (int j = 0; j < projectileList.Count; j++)
            {
                if (projectileList[j].Amount > 0)
                {
                    currentlyUsedAmmo = Singleton.ProjectileManager.GetRawProjectileID(Singleton.ProjectileManager.GetPlayerProjectilesList()[j].ID);
                    break;
                }
            }

            // With no owned ammo, nothing is loaded and no event is raised.
            if (string.IsNullOrEmpty(currentlyUsedAmmo))
            {
                return;
            }
        }
      
		ProjectileManager.BaseProjectileData currentlyUsedProjectile = Singleton.ProjectileManager.GetProjectileDataById(currentlyUsedAmmo);
		
		// A projectile that is still cooling down is not loaded and no event is raised.
		if (currentlyUsedProjectile.CooldownTimeLeft > 0.0f)
		{
			return;
		}
		
        // Subscribers are notified before the catapult component receives the projectile.
        OnProjectileLoaded(currentlyUsedProjectile);
        Catapult.GetComponent<BaseCatapultControl>().LoadCatapultWithAmmoType(currentlyUsedProjectile);
    }

    public void ChangeCurrentlyUsedAmmoType(string newAmmoType)
	{
		// Unowned types are ignored and the current ammo stays as it was. An owned type is loaded
		// straight away.
		if (CheckIfAmmoTypeIsOwned(newAmmoType))
		{
			currentlyUsedAmmo = newAmmoType;

			RequestProjectileToLoad();
		}
	}
	
	public bool CheckIfAmmoTypeIsOwned(string ammoType)
	{
		// Ownership means the projectile manager reports a positive amount for this ID.
		if (Singleton.ProjectileManager.GetAmmoAmount(ammoType) > 0)
		{
			return true;
		}
		return false;
	}
	
	public bool IsCatapultVisibleOnScreen()
	{
        if (Catapult == null)
        {
            return false;
        }

        // The test uses the pivot position of the catapult control, checked against the battle
        // scene camera.
        return Singleton.CameraManager.BattleSceneCameraOperator.IsWorldPointVisibleOnScreen(Catapult.GetComponent<BaseCatapultControl>().PivotPosition.position);
	}
    public virtual void VisualUpgradeCatapultToLevel(int newLevel)
    {
        // Each sprite part is retargeted the same way. Trailing digits on both the sprite and
        // collection names are replaced with newLevel, so at level 3 a sprite ending "_2" becomes
        // "_3" in the collection ending "_3". Parts whose sprite is null are skipped.
        tk2dSprite frame = Catapult.GetComponent<BaseCatapultHelper>().frame;
        if (frame != null)
        {
            String spriteName = frame.GetCurrentSpriteDef().name;
            String collectionName = frame.Collection.name;

            // Trim off existing numbers "Rocket_frame_1" -> "Rocket_frame_" for updated level
            spriteName = TrimNumbersFromEnd(spriteName) + newLevel.ToString();

            // Trim off existing numbers "0_upgrade_1" -> "0_upgrade_" for updated level
            collectionName = TrimNumbersFromEnd(collectionName) + newLevel.ToString();

            // The helper resolves the rebuilt collection name to its data, which SetSprite then
            // uses together with the rebuilt sprite name.
            tk2dSpriteCollectionData collectionData = Catapult.GetComponent<BaseCatapultHelper>().GetCollectionData(collectionName);
            frame.SetSprite(collectionData, spriteName);
        }

        tk2dSprite arm = Catapult.GetComponent<BaseCatapultHelper>().arm;
        if (arm != null)
        {
            String spriteName = arm.GetCurrentSpriteDef().name;
            String collectionName = arm.Collection.name;

            // Trim off existing numbers "Rocket_arm_1" -> "Rocket_arm_" for updated level
            spriteName = TrimNumbersFromEnd(spriteName) + newLevel.ToString();

            // Trim off existing numbers "0_upgrade_1" -> "0_upgrade_" for updated level
            collectionName = TrimNumbersFromEnd(collectionName) + newLevel.ToString();

            tk2dSpriteCollectionData collectionData = Catapult.GetComponent<BaseCatapultHelper>().GetCollectionData(collectionName);
            arm.SetSprite(collectionData, spriteName);
        }

    }
    private string TrimNumbersFromEnd(string inputString)
    {
        // Only the digits 0 to 9 are trimmed, and all of them at the end are removed, so
        // "frame_12" becomes "frame_". A name with no trailing digits is returned unchanged, so
        // the level is simply appended to it.
        char[] trailingNumbersAndSpace = new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
        return inputString.TrimEnd(trailingNumbersAndSpace);
    }

    public enum AmmoType
    {
		PIERCING = 0,
		GHOST,
		EXPLOSIVE,
        LIGHTNING
	}

	public enum CatapultUpgradeType
	{
		HEALTH = 0,
		RANGE,
		CAPACITY,
        NONE
	}
}
