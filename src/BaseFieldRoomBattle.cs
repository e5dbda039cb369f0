/*
 * Base for field rooms that act on projectiles inside a circular area around the room. Initialize
 * reads the radius from the level data, sizes the AreaOfControl collider, subscribes to its
 * collision and escape events and to the catapult's projectile-loaded event, and builds a pulsing
 * range circle. Loading a projectile shows the circle through the ResolveShowRoomRange hook.
 * Destroying the room hides the circle and calls ReduceAttribute on projectiles still in range,
 * and OnDestroy detaches the handlers.
 */
using UnityEngine;
using static DataManager;

public class BaseFieldRoomBattle : BaseRoomBattle
{
    protected bool _bIsWorking = true;

    /// <summary>
    /// Converts the radius into sprite dimensions: a radius of 1.5 gives a 300 by 300 circle.
    /// </summary>
    private static int RANGE_SCALE_MULTIPLER = 200;
    public GameObject defenceParticle;

    public float ReducedScale = 0.5f;

    public enum AttributeReduceEnum
    {
        ATTRIBUTE_SPEED,
        ATTRIBUTE_DAMAGE,
        ATTRIBUTE_RANGE,
    }

    public GameObject RangeCirclePrefab;
    public Color RangeCircleColor;
    public AreaOfControl AreaOfControl;

    public AttributeReduceEnum ReducedAttribute;

    protected const float fRangeMaxAlpha = 1.0f;
    protected const float fRangeHalfAlpha = 0.3f;

    private GameObject Circle;


    protected int _iProjectilesInRange;

    float _fRadius;

    protected bool _bWaveParticleEnable;

    protected AudioSource roomActive = null;

    protected override void OnDestroy()
    {
        // Skipped when the Singleton is no longer valid; removing a handler that was never added
        // is harmless for C# events.
        if (Singleton.IsValid)
        {
            if (Singleton.CatapultManager.Catapult != null)
            {
                Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnCatapultLoadedWithProjectile -= TelekinesisRoomBattle_OnCatapultLoadedWithProjectile;
            }

            if (defenceParticle != null && defenceParticle.GetComponent<ParticleControl>() != null)
            {
                defenceParticle.GetComponent<ParticleControl>().Stop(true);
            }

            if (Circle != null)
            {
                Circle.GetComponent<BaseControl>().Hide(0.2f);
            }

            if (AreaOfControl != null)
            {
                AreaOfControl.OnProjectileCollision -= OnCollisionDetected;
                AreaOfControl.OnProjectileEscape -= OnProjectileEscape;
            }
        }

        base.OnDestroy();
    }

    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        _fRadius = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel).effectRange;

        if (!isUnderConstruction)
        {
            Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnCatapultLoadedWithProjectile += TelekinesisRoomBattle_OnCatapultLoadedWithProjectile;

            _bIsWorking = true;

            if (AreaOfControl != null)
            {
                AreaOfControl.GetComponent<CircleCollider2D>().radius = _fRadius;
                // Removing before adding keeps a single subscription if Initialize runs more than
                // once.
                AreaOfControl.OnProjectileCollision -= OnCollisionDetected;
                AreaOfControl.OnProjectileCollision += OnCollisionDetected;

                AreaOfControl.OnProjectileEscape -= OnProjectileEscape;
                AreaOfControl.OnProjectileEscape += OnProjectileEscape;
            }

            // The circle is built once. It is parented to the first room tile and placed at this
            // room's position. It starts inactive, pulsing from fully transparent to
            // RangeCircleColor over one second.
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
            // Under construction, the room subscribes to nothing and has no circle, so loading
            // projectiles never shows a range.
            _bIsWorking = false;
        }
    }
    
    protected void TelekinesisRoomBattle_OnCatapultLoadedWithProjectile(GameObject projectileGO, ProjectileManager.BaseProjectileData projectileData)
    {
        // _bIsWorking turns false on termination, so a destroyed room stops reacting even though
        // the handler stays subscribed until OnDestroy.
        if (_bIsWorking && Circle != null)
        {
            // Subclasses can set the circle's peak alpha here before it is shown; the base does
            // nothing.
            ResolveShowRoomRange(projectileData.GetProjectileGenericType());
            Circle.GetComponent<BaseControl>().Activate(true);
            Circle.GetComponent<PulseColorAlphaBehaviour>().EnablePulse(true, false);
        }
    }

    protected virtual void ResolveShowRoomRange(ProjectileManager.ProjectileGenericType projectileGenericType)
    {
    }

    /// <summary>
    /// Changes only the pulse's peak alpha; for example, fRangeHalfAlpha gives RangeCircleColor at
    /// 0.3 alpha. Requires the circle to exist.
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

        _bIsWorking = false;

        if (defenceParticle != null && defenceParticle.GetComponent<ParticleControl>() != null)
        {
            defenceParticle.GetComponent<ParticleControl>().Stop(true);
        }

        if (Circle != null)
        {
            Circle.GetComponent<BaseControl>().Hide(0.35f);
        }

        // NameToLayer returns a layer index, which is shifted into a one-bit mask for the cast.
        int iProjectileLayer = 1 << LayerMask.NameToLayer("PROJECTILE");
        // A zero direction makes the cast an overlap test that returns every collider on the
        // projectile layer within _fRadius of the room.
        RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, _fRadius, Vector2.zero, 1f, iProjectileLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            AttributeProjectile projectile = hits[i].transform.GetComponent<AttributeProjectile>();
            if (projectile != null)
            {
                // Each AttributeProjectile in range is passed ReducedAttribute with an amount of
                // 1; other hits are skipped.
                projectile.ReduceAttribute(ReducedAttribute, 1f);
            }
        }
    }

    protected override void FixedUpdateBattle()
    {
        base.FixedUpdateBattle();
    }

    /// <summary>
    /// Editor aid that draws the effect radius when the room is selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, _fRadius);
    }

    public virtual void OnCollisionDetected(GameObject proj)
    {
    }

    // called when a projectile moves out of the range of the field and the projectile is not destroyed after a collision
    public virtual void OnProjectileEscape(GameObject proj)
    {
    }

    public override void OnRoomDamage(float damage)
    {
        base.OnRoomDamage(damage);
        _iProjectilesInRange = 0;
        // The wave particle and room sound are stopped only if the wave was running, and the flag
        // is cleared afterwards.
        if (defenceParticle != null && defenceParticle.GetComponent<ParticleControl>() != null && _bWaveParticleEnable == true)
        {
            defenceParticle.GetComponent<ParticleControl>().Stop(true);
            if (roomActive != null)
            {
                roomActive.Stop();
                roomActive = null;
            }
            _bWaveParticleEnable = false;
        }
    }
}
