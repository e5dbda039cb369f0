using UnityEngine;

/// <summary>
/// Sits on the castle object and readies its loaded rooms for a battle or a replay, through each
/// room's BaseRoomHelper.
/// </summary>
public class CastleHelper : MonoBehaviour
{
    /// <summary>
    /// Battle: the tiles are cut into destructible pieces and every piece gets a replay recorder,
    /// which records while a replay is being recorded.
    /// </summary>
    public void PrepareRooms()
    {
        foreach (GameObject room in GetComponent<Castle>().Rooms)
        {
            BaseRoomHelper helper = room != null ? room.GetComponent<BaseRoomHelper>() : null;
            if (helper != null)
            {
                helper.PrepareRoomTiles();
                helper.AddReplayRecorderToObjects();
            }
        }
    }

    /// <summary>
    /// Replay: the tiles are cut the same way, so the pieces get the same replay ids in the same
    /// order as when they were recorded; physics is taken off them and each piece gets a player
    /// that moves it by the recorded frames.
    /// </summary>
    public void PrepareRoomsForReplay()
    {
        foreach (GameObject room in GetComponent<Castle>().Rooms)
        {
            BaseRoomHelper helper = room != null ? room.GetComponent<BaseRoomHelper>() : null;
            if (helper != null)
            {
                helper.PrepareRoomTiles();
                helper.RemoveComponentsForReplayMode(room);
                helper.AddReplayPlayerToObjects();
            }
        }
    }
}
