using UnityEngine;

/// <summary>
/// The castle's room grid: gridIndexHorizontalCount by gridIndexVerticalCount cells of gridSize
/// world units, cell (0,0) centred on the castle's position. A room stands with its centre on a
/// cell centre and covers the cells from centre minus half its size (as RoomGridData counts them).
/// </summary>
public class GridLayout
{
    public float gridSize = BaseRoom.RoomGridSize;
    public int gridIndexHorizontalCount = 20;
    public int gridIndexVerticalCount = 12;

    /// <summary>
    /// Snaps dragged room objects onto the grid.
    /// </summary>
    public class GridAligner
    {
        private GridLayout _grid;

        public GridAligner(GridLayout grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// Moves position to where the object's room box sits on the grid cells, inside the grid.
        /// The depth is kept.
        /// </summary>
        public void AlignObjectPositionToGridByOBB(GameObject roomObject, ref Vector3 position)
        {
            Vector2 roomSize = Vector2.one;
            BaseRoom room = roomObject != null ? roomObject.GetComponent<BaseRoom>() : null;
            if (room != null)
            {
                roomSize = new Vector2(room.RoomWidth, room.RoomHeight);
            }

            float z = position.z;
            Vector3 correction = _grid.AlignPositionToGrid(ref position, roomSize);
            position += correction;
            position.z = z;
        }
    }

    public GridAligner Aligner { get; private set; }

    private Vector3 _origin = Vector3.zero;

    public GridLayout()
    {
        Aligner = new GridAligner(this);
    }

    /// <summary>
    /// Puts the grid's cell (0,0) on the castle's position.
    /// </summary>
    public void Initialize(Vector3 castlePosition)
    {
        _origin = castlePosition;
    }

    /// <summary>
    /// Cell column of a world x; outside the grid it is below 0 or at least the column count.
    /// </summary>
    public int GetGridIndexHorizontal(float worldX)
    {
        return Mathf.FloorToInt((worldX - _origin.x) / gridSize + 0.5f);
    }

    public int GetGridIndexVertical(float worldY)
    {
        return Mathf.FloorToInt((worldY - _origin.y) / gridSize + 0.5f);
    }

    /// <summary>
    /// World position of a room of the given size whose centre is on cell (indexX, indexY), kept
    /// inside the grid.
    /// </summary>
    public Vector2 GetObjectPositionFromGridIndexes(int indexX, int indexY, int roomHeight, int roomWidth)
    {
        indexX = ClampRoomIndex(indexX, roomWidth, gridIndexHorizontalCount);
        indexY = ClampRoomIndex(indexY, roomHeight, gridIndexVerticalCount);
        return new Vector2(_origin.x + indexX * gridSize, _origin.y + indexY * gridSize);
    }

    /// <summary>
    /// Snaps position to the nearest cell centre and returns the shift that then keeps a room of
    /// roomSize cells inside the grid (zero when it already fits).
    /// </summary>
    public Vector3 AlignPositionToGrid(ref Vector3 position, Vector2 roomSize)
    {
        int indexX = GetGridIndexHorizontal(position.x);
        int indexY = GetGridIndexVertical(position.y);
        position = new Vector3(_origin.x + indexX * gridSize, _origin.y + indexY * gridSize, position.z);

        int fittedX = ClampRoomIndex(indexX, (int)roomSize.x, gridIndexHorizontalCount);
        int fittedY = ClampRoomIndex(indexY, (int)roomSize.y, gridIndexVerticalCount);
        return new Vector3((fittedX - indexX) * gridSize, (fittedY - indexY) * gridSize, 0f);
    }

    /// <summary>
    /// A room of size cells centred on index covers index - size / 2 up to that plus size - 1.
    /// </summary>
    private static int ClampRoomIndex(int index, int size, int count)
    {
        int min = size / 2;
        int max = count - size + size / 2;
        return Mathf.Clamp(index, min, Mathf.Max(min, max));
    }
}
