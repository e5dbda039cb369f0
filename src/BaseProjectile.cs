/*
 * Base behaviour for catapult-launched physics projectiles. It switches the Rigidbody2D and
 * CircleCollider2D between frozen and simulated, and runs stand, fly and contact particle effects
 * through the projectile's life. It also reports hits and destruction through SiEventManager. The
 * expected order is OnProjectileLoadedOnCatapult, then OnProjectileReleased, which subscribes to
 * the summary popup and tap input, swaps particles and activates the projectile. After that,
 * Update spins or orients it and keeps physics on only while a battle is in progress. OnDestroy
 * removes the subscriptions and raises a destroyed event if the projectile is still active. The
 * empty virtual methods are hooks for subclasses.
 */
using UnityEngine;


public class BaseProjectile : MonoBehaviour 
{
	#region ProjectilleEvents
	/// <summary>
	/// Event payload raised through SiEventManager. It carries what happened, where, and which
	/// projectile sent it.
	/// </summary>
	public class ProjectilleEvents
	{
		public enum EventType
		{
			COLLISION_WITH_ROOM_TILE,
			PROJECTILE_DESTROYED
		}
		public EventType eventType;
        public Vector3 v3CollisionPoint;
        public BaseProjectile projectileReference;

        public ProjectilleEvents(EventType type, Vector3 point, BaseProjectile reference)
        {
            this.eventType = type;
            this.v3CollisionPoint = point;
            this.projectileReference = reference;
        }
	}
	#endregion

	#region public members
	public enum ProjectileType
	{
		LIGHT_STONE,
		ROCKS_CLUSTER,
		HEAVY_STONE,
		BOOMERANG,
		ROCKET,
		SPONGE,
        CHAINBALL,
        BOUNCER,
        FIREBALL,

        SPLITTER,
        SPLITTER_DEBRIS
	};

    public GameObject               projectileSprite;

    public GameObject               particleEffectStand;
    public GameObject               particleEffectFly;
    public GameObject               particleEffectHitPREFAB;
    
	public ProjectileType 	        projectileType;

    public bool                     NoCircleRotation;

	#endregion
	#region private members

	/// <summary>
	/// Set by ActivateProjectile and cleared by the summary-popup callback. It gates Update's
	/// physics and rotation and whether OnDestroy raises PROJECTILE_DESTROYED.
	/// </summary>
	protected bool 					_bIsActive;

    /// <summary>
    /// Played when the projectile enters a room or terrain trigger and on hit. On hit it is moved
    /// to this object's parent, so destroying the projectile does not destroy it.
    /// </summary>
    protected GameObject            particleEffectContact;
    protected GameObject            particleEffectDie;

    /// <summary>
    /// Degrees per physics time unit for the sprite spin. It is overwritten by
    /// ApplyVelocityAndRotation.
    /// </summary>
    protected float                 _fRotationSpeed = 1.0f;

	#endregion
	#region Overridable methods
	// Use this for initialization
	protected virtual void Start () 
    {
		
	}

    /// <summary>
    /// Removing a handler that was never added is harmless for C# events, so the popup unsubscribe
    /// needs no guard. The tap unsubscribe is skipped when the singleton is no longer valid.
    /// </summary>
    protected virtual void OnDestroy()
    {
        Singleton.BattleManager.OnBattleManagerShowSummaryPopup -= OnBattleManagerShowSummaryPopup;

        if (particleEffectStand != null && particleEffectStand.GetComponent<ParticleControl>() != null)
        {
            particleEffectStand.GetComponent<ParticleControl>().Stop(true);
        }

        if (particleEffectFly != null && particleEffectFly.GetComponent<ParticleControl>() != null)
        {
            particleEffectFly.GetComponent<ParticleControl>().Stop(true);
        }

        if (Singleton.IsValid == true)
        {
            Singleton.InputHandler.TapGesture.OnTapGesture -= OnTap;
        }

        // Popup-driven destruction clears the flag first, so only a projectile destroyed while
        // active reports PROJECTILE_DESTROYED.
        if (_bIsActive == true)
        {
            Singleton.SiEventManager.RaiseSiEvent(new ProjectilleEvents(ProjectilleEvents.EventType.PROJECTILE_DESTROYED, transform.position, this));
        }
    }

