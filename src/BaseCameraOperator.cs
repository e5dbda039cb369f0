using UnityEngine;

/// <summary>
/// Shared part of the scene camera operators: gives the scene's game camera its zoom limits and
/// world bounds, pans it with the slide gesture unless input is blocked, and tells whether a world
/// point is on screen.
/// </summary>
public class BaseCameraOperator : MonoBehaviour
{
    public float minOrthoSize = 5f;
    public float maxOrthoSize = 15.36f;
    public Vector2 worldBoundsMin = new Vector2(-40f, -10f);
    public Vector2 worldBoundsMax = new Vector2(80f, 40f);

    protected BaseCamera _gameCamera;
    protected BaseCamera _guiCamera;

    private bool _bInputBlocked = false;
    private bool _bBoundsPending = false;
    private bool _bSubscribed = false;

    public void Initialize(BaseCamera gameCamera, BaseCamera guiCamera)
    {
        _gameCamera = gameCamera;
        _guiCamera = guiCamera;
        _bInputBlocked = false;
        // The camera sets up its own state in Start, which may still be to come; the limits are
        // applied on the next Update, after it.
        _bBoundsPending = true;

        if (!_bSubscribed)
        {
            Singleton.InputHandler.SlideGesture.OnGestureSlide += OnGestureSlide;
            _bSubscribed = true;
        }
    }

    public void BlockCameraInput(bool block)
    {
        _bInputBlocked = block;
    }

    public bool IsWorldPointVisibleOnScreen(Vector3 worldPoint)
    {
        if (_gameCamera == null)
        {
            return false;
        }

        Vector2 screenPoint = _gameCamera.WorldToScreenPosition(worldPoint);
        return screenPoint.x >= 0f && screenPoint.x <= _gameCamera.GetPixelWidth()
            && screenPoint.y >= 0f && screenPoint.y <= _gameCamera.GetPixelHeight();
    }

    protected virtual void Update()
    {
        if (_bBoundsPending && _gameCamera != null)
        {
            _bBoundsPending = false;
            _gameCamera.ResetCameraState(minOrthoSize, maxOrthoSize, worldBoundsMin, worldBoundsMax);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_bSubscribed && Singleton.IsValid)
        {
            Singleton.InputHandler.SlideGesture.OnGestureSlide -= OnGestureSlide;
        }
        _bSubscribed = false;
    }

    /// <summary>
    /// The camera follows the finger: a slide of one screen height moves it by the visible world
    /// height. Slides on widgets that block gestures are theirs.
    /// </summary>
    private void OnGestureSlide(ref Gestures.Slide.GestureSlideDesc slideDesc)
    {
        if (_bInputBlocked || _gameCamera == null)
        {
            return;
        }

        if (slideDesc.selectedObject != null)
        {
            GUIWidgetInput widget = slideDesc.selectedObject.GetComponent<GUIWidgetInput>();
            if (widget != null && widget.blockGestures)
            {
                return;
            }
        }

        if (_gameCamera.GetPixelHeight() <= 0f)
        {
            return;
        }

        Vector2 screenDelta = slideDesc.screenPositionDelta;
        float worldPerPixel = 2f * _gameCamera.GetCurrentOrthoSize() / _gameCamera.GetPixelHeight();
        _gameCamera.Move(-screenDelta * worldPerPixel, BaseCamera.ECameraCurve.CURVE_LINEAR, 0f);
    }
}
