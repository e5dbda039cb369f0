/*
 * Storage room that reports THRONE as its resource type. Its gold and mana are looted as it takes
 * damage, and it plays an explosion effect when destroyed. Initialize loads the stored amounts for
 * this room's name from the enemy castle data. Termination plays the particle and advances an
 * achievement.
 */
using UnityEngine;
using static DataManager;


public class HearthRoomBattle : BaseResourceStorageRoomBattle
{
    // Explosion parameters
    private const float EXPLOSION_RADIUS = 10f;
    private const float EXPLOSION_FORCE = 5f;
    private const float EXPLOSION_DAMAGE = 500f;

    public GameObject ExplosionDamageObject;
    public GameObject ParticleExplosion;

    public float ExplosionRadius = EXPLOSION_RADIUS;
    public float ExplosionForce = 2f;
    public float ExplosionDamage = 200f;

    public override ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.THRONE;
    }

    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        // The constants replace the Inspector values, so ExplosionForce becomes 5 and
        // ExplosionDamage 500, whatever was set.
        ExplosionRadius = EXPLOSION_RADIUS;
        ExplosionForce = EXPLOSION_FORCE;
        ExplosionDamage = EXPLOSION_DAMAGE;

        // Init the gold/mana      
        _maxGoldToSteal = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantityInStorageRoom("GOLD", name);
        _goldLeftToSteal = _maxGoldToSteal;
        _maxManaToSteal = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantityInStorageRoom("MANA", name);
        _manaLeftToSteal = _maxManaToSteal;
    }

    protected override void TerminateRoomInternal()
    {
        base.TerminateRoomInternal();

        Autodestrusction();

        Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivRemember, 1);
    }

    private void Autodestrusction() 
    {
        // Without a ParticleControl on ParticleExplosion, the room is destroyed with no explosion
        // effect.
        if (ParticleExplosion != null && ParticleExplosion.GetComponent<ParticleControl>() != null)
        {
            Debug.Log("Explode Throneroom");
            ParticleExplosion.GetComponent<ParticleControl>().Play(1f,false);
        }
    }

    protected override void FixedUpdateBattle()
    {
        base.FixedUpdateBattle();
    }
}
