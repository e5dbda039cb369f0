/*
 * Battle room with no members of its own; BaseRoomBattle supplies everything.
 */
using UnityEngine;
using static DataManager;

public class EmptyRoomBattle : BaseRoomBattle
{

}
