using UnityEngine;

/// <summary>
/// A castle room: its grid of tiles (row-major, RoomWidth by RoomHeight cells of RoomGridSize world
/// units) and the identity it is given by Initialize (name, balconomy id, type, level, building
/// state).
/// </summary>
public class BaseRoom : MonoBehaviour
{
    /// <summary>
    /// Side of one room tile in world units; the castle grid uses the same cell size.
    /// </summary>
    public const float RoomGridSize = 2f;

    public GameObject[] RoomGrid = new GameObject[0];
    public int RoomWidth = 1;
    public int RoomHeight = 1;

    protected string _roomName = string.Empty;
    protected string _balconomyRoomId = string.Empty;
    protected DataManager.CastleDataManager.CastleData.RoomType _roomType;
    protected int _roomLevel;
    protected bool _isUnderConstruction;

    public DataManager.CastleDataManager.CastleData.RoomType RoomType
    {
        get { return _roomType; }
    }

    public virtual void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        _roomName = name;
        _balconomyRoomId = balconomyId;
        _roomType = roomType;
        _roomLevel = roomLevel;
        _isUnderConstruction = isUnderConstruction;
    }

    public string GetRoomName()
    {
        return _roomName;
    }

    public string GetRoomBalconomyId()
    {
        return _balconomyRoomId;
    }
}
