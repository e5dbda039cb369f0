using UnityEngine;

/// <summary>
/// Holds a room tile to one neighbouring tile of the same room. The joint breaks when that tile is
/// gone or when the tile is hit with more force than BreakForce; the tile then reports the break to
/// its room.
/// </summary>
public class TileJoint : MonoBehaviour
{
    public BaseRoomTile connectedTile;

    [SerializeField]
    private float _breakForce = float.PositiveInfinity;
    private bool _bBroken = false;
    private bool _bConnected = false;

    public float BreakForce
    {
        get { return _breakForce; }
        set { _breakForce = value; }
    }

    /// <summary>
    /// Breaks the joint when force is above BreakForce.
    /// </summary>
    public void ApplyForce(float force)
    {
        if (force > _breakForce)
        {
            Break();
        }
    }

    private void Start()
    {
        _bConnected = connectedTile != null;
    }

    private void FixedUpdate()
    {
        // A destroyed neighbour compares equal to null; a joint that never had one does not break.
        if (!_bBroken && _bConnected && connectedTile == null)
        {
            Break();
        }
    }

    private void Break()
    {
        if (_bBroken)
        {
            return;
        }

        _bBroken = true;

        BaseRoomTile ownTile = GetComponent<BaseRoomTile>();
        if (ownTile != null)
        {
            ownTile.OnJointBreak(this);
        }
    }
}
