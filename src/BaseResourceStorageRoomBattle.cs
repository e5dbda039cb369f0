using UnityEngine;
using static DataManager;

/// <summary>
/// Resource Storage Room.
/// Takes a percentage of the total resource associated with the Room
/// base-class for Goldstorage and ManaStorage classes.
/// </summary>
public class BaseResourceStorageRoomBattle : BaseRoomBattle
{
	/// <summary>
	/// Caps and remainders are set by subclasses; both start at zero, so a subclass that sets
	/// neither gives no loot.
	/// </summary>
	protected int  _maxManaToSteal;
	protected int _manaLeftToSteal;

	protected int  _maxGoldToSteal;
	protected int _goldLeftToSteal;

    //All-or-nothing; resource storages now steal all their resources when they reach a certain health percentage
    private const float ALL_RESOURCES_STEALING_ROOM_HEALTH_PERCENTAGE = 0.5f;

	override public void OnRoomDamage(float damage)
	{
		base.OnRoomDamage(damage);

        if (damage <= 0f)
        {
            return;
        }

        // All loot is gone once damage reaches half the room's max health; with 800 max health, a
        // 40 damage hit is 0.1 of each cap.
        float roomHealthAssociatedWithAllStolenResources = _fMaxRoomHealth * ALL_RESOURCES_STEALING_ROOM_HEALTH_PERCENTAGE;
        StealResourcesFromStorage(damage / roomHealthAssociatedWithAllStolenResources);
	} 

    protected void StealResourcesFromStorage(float percentageOfCapLifeLost)
	{
		if (_manaLeftToSteal <= 0 && _goldLeftToSteal <= 0)
        {
			// We don't have any resources left to steal
			return;
		}
		
		// Amounts are floored per hit; with a cap of 15, a 0.05 hit gives 0 and is lost rather
		// than carried.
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
			// A hit larger than the remainder gives exactly the remainder, then marks this
			// resource empty.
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
