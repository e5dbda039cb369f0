/*
 * Finds the scene's SharedSceneContainer component and exposes it together with debug flags. Init
 * subscribes to scene-load events, and each BEGIN phase searches for an object named
 * "SharedSceneContainer". Once the component is found, the manager marks itself initialized and
 * unsubscribes, so later scene loads keep the first container found.
 */
using UnityEngine;

public class SharedSceneManager : BaseSingletonObject
{
    // constructors

    public SharedSceneManager()
    {
    }

    ~SharedSceneManager()
    {
    }


    //////////////////////////////////////////////
    // BASE SINGLETON FUNCTIONS
    //////////////////////////////////////////////

    // init/deinit

    protected override void InitInternal()
    {
        base.InitInternal();
        
        // Stays subscribed until some scene's BEGIN phase yields a container.
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
        debugValues = new DebugValues();
    }

    protected override void DeinitInternal()
    {
        // Skips unsubscribing when the singleton is no longer valid.
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
        }

        sharedSceneContainer = null;
        debugValues = null;

        base.DeinitInternal();
    }
    

    //////////////////////////////////////////////
    // SYSTPEM FUNCTIONS
    //////////////////////////////////////////////
    
    // variables

    public class DebugValues
    {
        public bool debugText = false;
    }

    public DebugValues debugValues;

    public SharedSceneContainer sharedSceneContainer;
    
    // functions

    private void OnSceneLoad(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
    {
        if (phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            var sharedSceneContainerParent = GameObject.Find("SharedSceneContainer");
            if (sharedSceneContainerParent != null)
            {
                sharedSceneContainer = sharedSceneContainerParent.GetComponent<SharedSceneContainer>();
            }
            // Checked outside the find block, so a container found earlier still counts when no
            // object is found now.
            if (sharedSceneContainer != null)
            {
                _bInitialized = true;
                // Unsubscribing here means later scene loads never replace the container.
                Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
            }
        }
    }
    
    public bool IsInitialized()
    {
        return _bInitialized;
    }

    private bool _bInitialized = false;
    
    public void Update()
    {
    }
}
