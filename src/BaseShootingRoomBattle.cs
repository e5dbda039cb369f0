/*
 * Base for rooms that shoot at projectiles inside a circular range. Initialize reads the range and
 * projectile damage from the level data and sizes the AreaOfControlScript collider. It routes
 * collisions to OnCollisionWithProjectile and builds a range circle that pulses whenever the
 * catapult loads a projectile. Termination hides the circle and stops the room from reacting;
 * OnDestroy hides it and removes the collision handler.
 */
using UnityEngine;
using static DataManager;

public class BaseShootingRoomBattle : BaseRoomBattle
{
    /// <summary>
    /// Range circle sprite size per unit of radius: a radius of 2 gives a 400 by 400 circle.
    /// </summary>
    private static int RANGE_SCALE_MULTIPLER = 200;

    public GameObject RangeCirclePrefab;
    public Color RangeCircleColor;
    public AreaOfControl AreaOfControlScript;

    private GameObject Circle;
    protected const float fRangeMaxAlpha = 1.0f;
    protected const float fRangeHalfAlpha = 0.3f;

    protected float _fRadius;

    /// <summary>
    /// Projectile damage
    /// </summary>
    protected float _fProjectileDamage;
    /// <summary>
    /// False for rooms under construction and after termination; gates the range display.
    /// </summary>
    protected bool _bIsWorking;

    protected override void OnDestroy()
    {
        // Teardown touches the circle and events only while the Singleton is still valid.
        if (Singleton.IsValid)
        {
            if (Circle != null)
            {
                Circle.GetComponent<BaseControl>().Hide(0.2f);
            }

            if (AreaOfControlScript != null)
            {
                AreaOfControlScript.OnProjectileCollision -= OnCollisionWithProjectile;
            }
        }

        base.OnDestroy();
    }

    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        BalconomyDataManager.RoomLevel roomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel);

        _fRadius = roomLevelData.effectRange;
        // Damage is read here for subclasses; this class does not use it itself.
        _fProjectileDamage = roomLevelData.damageValue;

        if (!isUnderConstruction)
        {
            Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnCatapultLoadedWithProjectile += TelekinesisRoomBattle_OnCatapultLoadedWithProjectile;

            _bIsWorking = true;

            if (AreaOfControlScript != null)
            {
                AreaOfControlScript.GetComponent<CircleCollider2D>().radius = _fRadius;
                // Removed first so repeated Initialize calls leave a single handler.
                AreaOfControlScript.OnProjectileCollision -= OnCollisionWithProjectile;
                AreaOfControlScript.OnProjectileCollision += OnCollisionWithProjectile;
            }

            // Built once. The circle is parented to the first room tile and placed at this room's
            // position. It starts inactive, pulsing from transparent to RangeCircleColor with a
            // one-second period.
            if (Circle == null)
            {
                Circle = (GameObject)Instantiate(RangeCirclePrefab);
                Circle.transform.parent = RoomGrid[0].gameObject.transform;
                Usefull.SetWorldPosition(Circle, transform.position);

                Circle.GetComponent<BaseControl>().InitControl(false);

                Circle.GetComponent<BaseControl>().Activate(false);
                Circle.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(_fRadius * RANGE_SCALE_MULTIPLER, _fRadius * RANGE_SCALE_MULTIPLER);
                Color circleColorTemp = RangeCircleColor;
                circleColorTemp.a = 0;
                Circle.GetComponent<PulseColorAlphaBehaviour>().colorFrom = circleColorTemp;
                Circle.GetComponent<PulseColorAlphaBehaviour>().colorTo = RangeCircleColor;
                Circle.GetComponent<PulseColorAlphaBehaviour>().fPulsePeriodTime = 1f;
            }

        }
        else
        {
            _bIsWorking = false;
        }
    }

    protected void TelekinesisRoomBattle_OnCatapultLoadedWithProjectile(GameObject projectileGO, ProjectileManager.BaseProjectileData projectileData)
    {
        if (_bIsWorking && Circle != null)
        {
            // The hook lets subclasses set the peak alpha before the circle is activated and
            // pulsed.
            ResolveShowRoomRange(projectileData.GetProjectileGenericType());
            Circle.GetComponent<BaseControl>().Activate(true);
            Circle.GetComponent<PulseColorAlphaBehaviour>().EnablePulse(true, false);
        }
    }

    protected virtual void ResolveShowRoomRange(ProjectileManager.ProjectileGenericType projectileGenericType)
    {
    }

    /// <summary>
    /// Requires Circle to exist. Only the alpha of the pulse's target colour changes; for example,
    /// fRangeMaxAlpha gives RangeCircleColor at full opacity.
    /// </summary>
    protected void SetRoomRangeAlpha(float fMaxAlpha)
    {
        Color circleColorTemp = RangeCircleColor;
        circleColorTemp.a = fMaxAlpha;
        Circle.GetComponent<PulseColorAlphaBehaviour>().colorTo = circleColorTemp;
    }
    
    protected override void TerminateRoomInternal()
    {
        base.TerminateRoomInternal();

        if (Circle != null)
        {
            // Hidden over 0.35 seconds on destruction, versus 0.2 seconds in OnDestroy.
            Circle.GetComponent<BaseControl>().Hide(0.35f);
        }

        _bIsWorking = false;
    }

    protected override void FixedUpdateBattle()
    {
        base.FixedUpdateBattle();
    }

    /// <summary>
    /// Called by AreaOfControlScript for each projectile collision; empty here.
    /// </summary>
    protected virtual void OnCollisionWithProjectile(GameObject projectileGO)
    {
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, _fRadius);
    }
}
