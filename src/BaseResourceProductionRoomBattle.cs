using UnityEngine;
using static DataManager;

/// <summary>
/// Production Room battle.
/// Takes all the resources damage dealth on all time throughout the battle
/// </summary>
public class BaseResourceProductionRoomBattle : BaseRoomBattle
{
    /// <summary>
    /// Caps and remainders are filled by subclasses; with both remainders at zero nothing is
    /// looted.
    /// </summary>
    protected int _maxGoldToSteal;
    protected int _goldLeftToSteal;
    protected int _maxManaToSteal;
    protected int _manaLeftToSteal;

    //All-or-nothing; resource storages now steal all their resources when they reach a certain health percentage
    private const float ALL_RESOURCES_STEALING_ROOM_HEALTH_PERCENTAGE = 0.5f;

    /// <summary>
    /// Called on each tile contact with a projectile.
    /// Damage of the average colliding projetiles is given a room.
    /// </summary>
    /// <param name="damage">Damage.</param>
    public override void OnRoomDamage(float damage)
    {
        base.OnRoomDamage(damage);

        // Zero damage is ignored here, but the base has already added it to the damage total.
        if (damage <= 0f)
        {
            return;
        }

        // The loot cap is reached after half the room's max health in damage; with 1000 max
        // health, 100 damage is 0.2 and takes 20% of each cap.
        float roomHealthAssociatedWithAllStolenResources = _fMaxRoomHealth * ALL_RESOURCES_STEALING_ROOM_HEALTH_PERCENTAGE;
        StealResourcesFromProductionRoom(damage / roomHealthAssociatedWithAllStolenResources);
    }

    protected void StealResourcesFromProductionRoom(float percentageOfCapLifeLost)
    {
        if (_manaLeftToSteal <= 0 && _goldLeftToSteal <= 0)
        {
            // We don't have any resources left to steal
            return;
        }
        
        // Flooring loses the fractions on every hit, so many small hits can loot less than one
        // large hit of the same total.
        int amountOfManaToSteal = Mathf.FloorToInt(_maxManaToSteal * percentageOfCapLifeLost);
        int amountOfGoldToSteal = Mathf.FloorToInt(_maxGoldToSteal * percentageOfCapLifeLost);

        if (amountOfManaToSteal <= 0 && amountOfGoldToSteal <= 0)
        {
            // Nothing to steal from this OnRoomDamage hit
            return;
        }

        //mana
        if (amountOfManaToSteal > 0)
        {
            // The last hit hands over only what is left, so the total looted never exceeds the
            // cap.
            if (amountOfManaToSteal <= _manaLeftToSteal)
            {
                _manaLeftToSteal -= amountOfManaToSteal;
                Singleton.ResourceManager.AddLootedResources(amountOfManaToSteal, ResourceManager.ResourceType.MANA, this);
            }
            else
            {
                Singleton.ResourceManager.AddLootedResources(_manaLeftToSteal, ResourceManager.ResourceType.MANA, this);
                _manaLeftToSteal = 0;
            }
        }

        // gold
        if (amountOfGoldToSteal > 0)
        {
            if (amountOfGoldToSteal <= _goldLeftToSteal)
            {
                _goldLeftToSteal -= amountOfGoldToSteal;
                Singleton.ResourceManager.AddLootedResources(amountOfGoldToSteal, ResourceManager.ResourceType.GOLD, this);
            }
            else
            {
                Singleton.ResourceManager.AddLootedResources(_goldLeftToSteal, ResourceManager.ResourceType.GOLD, this);
                _goldLeftToSteal = 0;
            }
        }
    }
}
