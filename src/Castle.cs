using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The castle object of a scene: the list of its room objects, the castle grid shown while a room
/// is dragged, and the flag that stands on the throne room. Its size and bounds are measured from
/// the rooms.
/// </summary>
public class Castle : MonoBehaviour
{
    public List<GameObject> Rooms = new List<GameObject>();

    /// <summary>
    /// Grid drawn over the castle area while a room is dragged.
    /// </summary>
    public tk2dSlicedSprite gridLayoutSprite;

    public GameObject flag;

    public void ShowGrid()
    {
        if (gridLayoutSprite != null)
        {
            gridLayoutSprite.gameObject.SetActive(true);
        }
    }

    public void HideGrid()
    {
        if (gridLayoutSprite != null)
        {
            gridLayoutSprite.gameObject.SetActive(false);
        }
    }

    public void SetGridLayoutSpriteSize(Vector2 size)
    {
        if (gridLayoutSprite != null)
        {
            gridLayoutSprite.dimensions = size;
        }
    }

    /// <summary>
    /// Stands the flag on top of the throne room (on the highest room when there is no throne).
    /// </summary>
    public void SetFlagInProperPosition()
    {
        if (flag == null)
        {
            return;
        }

        BaseRoom flagRoom = null;
        float flagRoomTop = float.MinValue;
        foreach (GameObject room in Rooms)
        {
            BaseRoom baseRoom = room != null ? room.GetComponent<BaseRoom>() : null;
            if (baseRoom == null)
            {
                continue;
            }

            float roomTop = GetRoomTop(baseRoom);
            if (baseRoom.RoomType == DataManager.CastleDataManager.CastleData.RoomType.THRONE)
            {
                flagRoom = baseRoom;
                flagRoomTop = roomTop;
                break;
            }
            if (roomTop > flagRoomTop)
            {
                flagRoom = baseRoom;
                flagRoomTop = roomTop;
            }
        }

        if (flagRoom == null)
        {
            flag.SetActive(false);
            return;
        }

        flag.SetActive(true);
        flag.transform.position = new Vector3(flagRoom.transform.position.x, flagRoomTop, flag.transform.position.z);
    }

    /// <summary>
    /// The flag is hidden while a room is dragged; the drop puts it back.
    /// </summary>
    public void HideFlagForDrag()
    {
        if (flag != null)
        {
            flag.SetActive(false);
        }
    }

    /// <summary>
    /// Width and height of the box around all rooms, in world units.
    /// </summary>
    public Vector2 GetCastleSize()
    {
        Vector2 min, max;
        if (!GetRoomsBounds(out min, out max))
        {
            return Vector2.zero;
        }
        return max - min;
    }

    /// <summary>
    /// Centre of the box around all rooms; the castle's own position when it has no rooms.
    /// </summary>
    public Vector3 GetCenterOfCastle()
    {
        Vector2 min, max;
        if (!GetRoomsBounds(out min, out max))
        {
            return transform.position;
        }
        return new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z);
    }

    public float GetLeftBoundOfCastle()
    {
        Vector2 min, max;
        if (!GetRoomsBounds(out min, out max))
        {
            return transform.position.x;
        }
        return min.x;
    }

    private float GetRoomTop(BaseRoom room)
    {
        return room.transform.position.y + room.RoomHeight * BaseRoom.RoomGridSize / 2f;
    }

    private bool GetRoomsBounds(out Vector2 min, out Vector2 max)
    {
        bool bFound = false;
        float xMin = 0f, yMin = 0f, xMax = 0f, yMax = 0f;

        foreach (GameObject room in Rooms)
        {
            BaseRoom baseRoom = room != null ? room.GetComponent<BaseRoom>() : null;
            if (baseRoom == null)
            {
                continue;
            }

            Vector3 position = baseRoom.transform.position;
            float halfWidth = baseRoom.RoomWidth * BaseRoom.RoomGridSize / 2f;
            float halfHeight = baseRoom.RoomHeight * BaseRoom.RoomGridSize / 2f;

            if (!bFound)
            {
                xMin = position.x - halfWidth;
                xMax = position.x + halfWidth;
                yMin = position.y - halfHeight;
                yMax = position.y + halfHeight;
                bFound = true;
            }
            else
            {
                xMin = Mathf.Min(xMin, position.x - halfWidth);
                xMax = Mathf.Max(xMax, position.x + halfWidth);
                yMin = Mathf.Min(yMin, position.y - halfHeight);
                yMax = Mathf.Max(yMax, position.y + halfHeight);
            }
        }

        min = new Vector2(xMin, yMin);
        max = new Vector2(xMax, yMax);
        return bFound;
    }
}