	// Update is called once per frame
	protected virtual void Update () 
    {
        if(_bIsActive)
        {
            // Freezes physics while no battle runs, without clearing _bIsActive, so the same
            // projectile resumes once the battle is in progress again.
            if (!Singleton.BattleManager.isBattleInProgress())
            {
                ActivatePhysics(false);
            }
			else
			{
                // Non-round projectiles face their velocity direction. Round ones only spin the
                // sprite child, clockwise for a positive rotation speed.
                if (NoCircleRotation == true)
                {
                    Vector2 flyDirection = GetComponent<Rigidbody2D>().velocity;
                    
                    float angle = Mathf.Atan2(flyDirection.y, flyDirection.x) * Mathf.Rad2Deg;

                    transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                }
                else
                {
                    //In most cases projectile are cercles so we rotate them when they are fired
                    projectileSprite.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), -_fRotationSpeed * Singleton.TimeMachine.deltaTimePhysics);
                }                                
                
                // Called every frame while the battle runs, so physics is re-enabled after any
                // pause.
                ActivatePhysics(true);
			}

        }
    }

    /// <summary>
    /// Hook for subclasses to take their tuning data. It does nothing here.
    /// </summary>
    public virtual void SetParams(ProjectileManager.BaseProjectileData data)
    {

    }

    /// <summary>
    /// Hook reached only after OnProjectileReleased subscribes it to tap gestures.
    /// </summary>
    protected virtual void OnTap(ref Gestures.Tap.TapDescription tapDescription)
    {
        
    }

    /// <summary>
    /// By default a hit only drives particles. Subclasses add damage or other effects.
    /// </summary>
    protected virtual void OnProjectileHit(Collider2D coll)
    {
        ParticlesOnProjectileHit(coll);
    }

    /// <summary>
    /// Stops the flight trail, lets a subclass spawn its explosion, then plays the contact effect
    /// and detaches it so it survives the projectile.
    /// </summary>
    protected virtual void ParticlesOnProjectileHit(Collider2D coll)
    {
        //stop particles if there are used some
        if (particleEffectFly != null && particleEffectFly.GetComponent<ParticleControl>() != null)
        {
            particleEffectFly.GetComponent<ParticleControl>().Stop(true);
        }

        SpawnExplosionParticleEffect();

        if (particleEffectContact != null && particleEffectContact.GetComponent<ParticleControl>() != null)
        {
            particleEffectContact.GetComponent<ParticleControl>().Play();
            particleEffectContact.transform.SetParent(transform.parent);
        }
    }

    /// <summary>
    /// Starts the stand effect while the projectile waits on the catapult. OnProjectileReleased or
    /// OnDestroy stop it.
    /// </summary>
    public virtual void OnProjectileLoadedOnCatapult()
    {
        //start boosterDust particles
        if (particleEffectStand != null && particleEffectStand.GetComponent<ParticleControl>() != null)
        {
            particleEffectStand.GetComponent<ParticleControl>().Play();
        }
    }

    /// <summary>
    /// Subscriptions made here are the ones OnDestroy removes. The projectile only becomes active
    /// and simulated at this point.
    /// </summary>
    public virtual void OnProjectileReleased()
    {
        Singleton.BattleManager.OnBattleManagerShowSummaryPopup += OnBattleManagerShowSummaryPopup;

        //stop boosterDust particles
        if (particleEffectStand != null && particleEffectStand.GetComponent<ParticleControl>() != null)
        {
            particleEffectStand.GetComponent<ParticleControl>().Stop(true);
        }

        //start dust particles 
        if (particleEffectFly != null && particleEffectFly.GetComponent<ParticleControl>() != null)
        {
            particleEffectFly.GetComponent<ParticleControl>().Play();
        }

        Singleton.InputHandler.TapGesture.OnTapGesture += OnTap;

        ActivateProjectile(true);

        PlayFlyingSound();
    }

    /// <summary>
    /// Only the three named layers react, and only visually: the trail stops and contact smoke
    /// plays. No event is raised here.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D coll)
    {
        int layer = coll.gameObject.layer;
        if (layer == LayerMask.NameToLayer("ROOM_TILE") || layer == LayerMask.NameToLayer("ROOM_DECORS") || layer == LayerMask.NameToLayer("TERRAIN"))
        {
            //stop dust particles 
            if (particleEffectFly != null && particleEffectFly.GetComponent<ParticleControl>() != null)
            {
                particleEffectFly.GetComponent<ParticleControl>().Stop(true);
            }

            //start smoke particles
            if (particleEffectContact != null && particleEffectContact.GetComponent<ParticleControl>() != null)
            {
                particleEffectContact.GetComponent<ParticleControl>().Play();
            }
        }
    }

    /// <summary>
    /// Physics is toggled before the flag, and both must agree for Update to keep the projectile
    /// running.
    /// </summary>
    public virtual void ActivateProjectile(bool isActive)
    {
        ActivatePhysics(isActive);
        _bIsActive = isActive;
    }

    /// <summary>
    /// An inactive projectile is kinematic with its collider off, so gravity and contacts cannot
    /// move it. It expects both components on the same object.
    /// </summary>
    public void ActivatePhysics(bool isActive)
    {
        GetComponent<Rigidbody2D>().isKinematic     = !isActive;
        GetComponent<CircleCollider2D>().enabled    = isActive;
    }

    public virtual void DeactivateSpecialAbilities()
    {

    }

    /// <summary>
    /// Assigning to the Rigidbody2D drops the z component of the velocity. The rotation value feeds
    /// the sprite spin in Update.
    /// </summary>
    public virtual void ApplyVelocityAndRotation(Vector3 velocity, float rotation)
    {
        GetComponent<Rigidbody2D>().velocity = velocity;
        _fRotationSpeed = rotation;
    }

    /// <summary>
    /// Reports a room-tile collision at the projectile's current position.
    /// </summary>
    public virtual void RaiseHitEvent()
    {
        Singleton.SiEventManager.RaiseSiEvent(new ProjectilleEvents(ProjectilleEvents.EventType.COLLISION_WITH_ROOM_TILE, gameObject.transform.position, this));
    }

	#endregion

    #region for Particles and Sounds
    protected virtual void SpawnExplosionParticleEffect()
    {

    }

    protected virtual void SpawnDeathParticleEffect()
    {
        
    }

    protected virtual void PlayFlyingSound()
    {
        
    }
    #endregion

    /// <summary>
    /// Default adds no extra force. The zero vector converts to a zero Vector2.
    /// </summary>
    public virtual Vector2 GetAdditionalForce(Vector2 velocity)
    {
        return Vector3.zero;
    }

    #region callbacks
    /// <summary>
    /// Clearing the flag before Destroy keeps OnDestroy from also raising PROJECTILE_DESTROYED.
    /// </summary>
    public void OnBattleManagerShowSummaryPopup()
    {
        _bIsActive = false;

        Destroy(this.gameObject);
    }
    #endregion
}
