/*
 * Builds a room's tile grid from a prefab and prepares each tile. It fits the tile's collider,
 * slices four random corner pieces off it, and shatters the rest into destructible fragments. It
 * also switches the room's highlight tint and render offset, strips physics components for replay,
 * and attaches replay recorders or players to the destructible children of each grid cell.
 * GenerateBaseRoomPrefab fills BaseRoom.RoomGrid, which the other grid methods read.
 * PrepareRoomTiles fixes Unity's random seed so the same room is cut the same way on every run.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class is to generate prefab room per 1 instance, click Perform from the inspector to generate the prefab.
/// </summary>

public class BaseRoomHelper : MonoBehaviour
{
    /// <summary>
    /// The four tile corners that CutOffBorders can slice off.
    /// </summary>
    public enum SpriteCutDirection { NORTH_EAST, NORTH_WEST, SOUTH_EAST, SOUTH_WEST }

    /// <summary>
    /// When false, every cell off the outer ring is removed after generation, leaving a hollow
    /// frame.
    /// </summary>
    public bool FillInterior = false;
    public GameObject BaseRoomTilePrefab;
    /// <summary>
    /// Grid size in cells; RoomGrid holds RoomHeight * RoomWidth entries, stored row by row.
    /// </summary>
    public int RoomWidth = 4;
    public int RoomHeight = 4;

    Color greenColor = new Color(0f, 1f, 0f);
    Color redColor = new Color(1f, 0f, 0f);

    /// <summary>
    /// Reuses an existing BaseRoom or adds one, then replaces its RoomGrid with a fresh array sized
    /// to the current width and height.
    /// </summary>
    public void GenerateBaseRoomPrefab()
    {
        BaseRoom baseRoom = this.gameObject.GetComponent<BaseRoom>();
        if (baseRoom == null)
        {
            baseRoom = this.gameObject.AddComponent<BaseRoom>();
        }

        // Half the room's extent on each axis, used to centre the grid on this object;
        // fRoomLeftmostX is positive and is negated where it is used.
        float fRoomTopY = BaseRoom.RoomGridSize * RoomHeight / 2f; //	top Y of the room
        float fRoomLeftmostX = BaseRoom.RoomGridSize * RoomWidth / 2f; //	left X of the room

        baseRoom.RoomGrid = new GameObject[RoomHeight * RoomWidth];

        for (int i = 0; i < RoomHeight; ++i)
        {
            // Row letters start at 'a', so tile names are a row letter plus a 1-based column, e.g.
            // "b3" for i=1, j=2.
            string baseRowKey = char.ConvertFromUtf32(97 + i);

            for (int j = 0; j < RoomWidth; ++j)
            {
                GameObject newBaseRoomTile = (GameObject)Instantiate(BaseRoomTilePrefab);
                newBaseRoomTile.name = baseRowKey + (j + 1).ToString();
                // Row-major index: with RoomWidth 4, cell i=1, j=2 is stored at 6.
                baseRoom.RoomGrid[i * RoomWidth + j] = newBaseRoomTile;
                newBaseRoomTile.transform.parent = this.transform;

                // Each tile sits at its cell centre, with x growing by column and y falling by row
                // from the top edge; with grid size S and width 4, column 0 lands at -1.5S and
                // column 3 at +1.5S.
                newBaseRoomTile.transform.localPosition = new Vector3(-fRoomLeftmostX + BaseRoom.RoomGridSize * j + (BaseRoom.RoomGridSize / 2),
                                                                        fRoomTopY - BaseRoom.RoomGridSize * i - (BaseRoom.RoomGridSize / 2),
                                                                        0f);

                // Kinematic so the freshly placed tiles are not moved by physics.
                newBaseRoomTile.GetComponent<Rigidbody2D>().isKinematic = true;
            }
        }

        if (!FillInterior)
        {
            // Only rows and columns 1 through size-2 are removed, so a 4x4 room keeps its 12 edge
            // tiles, and a room 2 cells or fewer on an axis loses nothing.
            for (int i = 1; i < RoomHeight - 1; ++i)
            {
                for (int j = 1; j < RoomWidth - 1; ++j)
                {
                    DestroyImmediate(baseRoom.RoomGrid[i * RoomWidth + j]);
                    // The slot is nulled so later passes over RoomGrid skip it.
                    baseRoom.RoomGrid[i * RoomWidth + j] = null;
                }
            }

        }
    }

    /// <summary>
    /// Removes every TileJoint component from each tile in the grid; it returns early without a
    /// BaseRoom and skips empty cells.
    /// </summary>
    public void ClearJointsConnections()
    {
        BaseRoom baseRoom = base.GetComponent<BaseRoom>();
        if (baseRoom == null)
        {
            return;
        }
        else
        {
            foreach (GameObject roomTile in baseRoom.RoomGrid)
            {
                if (roomTile == null)
                {
                    continue;
                }
                else
                {
                    TileJoint[] tileJoints = roomTile.GetComponents<TileJoint>();

                    if (tileJoints != null)
                    {
                        foreach (TileJoint tileJoint in tileJoints)
                        {
                            DestroyImmediate(tileJoint);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each grid cell with a RoomTile, it refreshes the render queue, fits the box collider,
    /// cuts four corners, shatters the remainder and makes it destructible. Each non-empty cell
    /// must carry a BaseRoomTile.
    /// </summary>
    public void PrepareRoomTiles()
    {
        BaseRoom rRoom = base.GetComponent<BaseRoom>();
        // A fixed seed makes the random cut points in CutOffBorders repeat from run to run.
        Random.seed = 1000; //	same seed each time.

        if (rRoom != null)
        {
            // Runs through the grid backwards; empty cells are skipped and tiles with no
            // RoomTile are destroyed.
            for (int i = rRoom.RoomGrid.Length - 1; i >= 0; --i)
            {
                if (rRoom.RoomGrid[i] == null)
                    continue;
                BaseRoomTile rTile = rRoom.RoomGrid[i].GetComponent<BaseRoomTile>();
                if (rTile.RoomTile != null)
                {
                    if (rTile.RoomTile.GetComponent<ComponentRenderPriorityOffset>() != null)
                        rTile.RoomTile.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();

                    AdjustRoomTileBoxColliderToMesh(rTile.RoomTile);

                    // Each cut replaces rTile.RoomTile with the heavier remaining piece and stores
                    // the cut-off corner in the matching border field, so later cuts work on an
                    // ever smaller piece.
                    CutOffBorders(SpriteCutDirection.NORTH_EAST, ref rTile.RoomTile, ref rTile.northEastBorderTiles, rRoom);
                    CutOffBorders(SpriteCutDirection.NORTH_WEST, ref rTile.RoomTile, ref rTile.northWestBorderTiles, rRoom);
                    CutOffBorders(SpriteCutDirection.SOUTH_EAST, ref rTile.RoomTile, ref rTile.southEastBorderTiles, rRoom);
                    CutOffBorders(SpriteCutDirection.SOUTH_WEST, ref rTile.RoomTile, ref rTile.southWestBorderTiles, rRoom);
                    // Shatters whatever piece is left after the four cuts; the tile is passed by
                    // value, so rTile.RoomTile is not reassigned here.
                    ShatterSprite(rTile.RoomTile, rRoom);

                    // The null check also catches a tile object that has been destroyed, since
                    // Unity objects compare equal to null once destroyed.
                    if (rTile.RoomTile != null && rTile.RoomTile.GetComponent<BaseDestructibleControl>() == null)
                    {
                        rTile.RoomTile.AddComponent<BaseDestructibleControl>();
                    }

                    // Uses the same room-derived type given to every cut and shattered piece.
                    rTile.destructileType = DataManager.CastleDataManager.GetDestructibleType(rRoom.RoomType);
                    DisactivateComponentsInChildren(rTile);
                }
                else
                {
                    DestroyObject(rRoom.RoomGrid[i]);
                    continue;
                }

            }
        }
    }

    #region Methods

    /// <summary>
    /// It is assumed that every room already has a boxcollider2d, we just adjust the size and center
    /// </summary>
    /// <param name="roomTileToAdjust"></param>
    public void AdjustRoomTileBoxColliderToMesh(GameObject roomTileToAdjust)
    {
        // Sizes and centres the box collider to the mesh bounds, doing nothing if either is
        // missing; the MeshFilter is read before that check, so the tile must have one.
        BoxCollider2D roomBoxCollider = roomTileToAdjust.GetComponent<BoxCollider2D>();
        Mesh roomTileMesh = roomTileToAdjust.GetComponent<MeshFilter>().mesh;

        if (roomBoxCollider != null && roomTileMesh != null)
        {
            // Mesh bounds are local to the same object, matching the collider's local size and
            // offset.
            roomBoxCollider.size = roomTileMesh.bounds.size;
            roomBoxCollider.offset = roomTileMesh.bounds.center;
        }

    }

    /// <summary>
    /// Explodes the sprite through SpriteSlicer2D and gives every resulting child object a
    /// BaseDestructibleControl typed by the room.
    /// </summary>
    private void ShatterSprite(GameObject objectToShatter, BaseRoom room)
    {
        List<SpriteSlicer2DSliceInfo> listOfSlicesInfo = new List<SpriteSlicer2DSliceInfo>();
        SpriteSlicer2D.ExplodeSprite(objectToShatter, 3, 0.0f, true, ref listOfSlicesInfo);

        foreach (SpriteSlicer2DSliceInfo slicerInfo in listOfSlicesInfo)
        {
            foreach (GameObject slicedChildObject in slicerInfo.ChildObjects)
            {
                BaseDestructibleControl control = slicedChildObject.AddComponent<BaseDestructibleControl>();
                control.destructileType = DataManager.CastleDataManager.GetDestructibleType(room.RoomType);
            }
        }
    }

    /// <summary>
    /// Copies a tile's collider shape onto a room tile: box size and offset when the source has a
    /// box, and polygon points when it has a polygon. In the polygon case the target's box is
    /// removed and the points go into an existing or new PolygonCollider2D, so a source with both
    /// ends as a polygon.
    /// </summary>
    private void CopyCollider(GameObject tileObject, GameObject roomTile)
    {
        BoxCollider2D BC = tileObject.GetComponent<BoxCollider2D>();
        if (BC != null)
        {
            BoxCollider2D boxColliderComp = roomTile.GetComponent<BoxCollider2D>();
            if (boxColliderComp != null)
            {
                boxColliderComp.offset = BC.offset;
                boxColliderComp.size = BC.size;
            }
        }
        PolygonCollider2D PC = tileObject.GetComponent<PolygonCollider2D>();
        if (PC != null)
        {
            BoxCollider2D boxColliderComp = roomTile.GetComponent<BoxCollider2D>();
            if (boxColliderComp != null)
            {
                DestroyObject(boxColliderComp);
            }

            PolygonCollider2D polygonColliderComp = roomTile.GetComponent<PolygonCollider2D>();
            if (polygonColliderComp != null)
            {
                polygonColliderComp.points = PC.points;
            }
            else
            {
                polygonColliderComp = roomTile.AddComponent<PolygonCollider2D>();
                polygonColliderComp.points = PC.points;
            }
        }
    }

    private void CutOffBorders(SpriteCutDirection direction, ref GameObject objectToCut, ref GameObject borderRef, BaseRoom room)
    {
        // Two temporary child transforms mark the cut line in the tile's local space; the slicer
        // gets their world positions, and both objects are destroyed afterwards.
        Transform beginPosition = new GameObject().transform;
        Transform endPosition = new GameObject().transform;

        beginPosition.parent = endPosition.parent = objectToCut.transform;

        // One endpoint lies on the top or bottom edge and the other on the left or right edge,
        // each pushed out by margin so the line crosses the sprite edge, and each taken at random
        // from the quarter of the side nearest the corner. With grid size 4, NORTH_EAST runs from
        // x in [1, 2] at y 2.05 to x 2.05 at y in [1, 2].
        float halfRoomSize = BaseRoom.RoomGridSize / 2.0f;
        float quarterRoomSize = BaseRoom.RoomGridSize / 4.0f;
        float margin = 0.05f;

        switch (direction)
        {
            case SpriteCutDirection.NORTH_WEST:
                beginPosition.localPosition = new Vector3(Random.Range(-halfRoomSize, -quarterRoomSize), halfRoomSize + margin);
                endPosition.localPosition = new Vector3(-halfRoomSize - margin, Random.Range(quarterRoomSize, halfRoomSize));
                break;
            case SpriteCutDirection.NORTH_EAST:
                beginPosition.localPosition = new Vector3(Random.Range(quarterRoomSize, halfRoomSize), halfRoomSize + margin);
                endPosition.localPosition = new Vector3(halfRoomSize + margin, Random.Range(quarterRoomSize, halfRoomSize));
                break;
            case SpriteCutDirection.SOUTH_EAST:
                beginPosition.localPosition = new Vector3(Random.Range(quarterRoomSize, halfRoomSize), -halfRoomSize - margin);
                endPosition.localPosition = new Vector3(halfRoomSize + margin, Random.Range(-quarterRoomSize, -halfRoomSize));
                break;
            case SpriteCutDirection.SOUTH_WEST:
                beginPosition.localPosition = new Vector3(Random.Range(-quarterRoomSize, -halfRoomSize), -halfRoomSize - margin);
                endPosition.localPosition = new Vector3(-halfRoomSize - margin, Random.Range(-quarterRoomSize, -halfRoomSize));
                break;
        }

        List<SpriteSlicer2DSliceInfo> slicedSides = new List<SpriteSlicer2DSliceInfo>();
        GameObject objectThatStays = null;

        SpriteSlicer2D.SliceSprite(beginPosition.position, endPosition.position,
                                    objectToCut, false, ref slicedSides);

        // After a cut, the heavier half of each slice becomes the tile and the lighter half
        // becomes the border piece, with the last slice deciding when there are several; the
        // original object is then destroyed.
        if (slicedSides.Count != 0)
        {
            foreach (SpriteSlicer2DSliceInfo slice in slicedSides)
            {
                // Equal masses keep ChildObjects[1] as the tile and send ChildObjects[0] to the
                // border.
                if (slice.ChildObjects[0].GetComponent<Rigidbody2D>().mass >
                    slice.ChildObjects[1].GetComponent<Rigidbody2D>().mass)
                {
                    objectThatStays = slice.ChildObjects[0];
                    borderRef = slice.ChildObjects[1];
                }
                else
                {
                    objectThatStays = slice.ChildObjects[1];
                    borderRef = slice.ChildObjects[0];
                }
            }

            Destroy(objectToCut);
            slicedSides.Clear();
        }
        else
        {
            // With no cut the tile stays as it was, and borderRef keeps whatever it held on entry.
            objectThatStays = objectToCut;
        }

        Destroy(beginPosition.gameObject);
        Destroy(endPosition.gameObject);
        // Writing back through the ref makes the caller's RoomTile the piece that stays.
        objectToCut = objectThatStays;

        // Any border piece held at this point is made destructible with the room's type.
        if (borderRef != null)
        {
            BaseDestructibleControl control = borderRef.AddComponent<BaseDestructibleControl>();
            control.destructileType = DataManager.CastleDataManager.GetDestructibleType(room.RoomType);
        }


    }

    /// <summary>
    /// Visits only direct children, disabling their polygon colliders and making their bodies
    /// kinematic so those pieces neither collide nor move under physics.
    /// </summary>
    private void DisactivateComponentsInChildren(BaseRoomTile tileParent)
    {
        foreach (Transform child in tileParent.transform)
        {
            PolygonCollider2D polComp = child.GetComponent<PolygonCollider2D>();
            if (polComp != null)
            {
                polComp.enabled = false;
            }

            Rigidbody2D rigidComp = child.GetComponent<Rigidbody2D>();
            if (rigidComp != null)
            {
                rigidComp.isKinematic = true;
            }
        }
    }
    /// <summary>
    /// Done when it's still in the preloading PreCache
    /// </summary>
    /// <param name="objectToClear"></param>
    public void RemoveComponentsForReplayMode(GameObject objectToClear)
    {
        // Recursively removes Rigidbody2D and BoxCollider2D from the object and all its
        // descendants; a null object is ignored, and other colliders and components stay.
        if (objectToClear != null)
        {
            Rigidbody2D rigidComp = objectToClear.GetComponent<Rigidbody2D>();
            if (rigidComp != null)
            {
                DestroyObject(rigidComp);
            }

            BoxCollider2D boxColliderComp = objectToClear.GetComponent<BoxCollider2D>();
            if (boxColliderComp != null)
            {
                DestroyObject(boxColliderComp);
            }
            foreach (Transform child in objectToClear.transform)
            {
                RemoveComponentsForReplayMode(child.gameObject);
            }
        }
    }
    /// <summary>
    /// called by BaseRoom ReadyForConstruction.
    /// Changes color and offset
    /// </summary>
    public void ChangeColorAndOffsetToSelect()
    {
        // Tints the room green and raises its render priority offset from the deselected 10 to
        // 200, then reapplies it; this object must have a ComponentRenderPriorityOffset.
        ChangeRoomColor(greenColor);
        gameObject.GetComponent<ComponentRenderPriorityOffset>().offset = 200;
        gameObject.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
    }
    /// <summary>
    /// called by BaseRoom when not readyforcontruction
    /// changes color and offset
    /// </summary>
    public void ChangeColorAndOffsetToDeselect()
    {
        // Restores the white tint and the offset of 10.
        ChangeRoomColor(Color.white);
        gameObject.GetComponent<ComponentRenderPriorityOffset>().offset = 10;
        gameObject.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
    }

    public void MarkRoomRed()
    {
        // The select step runs first for its offset, and its green tint is then overwritten with
        // red; swapping the two calls would leave the room green.
        ChangeColorAndOffsetToSelect();
        ChangeRoomColor(redColor);
    }

    /// <summary>
    /// Tints every tk2dSprite under each direct child, skipping sprites whose object name contains
    /// "Notification" or "COLOR"; sprites on this object itself are not reached.
    /// </summary>
    private void ChangeRoomColor(Color color)
    {
        foreach (Transform child in transform)
        {
            tk2dSprite[] allSprites = child.GetComponentsInChildren<tk2dSprite>();

            if (allSprites == null || allSprites.Length == 0)
                continue;
            else
            {
                for (int i = 0; i < allSprites.Length; i++)
                {

                    if (allSprites[i].gameObject.name.Contains("Notification") || allSprites[i].gameObject.name.Contains("COLOR"))
                    { }
                    else
                    {
                        allSprites[i].color = color;
                    }
                        
                }
            }
        }
    }
    /// <summary>
    /// For each grid cell, gives every direct child that has a DecorControl or
    /// BaseDestructibleControl a ReplayRecorder with a new number from the replay manager, then
    /// registers it.
    /// </summary>
    public void AddReplayRecorderToObjects()
    {
        BaseRoom pBaseRoom = GetComponent<BaseRoom>();
        if (pBaseRoom != null)
        {
            // Cells are walked from the last index down, the same order AddReplayPlayerToObjects
            // uses, so both number the same objects in the same sequence.
            for (int i = pBaseRoom.RoomGrid.Length - 1; i >= 0; --i)
            {
                if (pBaseRoom.RoomGrid[i] == null)
                    continue;
                foreach (Transform child in pBaseRoom.RoomGrid[i].transform)
                {
                    if (child.GetComponent<DecorControl>() != null ||
                        child.GetComponent<BaseDestructibleControl>() != null)
                    {
                        ReplayRecorder pReplayRecorder = child.gameObject.AddComponent<ReplayRecorder>();
                        pReplayRecorder.Init(Singleton.ReplayManager.GetUniqueNumber());
                        Singleton.ReplayManager.RegisterRecorder(pReplayRecorder);                        
                    }
                }
            }
        }
    }
    /// <summary>
    /// Adds a ReplayPlayer to the same set of children in the same visiting order, and asks each
    /// one for its frames instead of registering it.
    /// </summary>
    public void AddReplayPlayerToObjects()
    {
        BaseRoom pBaseRoom = GetComponent<BaseRoom>();
        if (pBaseRoom != null)
        {
            for (int i = pBaseRoom.RoomGrid.Length - 1; i >= 0; --i)
            {
                if (pBaseRoom.RoomGrid[i] == null)
                    continue;
                foreach (Transform child in pBaseRoom.RoomGrid[i].transform)
                {
                    if (child.GetComponent<DecorControl>() != null ||
                        child.GetComponent<BaseDestructibleControl>() != null)
                    {
                        ReplayPlayer pPlayer = child.gameObject.AddComponent<ReplayPlayer>();
                        pPlayer.Init(Singleton.ReplayManager.GetUniqueNumber());
                        pPlayer.GetFramesToPlay();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a BaseFunctionalRoom, then looks one up; if the lookup returns a different, earlier
    /// one, its size and grid move to the new component and the old one is removed at once.
    /// </summary>
    public void ChangeToReplayPrefab()
    {
        BaseFunctionalRoom pFunctionalRoom = gameObject.AddComponent<BaseFunctionalRoom>();
        BaseFunctionalRoom pBaseRoom = GetComponent<BaseFunctionalRoom>();
        if (pBaseRoom != null && pBaseRoom != pFunctionalRoom)
        {
            pFunctionalRoom.RoomHeight = pBaseRoom.RoomHeight;
            pFunctionalRoom.RoomWidth = pBaseRoom.RoomWidth;
            // The grid array is shared by reference, not cloned.
            pFunctionalRoom.RoomGrid = pBaseRoom.RoomGrid;
            DestroyImmediate(pBaseRoom);
        }
    } 
    #endregion
}
