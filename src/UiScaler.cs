/*
 * Scales this object's x and y to follow the game camera's zoom. The scale combines the ratio
 * between the game and GUI cameras' ortho sizes with a curve sampled at the game camera's
 * normalized zoom. Start subscribes UpdateScale to the game camera's ortho-change event, so the
 * scale is recomputed whenever the zoom changes, and turning Enabled off resets the scale to one.
 */
using UnityEngine;

public class UIScaler : MonoBehaviour
{
    public enum ScalerCameraComparisonMode
    {
        GUI_TO_GAME_CAMERA_PROPORTION,
        GAME_TO_GUI_CAMERA_PROPORTION
    }

    public AnimationCurve scaleMultiplierCurve;
    public ScalerCameraComparisonMode comparisonMode = ScalerCameraComparisonMode.GAME_TO_GUI_CAMERA_PROPORTION;
    public float curveScaleMultiplier = 1.0f;

    private bool _bEnabled = true;

	void Start ()
    {
        if (Singleton.CameraManager.GameCamera == null || Singleton.CameraManager.GUICamera == null)
            Singleton.CameraManager.RefreshCameraReferences();
          
        if (Singleton.CameraManager.GameCamera != null && Singleton.CameraManager.GUICamera != null)
        {
            Singleton.CameraManager.GameCamera.onCameraOrthoChange += OnCameraOrthoChange;
            UpdateScale();
        }
	}

    public bool Enabled 
    { 
        get
        {
            return _bEnabled;
        } 
        set
        {
            _bEnabled = value; 

            // The reset happens before UpdateScale, which returns early while disabled, so the
            // object stays at unit scale until Enabled is set again.
            if (!_bEnabled)
            {
                transform.localScale = Vector3.one;
            } 

            UpdateScale();
        }
    }

    void OnDestroy()
    {
        if (Singleton.IsValid && Singleton.CameraManager.GameCamera != null)
        {
            Singleton.CameraManager.GameCamera.onCameraOrthoChange -= OnCameraOrthoChange;
        }
    }

    void OnCameraOrthoChange()
    { 
        UpdateScale();
    }

    void UpdateScale()
    {
        if (!Enabled)
            return;

        if (Singleton.CameraManager.GameCamera == null || Singleton.CameraManager.GUICamera == null)
            return;

        BaseCamera cam = Singleton.CameraManager.GameCamera;
        // Gives 0 at the minimum ortho size and 1 at the maximum: with min 5, max 15 and current
        // 10 this is 0.5.
        float normCurrOrtho = (cam.GetCurrentOrthoSize() - cam.GetMinOrthoSize()) / (cam.GetMaxOrthoSize() - cam.GetMinOrthoSize());
        float lerpVal = scaleMultiplierCurve.Evaluate(normCurrOrtho);
        
        float propScaleMultiplier = 1.0f; // cannot be 0
        if (comparisonMode == ScalerCameraComparisonMode.GAME_TO_GUI_CAMERA_PROPORTION)
        {
            propScaleMultiplier = Singleton.CameraManager.GameCamera.GetCurrentOrthoSize() / Singleton.CameraManager.GUICamera.GetCurrentOrthoSize();
        }
        else if (comparisonMode == ScalerCameraComparisonMode.GUI_TO_GAME_CAMERA_PROPORTION)
        {
            propScaleMultiplier = Singleton.CameraManager.GUICamera.GetCurrentOrthoSize() / Singleton.CameraManager.GameCamera.GetCurrentOrthoSize();
        }

        // Continuing the example, GAME_TO_GUI with a GUI ortho size of 5 gives 10/5 = 2. A curve
        // value of 0.8 and a multiplier of 1 then yield a scale of (1.6, 1.6, 1), and z always
        // stays 1.
        propScaleMultiplier *= lerpVal * curveScaleMultiplier;
        
        gameObject.transform.localScale = new Vector3(propScaleMultiplier, propScaleMultiplier, 1.0f);
    }
}
