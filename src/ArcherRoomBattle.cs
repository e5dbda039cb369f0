/*
 * Runs a room that fires an arrow at the catapult at a fixed interval during battle. Initialize
 * caches the target transform, the prefab's sprite and collection, the interval and the level's
 * damage value. The fixed-step timer in FixedUpdateBattle then calls SimulateProjectile, which
 * spawns, places, launches and records each arrow. Destroying the room also advances an
 * achievement.
 */
using UnityEngine;
using static DataManager;

public class ArcherRoomBattle : BaseRoomBattle
{
    public float timeBetweenShots;
    public GameObject ProjectilePrefab;
    public GameObject _ArcherOrigin;
    Transform Target;

    private tk2dSpriteCollectionData _projectileCollection;
    private string _projectileName;
    private float _delay;
    private const float DELAY_BETWEEN_SHOTS = 5.0f;

    private float _projDamageValue = 1.0f;


    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        ActivateRoom();

        // Target is captured once here; SimulateProjectile checks that it is active in the
        // hierarchy before every shot.
        Target = Singleton.CatapultManager.Catapult.transform;

        // The prefab's current sprite name and collection are reapplied to every spawned arrow.
        _projectileName = ProjectilePrefab.GetComponent<ArrowProjectile>().sprite.GetComponent<tk2dSprite>().GetCurrentSpriteDef().name;
        _projectileCollection = ProjectilePrefab.GetComponent<ArrowProjectile>().sprite.GetComponent<tk2dSprite>().Collection;

        // Replaces whatever timeBetweenShots the Inspector held with the 5 second constant.
        this.timeBetweenShots = DELAY_BETWEEN_SHOTS;

        _projDamageValue = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel).damageValue;
    }

    protected override void FixedUpdateBattle()
    {
        base.FixedUpdateBattle();

        // Second gate on top of the BattleManager check in BaseRoomBattle.FixedUpdate; no time
        // accumulates while the GameManager reports no battle.
        if (!Singleton.GameManager.IsBattleInProgress())
            return;

        _delay += Time.fixedDeltaTime;

        // Fires on the first fixed step where the total exceeds the interval; resetting to zero
        // drops any overshoot.
        if (_delay > timeBetweenShots)
        {
            SimulateProjectile();
            _delay = 0;
        }
    }

    private void SimulateProjectile()
    {
        // If the origin is missing or the catapult is inactive, no arrow, sound or replay event is
        // produced, but the timer still resets.
        if (_ArcherOrigin != null && Target.gameObject.activeInHierarchy  )
        {
            // Create an arrow
            GameObject bulletFired = (GameObject)GameObject.Instantiate(ProjectilePrefab);
            bulletFired.name = "arrow_lvl" + _roomLevel;

            bulletFired.GetComponent<ArrowProjectile>().sprite.GetComponent<tk2dSprite>().SetSprite(_projectileCollection, _projectileName);

            // Put the arrow at the archer's origin
            bulletFired.transform.position = new Vector3(this._ArcherOrigin.transform.position.x, this._ArcherOrigin.transform.position.y, transform.position.z);
            bulletFired.transform.parent = Singleton.CastleManager.destroyCache.transform;

            bulletFired.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
            // Launch the arrow at the target
            bulletFired.GetComponent<ArrowProjectile>().Shoot(Target, _projDamageValue);

            SoundManager.PlaySFX("fxGameRoomArcherShoot", true);

            ProjectileEventReplayRecorder replayRecorder = bulletFired.AddComponent<ProjectileEventReplayRecorder>();
            ReplayManager.ProjectileReplayEvent replayEvent = new ReplayManager.ProjectileReplayEvent();
            replayEvent.zPosition = bulletFired.transform.position.z;
            replayEvent.EventType = ReplayManager.EventTypeEnum.PROJECTILE_ARROW;
            replayRecorder.Init(replayEvent);
            replayRecorder.SetProjectileSpriteRef(bulletFired.GetComponent<ArrowProjectile>().sprite);
        }
    }

    protected override void TerminateRoomInternal()
    {
        
        base.TerminateRoomInternal();
        // Runs after the base has raised the DESTROYED event; TerminateRoom calls this only once
        // per room.
        Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivSkies, 1);
    }
}
