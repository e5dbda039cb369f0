/*
 * Scales this object in proportion to the orthographic size of its layer's camera, falling back to
 * Camera.main. The scale is measured against the size and scale captured at Start. The object
 * rescales on every OnLevelStaticManagers event, in any phase.
 */
using UnityEngine;

public class DebugBarScaler : MonoBehaviour
{
    private Vector3 _startingScale;
    private Camera _camera = null;

    private float _startingOrtho;
	
    //------------------------------------------------------------------------

    void Start()
    {
        DontDestroyOnLoad(gameObject);

        FindCameraForMyLayer();
        // Captured once; every later scale is measured against this size and the starting scale.
        _startingOrtho = _camera.orthographicSize;
        _startingScale = transform.localScale;

        Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;

        UpdateScale();
    }

    //------------------------------------------------------------------------
    void OnDestroy()
    {
        if (Singleton.IsValid) {
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
        }
    }

    //------------------------------------------------------------------------
    void OnLevelStaticManagers(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        // Looks the camera up again on each event, so a different camera after a scene change is
        // used.
        FindCameraForMyLayer();
        UpdateScale();
    }

    //------------------------------------------------------------------------
    private void FindCameraForMyLayer()
    {
        // determine camera for our layer
        _camera = Usefull.LayerUtils.GetLayerCamera(Usefull.LayerUtils.LayerIndexToMask(gameObject.layer));
        if (_camera == null)
        {
            // we are not using layers, use the main camera
            Debug.LogWarning("F: " + Time.frameCount + " Cannot find camera for my layer! Using main camera");
            _camera = Camera.main;
        }
    }

    private void UpdateScale()
    {
        // For example, a starting scale of (2,2,1) at size 5 with the camera now at 10 gives
        // (4,4,2), and z is then forced to 1.
        Vector3 v = _startingScale * _camera.orthographicSize / _startingOrtho;
        v.z = 1.0f;
        transform.localScale = v;
    }


}
