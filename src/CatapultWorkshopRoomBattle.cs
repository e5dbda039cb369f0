using UnityEngine;
using DataManager;

/// <summary>
/// No battle behaviour beyond the base room.
/// </summary>
public class CatapultWorkshopRoomBattle : BaseRoomBattle
{
}
