/*
 * Fills the floating label for a room object in the main scene. It looks up the room's data by the
 * name its BaseRoom reports. That lookup goes through the own-castle viewer when the castle comes
 * from the profile, and through the enemy castle viewer otherwise. It then writes the room's full
 * name and its level or build state.
 */
using static DataManager.CastleDataManager;
using UnityEngine;

public class MainSceneRoomInfoLabel : BaseControlContainer
{
    public TextFieldExtension roomName;

    public TextFieldExtension roomLevel;

    public tk2dSlicedSprite textBacground;

    public void SetInfo(GameObject go)
    {
        CastleData.RoomData room;
        if (Singleton.CastleManager.GetCastleSource() == CastleManager.CastleSource.CASTLE_FROM_PROFILE)
        {
            room = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(go.GetComponent<BaseRoom>().GetRoomName());
        }
        else
        {
            room = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetRoomByName(go.GetComponent<BaseRoom>().GetRoomName());
        }

        // Sets the full name and resizes the sliced background sprite to fit it; true and 60 are
        // passed through as given.
        roomName.SetTextAndUpdateSlicedSize(Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(room.BalconomyId), true, 60.0f, textBacground);

        // Level 0 shows the build-in-progress text instead of a number. Other levels show the
        // lower-cased level text, a space and the number, e.g. level 3 ends in " 3".
        if (room.Level == 0)
        {
            roomLevel.SetTextOnLabel(Singleton.TextManager.GetText("BUILD_IN_PROGRES"));
        }
        else
        {
            roomLevel.SetTextOnLabel(Singleton.TextManager.GetText("LEVELINFO").ToLower() + " " + room.Level.ToString());
        }
    }
}
