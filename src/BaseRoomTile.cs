using UnityEngine;

/// <summary>
/// One grid cell of a room: a destructible piece holding the cell's sprite (RoomTile) and the border
/// pieces cut off it. In battle it reports damage and broken joints to its room, and the castle
/// links it to the tiles around it.
/// </summary>
public class BaseRoomTile : BaseDestructibleControl
{
    public GameObject RoomTile;
    public GameObject northEastBorderTiles;
    public GameObject northWestBorderTiles;
    public GameObject southEastBorderTiles;
    public GameObject southWestBorderTiles;

    public bool CanHaveNeighbourToNorth = true;
    public bool CanHaveNeighbourToSouth = true;
    public bool CanHaveNeighbourToEast = true;
    public bool CanHaveNeighbourToWest = true;

    [HideInInspector]
    public BaseRoomTile neighbourTileNorth;
    [HideInInspector]
    public BaseRoomTile neighbourTileSouth;
    [HideInInspector]
    public BaseRoomTile neighbourTileEast;
    [HideInInspector]
    public BaseRoomTile neighbourTileWest;

    private BaseRoomBattle _owner;

    public void SetOwner(BaseRoomBattle owner)
    {
        _owner = owner;
    }

    public float GetMaxHP()
    {
        return MaxHealthPoints;
    }

    public void ResetHP()
    {
        _fHealthPoints = MaxHealthPoints;
    }

    /// <summary>
    /// Lets the tile fall: it stops being held in place by the kinematic body.
    /// </summary>
    public void TurnOnPhysics()
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.isKinematic = false;
        }
    }

    /// <summary>
    /// Called by a TileJoint of this tile when it breaks.
    /// </summary>
    public void OnJointBreak(TileJoint joint)
    {
        if (_owner != null)
        {
            _owner.OnInnerJointBreak(this);
        }
    }

    /// <summary>
    /// The room counts the damage, and a hit harder than a joint's break force breaks that joint.
    /// </summary>
    protected override void OnDestructibleCollisionFromBase(float damage, Vector3 force)
    {
        if (_owner != null)
        {
            _owner.OnRoomDamage(damage);
        }

        // A collision passes no force: the impact it deals as damage is what strains the joints then.
        float forceMagnitude = force == Vector3.zero ? damage : force.magnitude;
        foreach (TileJoint joint in gameObject.GetComponents<TileJoint>())
        {
            joint.ApplyForce(forceMagnitude);
        }

        base.OnDestructibleCollisionFromBase(damage, force);
    }
}
