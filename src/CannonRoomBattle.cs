/*
 * Runs a room that fires a cannonball at the catapult every ten seconds of battle. Initialize
 * caches the target, the prefab sprite, the interval and the level's damage value.
 * FixedUpdateBattle advances a fixed-step timer and calls SimulateProjectile, which spawns,
 * positions, launches and records each ball and plays a sound.
 */
using UnityEngine;
using static DataManager;

public class CannonRoomBattle : BaseRoomBattle
{	
	public float timeBetweenShots;

	public GameObject ProjectilePrefab;

	public GameObject _CannonOrigin;
	Transform Target;

	private tk2dSpriteCollectionData _projectileCollection;
	private string _projectileName;
	private float _delay;
	/// <summary>
	/// Ten-second gap; Initialize copies it over the Inspector's timeBetweenShots.
	/// </summary>
	private const float DELAY_BETWEEN_SHOTS = 10f;

	private float _projDamageValue = 1.0f;


    // Use this for room initialization
    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name ,  balconomyId , roomType , roomLevel , isUnderConstruction);

		ActivateRoom();

		Target = Singleton.CatapultManager.Catapult.transform;

		// The prefab's current sprite name and collection are reapplied to every spawned ball.
		_projectileName = ProjectilePrefab.GetComponent<CannonballProjectile>().sprite.GetComponent<tk2dSprite>().GetCurrentSpriteDef().name;
		_projectileCollection = ProjectilePrefab.GetComponent<CannonballProjectile>().sprite.GetComponent<tk2dSprite>().Collection;

        this.timeBetweenShots = DELAY_BETWEEN_SHOTS;

        _projDamageValue = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel).damageValue;
    }

	override protected void FixedUpdateBattle ()
    {
        base.FixedUpdateBattle();

        // Extra check beyond the gate in BaseRoomBattle.FixedUpdate; the timer does not advance
        // outside battle.
        if (!Singleton.GameManager.IsBattleInProgress())
            return;

        _delay += Time.fixedDeltaTime;

		// Fires on the first fixed step where the total exceeds the interval; resetting to zero
		// drops the overshoot.
		if ( _delay > timeBetweenShots )
		{			
			SimulateProjectile();
			_delay = 0; 
		}
	}

	private void SimulateProjectile()
	{
		// When the origin is missing or the catapult is inactive, nothing is spawned, but the
		// timer still resets, so the next attempt comes a full interval later.
		if ( _CannonOrigin != null && (Target.gameObject.activeInHierarchy ))
		{
			// Create a bullet
			GameObject bulletFired  = (GameObject)GameObject.Instantiate(ProjectilePrefab);
			bulletFired.name = "cannonball_lvl" + 1;

			bulletFired.GetComponent<CannonballProjectile>().sprite.GetComponent<tk2dSprite>().SetSprite(_projectileCollection, _projectileName);				

			// Put the bullet in the cannon's muzzle
			bulletFired.transform.position = new Vector3(this._CannonOrigin.transform.position.x, this._CannonOrigin.transform.position.y, transform.position.z);				     
			bulletFired.transform.parent = Singleton.CastleManager.destroyCache.transform;

			bulletFired.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
			// Launch the ball with some limited power
			bulletFired.GetComponent<CannonballProjectile>().Shoot(Target, _projDamageValue);

			SoundManager.PlaySFX("fxGameRoomCanonShoot", true);

			ProjectileEventReplayRecorder replayRecorder = bulletFired.AddComponent<ProjectileEventReplayRecorder>();
			ReplayManager.ProjectileReplayEvent replayEvent = new ReplayManager.ProjectileReplayEvent();
			replayEvent.zPosition = bulletFired.transform.position.z;
			// The replay recorder stores the ball's z position and the PROJECTILE_CANNON type.
			replayEvent.EventType = ReplayManager.EventTypeEnum.PROJECTILE_CANNON;
			replayRecorder.Init(replayEvent);
			replayRecorder.SetProjectileSpriteRef(bulletFired.GetComponent<CannonballProjectile>().sprite);
		}	
	}
}
