/*
 * Common battle behaviour for rooms. Initialize sets every tile's health and joint strength and
 * totals the room's health. FixedUpdate forwards to FixedUpdateBattle only while the room is live
 * and the battle runs, and OnRoomDamage accumulates damage per hit. Breaking enough inner joints,
 * or a direct TerminateRoom call, destroys the room once and raises a DESTROYED event through the
 * event manager.
 */
using UnityEngine;
using static DataManager;

public class BaseRoomBattle : BaseFunctionalRoom
{
    protected bool _bIsActive = true;
    protected int _iInnerJointsBroken;
    /// <summary>
    /// Sum of the max HP of all non-null tiles; the storage and production subclasses derive their
    /// loot fraction from it.
    /// </summary>
    protected float _fMaxRoomHealth = 0f;
    protected float _fDamageDealed = 0f;

    protected bool _bDestroyed = false;

    public float RoomTilesDurability = 100f;
    public float RoomTilesJointBreakForce = 200f;
    public float RoomTilesDurabilityLevelMultiplier = 1f;

    // Use this for room initialization
    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        foreach (GameObject t in RoomGrid)
        {
            if (t != null)
            {
                t.GetComponent<TileJoint>().BreakForce = RoomTilesJointBreakForce;
                BaseRoomTile roomTile = t.GetComponent<BaseRoomTile>();
                // Every tile gets the level's hitpoints value before its HP is reset.
                roomTile.MaxHealthPoints = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel).hitpoints;
                roomTile.ResetHP();
                roomTile.SetOwner(this);

                _fMaxRoomHealth += roomTile.GetMaxHP();
            }
        }
    }

    void FixedUpdate()
    {
        if (_bIsActive && (!_bDestroyed) && !_isUnderConstruction && Singleton.BattleManager.isBattleInProgress())
        {
            FixedUpdateBattle();
        }
    }

    protected virtual void FixedUpdateBattle()
    {
    }

    public virtual void OnRoomDamage(float damage)
    {
        // Negative damage is ignored; zero still passes.
        if( damage < 0f )
        {
            return;
        }

        _fDamageDealed += damage;
    }

    public void TerminateRoom()
    {
        // Guarded so termination happens once; the flag is set afterwards, so overrides still see
        // the room as not destroyed.
        if (!_bDestroyed)
        {
            TerminateRoomInternal();
            _bDestroyed = true;
        }
    }

    protected virtual void TerminateRoomInternal()
    {
        RoomBatlleEvent eventDesc = new RoomBatlleEvent(RoomBatlleEvent.RoomBattleEventType.DESTROYED, this, _roomType);
        Singleton.SiEventManager.RaiseSiEvent(eventDesc);        
    }

    public void OnInnerJointBreak(BaseRoomTile tileDetached)
    {
        // A room breaks once as many inner joints as its shorter side have snapped: a 3 by 5 room
        // is terminated on the third break.
        int minSize = Mathf.Min(RoomWidth, RoomHeight);
        _iInnerJointsBroken++;

        // Flag the room as ToDestroy
        if (_iInnerJointsBroken >= minSize)
        {                 
            TerminateRoom();
        }                
    }

    public void DisableRoom()
    {
        _bIsActive = false;
    }
    public void ActivateRoom()
    {
        _bIsActive = true;
    }

    public bool IsRoomActive()
    {
        // A destroyed room reports inactive, whatever _bIsActive says.
        if (_bDestroyed)
        {
            return false;
        }

        return _bIsActive;
    }

    public struct RoomBatlleEvent
    {
        public enum RoomBattleEventType
        {
            DESTROYED,
        }

        public BaseRoom room;
        public CastleDataManager.CastleData.RoomType roomType;
        public RoomBattleEventType roomEventType;        

        public RoomBatlleEvent(RoomBattleEventType eventType, BaseRoom callingRoom, CastleDataManager.CastleData.RoomType type)
        {
            this.roomEventType = eventType;
            this.room = callingRoom;
            this.roomType = type;          
        }
    }
}
