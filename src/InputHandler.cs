using UnityEngine;

/// <summary>
/// Owns the game's input devices and recognisers: keyboard, device sensors, slide and tap
/// gestures, and the camera selector that turns the pointer into selections and drags. They are
/// created with the handler, so listeners can subscribe before Singleton initializes it. Update
/// runs the keyboard and gestures before the game logic; LateUpdate feeds the pointer to the
/// camera selector once the frame's objects have moved. DisableInput stops everything but the
/// keyboard until EnableInput.
/// </summary>
public class InputHandler : BaseSingletonObject
{
    private const int POINTER_BUTTON = 0;

    private KeyboardManager _keyboard = new KeyboardManager();
    private DeviceSensors _deviceSensors = new DeviceSensors();
    private CameraSelector _cameraSelector = new CameraSelector();
    private Gestures.Slide.GestureSlide _slideGesture = new Gestures.Slide.GestureSlide();
    private Gestures.Tap.GestureTap _tapGesture = new Gestures.Tap.GestureTap();

    private bool _inputEnabled = true;
    private bool _pointerDown = false;

    public KeyboardManager Keyboard
    {
        get { return _keyboard; }
    }

    public DeviceSensors DeviceSensors
    {
        get { return _deviceSensors; }
    }

    public CameraSelector CameraSelector
    {
        get { return _cameraSelector; }
    }

    public Gestures.Slide.GestureSlide SlideGesture
    {
        get { return _slideGesture; }
    }

    public Gestures.Tap.GestureTap TapGesture
    {
        get { return _tapGesture; }
    }

    /// <summary>
    /// The enabled state is left as callers set it: ApplicationStart may disable input before
    /// Singleton initializes the handler.
    /// </summary>
    protected override void DeinitInternal()
    {
        CancelPointer();

        base.DeinitInternal();
    }

    public void DisableInput()
    {
        _inputEnabled = false;
        _slideGesture.DisableInput();
        _tapGesture.DisableInput();

        CancelPointer();
    }

    public void EnableInput()
    {
        _inputEnabled = true;
        _slideGesture.EnableInput();
        _tapGesture.EnableInput();
    }

    public void Update()
    {
        _keyboard.Update();

        if (!_inputEnabled)
        {
            return;
        }

        _slideGesture.Update();
        _tapGesture.Update();
    }

    /// <summary>
    /// A press in progress is dropped, not released on whatever lies under the pointer.
    /// </summary>
    private void CancelPointer()
    {
        if (_pointerDown)
        {
            _cameraSelector.CancelSelection();
            _pointerDown = false;
        }
    }

    public void LateUpdate()
    {
        if (!_inputEnabled)
        {
            return;
        }

        Vector3 pointerPosition = Input.mousePosition;

        if (Input.GetMouseButtonDown(POINTER_BUTTON))
        {
            _pointerDown = true;
            _cameraSelector.PointerDown(pointerPosition);
        }
        else if (_pointerDown && Input.GetMouseButton(POINTER_BUTTON))
        {
            _cameraSelector.PointerMove(pointerPosition);
        }
        else if (_pointerDown)
        {
            _pointerDown = false;
            _cameraSelector.PointerUp(pointerPosition);
        }
    }
}
