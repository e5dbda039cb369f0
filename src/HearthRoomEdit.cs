/*
 * A storage room editor for the THRONE resource. Its upgrade description lists how many more rooms
 * of each definition the next throne level allows.
 */
using System.Collections.Generic;

public class HearthRoomEdit : BaseResourceStorageRoomEdit
{
    public override ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.THRONE;
    }

    public override string GetUpgradeDescription()
    {
        string result = string.Empty;

        // Compares the throne's room limit for each definition at the current and next level.
        // Limits 2 and 3 add "Name +1, ", limits 0 and 1 add the unlock text, and no growth adds
        // nothing.
        foreach (DataManager.BalconomyDataManager.RoomDefinition roomDefinition in Singleton.DataManager.BalconomyManager.Viewer.GetAllRoomDefinitionList())
        {
            int oldRoomLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(roomDefinition.id, _roomLevel);
            int newRoomLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(roomDefinition.id, _roomLevel + 1);
            int growth = newRoomLimit - oldRoomLimit;

            if (growth > 0)
            {
                if (oldRoomLimit == 0 && newRoomLimit > 0)
                {
                    result += Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(roomDefinition.id) + " (" + Singleton.TextManager.GetText("UNLOCK_NEW") + "), ";
                }
                else
                {
                    result += Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(roomDefinition.id) + " +" + growth + ", ";
                }
            }
        }

        // Adds the header, then replaces the trailing ", " with a period; when nothing grew, an
        // empty string is returned with no header.
        if (!(string.IsNullOrEmpty(result)))
        {
            result = Singleton.TextManager.GetText("UNLOCKROOM") + " \n" + result;
            result = result.Remove(result.Length - 2, 2);
            result += ".";
        }

        return result;
    }



}
