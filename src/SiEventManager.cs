/*
 * Delivers event objects to handlers keyed by the exact runtime type of the value.
 * RegisterEventHandler<V> wraps each typed handler in an object-taking closure and stores it in a
 * per-type linked list, and RaiseSiEvent calls every active entry of the raised type. A list
 * cannot change while it is being enumerated, so each raise pushes a lock for its type.
 * Registrations of that type made meanwhile are parked on the lock and merged when the outermost
 * raise of the type ends. Unregistering only deactivates an entry until Update unlinks it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SiEventManager : BaseSingletonObject
{
    /// <summary>
    /// active is cleared on unregister, so the entry is skipped by dispatch and by the duplicate
    /// check until Update unlinks it.
    /// </summary>
    class SiEventAnonymous
    {
        public SiEventHandler siEventHandler;
        public bool          active = true;

        public SiEventAnonymous(SiEventHandler siEventHandlerAnonymous)
        {
            siEventHandler = siEventHandlerAnonymous;
        }
    }

    public delegate void SiEventHandler< V >(V eventValue);
    private delegate void SiEventHandler(object eventValue);

    /// <summary>
    /// One lock per RaiseSiEvent in progress; listenersToAdd collects registrations of the raised
    /// type made while its list is being enumerated.
    /// </summary>
    class SiEventLock
    {
        public Type type               = null;
        public List< SiEventListenerToAdd > listenersToAdd = new List<SiEventListenerToAdd>();

        public SiEventLock(Type pType)
        {
            type = pType;
        }
    }

    /// <summary>
    /// Equality and hashing use only the caller's delegate, because every registration builds a new
    /// wrapper that never compares equal. Delegates for the same method on the same target are
    /// equal, so such a pair counts as one handler.
    /// </summary>
    class SiEventHandlerEntry
    {
        public SiEventHandlerEntry( Delegate weakRef, SiEventAnonymous anonymous)
        {
            WeakRef   = weakRef;
            Anonymous = anonymous;
        }

        public Delegate WeakRef { get; private set; }
        public SiEventAnonymous Anonymous { get; private set; }

        public override int GetHashCode()
        {
            return WeakRef.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if ((obj as SiEventHandlerEntry) == null) { return false; }

            SiEventHandlerEntry y = (SiEventHandlerEntry) obj;
            return object.Equals(WeakRef, y.WeakRef);
        }

        public static bool operator == (SiEventHandlerEntry a, SiEventHandlerEntry b)
        {
            if (object.ReferenceEquals(a, b)) { return true; }

            if ((object)a == null || (object)b == null) { return false; }

            return object.Equals(a.WeakRef, b.WeakRef);
        }

        public static bool operator != (SiEventHandlerEntry x, SiEventHandlerEntry y)
        {
            return !(x == y);
        }
    }

    class SiEventListenerToAdd
    {
        public Type typeKey;
        public Delegate weakRef;
        public SiEventAnonymous siEventAnonymous;
    }

    class SiEventToDelete
    {
        public LinkedList< SiEventHandlerEntry > list;
        public Delegate weakRef;
    }

    /// <summary>
    /// Null until InitInternal, so registering, unregistering or raising before Initialize throws.
    /// </summary>
    private Dictionary<Type, LinkedList< SiEventHandlerEntry > > _siEventHandlerCollection;
    /// <summary>
    /// Used as a stack, newest last; the constructor's null-typed lock matches no typeof(V) lookup.
    /// </summary>
    private List< SiEventLock > _siEventLockStack = new List< SiEventLock >();
    private List< SiEventListenerToAdd > _eventToAddList = new List<SiEventListenerToAdd>();
    private List< SiEventToDelete > _eventToDeleteList = new List<SiEventToDelete>();

    public SiEventManager()
    {
        _siEventLockStack.Add( new SiEventLock( null ) );
    }

    ~SiEventManager ()
    {
    }
    
    protected override void   InitInternal()
    {
        base.InitInternal();

        _siEventHandlerCollection = new Dictionary< Type, LinkedList< SiEventHandlerEntry > >();

        // This drops the seeded null-typed lock; both callers of GetTopLock handle the null it
        // returns for an empty stack.
        _siEventLockStack = new List< SiEventLock >();
        _eventToAddList   = new List< SiEventListenerToAdd >();
        _eventToDeleteList = new List< SiEventToDelete >();

        // Needs Singleton.ScenesManager to exist already. DeinitInternal removes this subscription
        // while Singleton.IsValid, so a repeated Initialize in that state does not subscribe
        // twice.
        Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;
    }

    protected override void   DeinitInternal ()
    {
        // Singleton.ScenesManager is null after Singleton's OnDisable, so it is read only while
        // Singleton.IsValid.
        if ( Singleton.IsValid )
        {
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
        }

        base.DeinitInternal();
    }

    /// <summary>
    /// At each level END, every handler, pending add and pending removal is dropped, so listeners
    /// must register again for the next level; other phases are ignored.
    /// </summary>
    private void OnLevelStaticManagers( ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase )
    {
        if ( phase == ScenesManager.LevelStatePhase.END )
        {
            _siEventLockStack.Clear();
            _siEventLockStack.Add( new SiEventLock( null ) );

            _siEventHandlerCollection.Clear();
            _eventToAddList.Clear();
            _eventToDeleteList.Clear();
        }
    }

    /// <summary>
    /// Searches newest first, so the result is the innermost running raise of typeKey, or null if
    /// that type is not being raised.
    /// </summary>
    private SiEventLock GetTopLock (Type typeKey)
    {
        for (int i=_siEventLockStack.Count-1; i >= 0; --i)
        {
            if (_siEventLockStack[i].type == typeKey)
            {
                return _siEventLockStack[i];
            }
        }

        return null;
    }

    /// <summary>
    /// A null eventValue throws at GetType. Keying by exact runtime type means a handler registered
    /// for a base class or interface does not receive values of derived types.
    /// </summary>
    public void RaiseSiEvent (object eventValue)
    {
        Type typeKey = eventValue.GetType ();
        SiEventLock newLock = new SiEventLock (typeKey);
        _siEventLockStack.Add (newLock);

        LinkedList<SiEventHandlerEntry> entries = null;

        if (_siEventHandlerCollection.TryGetValue (typeKey, out entries))
        {
            foreach ( SiEventHandlerEntry entry in entries )
            {
                // Entries unregistered earlier are skipped, even when a handler in this same
                // dispatch unregistered them.
                if (entry.Anonymous.active)
                {
                    entry.Anonymous.siEventHandler( eventValue );
                }
            }
        }

        // Popping first lets GetTopLock find an outer raise of the same type that is still
        // enumerating this list.
        _siEventLockStack.RemoveAt( _siEventLockStack.Count - 1 );

        if (newLock.listenersToAdd.Count > 0)
        {
            // Example: raising A makes a handler raise A again, and a handler of the inner raise
            // registers for A. That registration moves from the inner lock to the outer one here,
            // and it reaches the list when the outer raise ends.
            SiEventLock topLock = GetTopLock (typeKey);
            
            if (topLock != null)
            {
                // Add the newly created listener to the list to add to the top most lock
                topLock.listenersToAdd.AddRange (newLock.listenersToAdd);
            }
            else
            {
                // No raise of this type remains, so the list may change. Duplicates are checked
                // one at a time, including against entries added earlier in this loop.
                entries = _siEventHandlerCollection[typeKey];

                foreach ( SiEventListenerToAdd listenerToAdd in newLock.listenersToAdd )
                {
                    bool canBeAdded = CanHandlerBeAddedToListenerList( listenerToAdd.weakRef, entries );

                    SiEventHandlerEntry newEntry = new SiEventHandlerEntry (listenerToAdd.weakRef, listenerToAdd.siEventAnonymous);
                    if ( canBeAdded ) { entries.AddLast( newEntry ); }
                }
            }

            // Clear the listenersToAdd list
            newLock.listenersToAdd.Clear();
        }
    }

    /// <summary>
    /// Singleton calls this early in each frame, so entries unregistered in one frame are unlinked
    /// at the next Update, outside any dispatch.
    /// </summary>
    public void Update()
    {
        foreach ( SiEventToDelete eventToDelete in _eventToDeleteList)
        {
            UnregisterEventHandler( eventToDelete );
        }

        _eventToDeleteList.Clear();
    }

    /// <summary>
    /// Registering while V is being raised parks the handler on the innermost lock of V. Otherwise
    /// the handler is appended, unless an active entry with an equal delegate is already listed.
    /// </summary>
    public void RegisterEventHandler< V > ( SiEventHandler< V > siEventHandler )
    {
        SiEventHandler handlerLocal = delegate (object eventValuetToCast)
        {
            V eventValue = (V) eventValuetToCast;
            siEventHandler( eventValue );
        };
        
        Type typeKey = typeof(V);

        if ( !_siEventHandlerCollection.ContainsKey(typeKey) )
        {
            _siEventHandlerCollection.Add( typeKey, new LinkedList< SiEventHandlerEntry >() );
        }
        
        else
        {
            SiEventLock topLock = GetTopLock (typeKey);
            
            if (topLock != null)
            {
                SiEventListenerToAdd newToAdd = new SiEventListenerToAdd ();
                newToAdd.typeKey = typeKey;
                newToAdd.weakRef = siEventHandler;
                newToAdd.siEventAnonymous = new SiEventAnonymous (handlerLocal);

                topLock.listenersToAdd.Add (newToAdd);
                return;
            }
        }

        bool canBeAdded = CanHandlerBeAddedToListenerList( siEventHandler, _siEventHandlerCollection[typeKey] );

        SiEventHandlerEntry entry = new SiEventHandlerEntry (siEventHandler, new SiEventAnonymous( handlerLocal ) );
        if ( canBeAdded ) { _siEventHandlerCollection[typeKey].AddLast( entry ); }
    }

    /// <summary>
    /// Unlinks the first entry with an equal delegate. If the delegate was registered again before
    /// Update, the new entry was appended after the inactive one, so the old entry is the one
    /// removed.
    /// </summary>
    private void UnregisterEventHandler( SiEventToDelete eventToDelete )
    {
        SiEventHandlerEntry existingHandler = FindHandlerWithMatchingHashCodeInLinkedList( eventToDelete.weakRef,
                                                                                           eventToDelete.list );

        if ( existingHandler != null )
        {
            existingHandler.Anonymous.siEventHandler = null;
            eventToDelete.list.Remove( existingHandler );
        }
    }

    /// <summary>
    /// Only deactivates the entry and queues the unlink, so calling this from a handler leaves the
    /// enumerated list unchanged. Does nothing for a V that was never registered.
    /// </summary>
    public void UnregisterEventHandler< V > (SiEventHandler< V > siEventHandler)
    {
        Type typeKey = typeof(V);
        
        if ( _siEventHandlerCollection.ContainsKey(typeKey) )
        {
            SiEventToDelete eventToDelete = new SiEventToDelete();
            eventToDelete.weakRef = siEventHandler;
            eventToDelete.list = _siEventHandlerCollection[typeKey];

            SiEventHandlerEntry existingHandler = FindHandlerWithMatchingHashCodeInLinkedList( eventToDelete.weakRef,
                                                                                               eventToDelete.list );

            // Only the first equal entry is examined; if it is already inactive, its unlink is
            // already queued.
            if ( existingHandler != null && existingHandler.Anonymous.active )
            {
                existingHandler.Anonymous.active = false;

                _eventToDeleteList.Add( eventToDelete );
            }

            // Registrations of this delegate still parked on running raises of V are withdrawn, so
            // they never reach the list.
            foreach ( SiEventLock siEventLock in _siEventLockStack )
            {
                if (siEventLock.type != typeKey) { continue; }

                for (int i=0; i< siEventLock.listenersToAdd.Count; i++)
                {
                    if (object.Equals (siEventLock.listenersToAdd[i].weakRef, eventToDelete.weakRef))
                    {
                        siEventLock.listenersToAdd.RemoveAt(i);
                        // Stepping back keeps the element shifted into slot i from being skipped.
                        i--;
                    }
                }
            }

            for (int i=0; i< _eventToAddList.Count; i++)
            {
                if (_eventToAddList[i].typeKey == typeKey)
                {
                    if (object.Equals (_eventToAddList[i].weakRef, eventToDelete.weakRef))
                    {
                        _eventToAddList[i] = null;
                        _eventToAddList.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }

    private SiEventHandlerEntry FindHandlerWithMatchingHashCodeInLinkedList( Delegate weakRef,
                                                                             LinkedList< SiEventHandlerEntry > listOfHandlerEntries )
    {
        foreach ( var e in listOfHandlerEntries )
        {
            if ( object.Equals( weakRef, e.WeakRef ) )
            {
                return e;
            }
        }
        return null;
    }

    /// <summary>
    /// True when no active entry with an equal delegate is in the list.
    /// </summary>
    private bool CanHandlerBeAddedToListenerList( Delegate weakRef, LinkedList< SiEventHandlerEntry > listOfHandlerEntries )
    {
        // Inactive entries are ignored, so a handler unregistered this frame can be registered
        // again before Update unlinks the old entry.
        foreach ( var e in listOfHandlerEntries )
        {
            if ( e.Anonymous.active && object.Equals( weakRef, e.WeakRef ) ) { return false; }
        }
        return true;
    }
}
