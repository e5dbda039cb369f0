using UnityEngine;

/// <summary>
/// Turns the pointer that InputHandler feeds it into presses, clicks and drags of the objects under
/// it. The object is looked for through the GUI camera first, then the game camera, among objects
/// with a GUIWidgetInput; listeners (GUIWidgetInput) get OnObjectSelected and OnDragDrop.
/// </summary>
public class CameraSelector
{
    public class SelectedDesc
    {
        public enum State
        {
            PRESSED,
            FOCUS_LOST,
            CANCELED,
            RELEASED
        }

        public GameObject gameObject;
        public State state;
        public Vector3 v3TapPositionScreen;
        public Vector3 v3TapPositionWorld;
    }

    public class DragDropDesc
    {
        public enum State
        {
            START,
            DRAG,
            DROP,
            CANCEL
        }

        public GameObject dragObject;
        public State state;
        public Vector3 screenPosition;
        public Vector3 dragPositionWorld;
        public Vector3 dragDeltaPositionWorld;
        /// <summary>
        /// Where the object goes so the point it was grabbed by stays under the pointer.
        /// </summary>
        public Vector3 objectDragPointPositionWithOffset;
    }

    public delegate void OnObjectSelectedHandler(SelectedDesc selectedDesc);
    public delegate void OnDragDropHandler(DragDropDesc dragDropDesc);

    public event OnObjectSelectedHandler OnObjectSelected = delegate { };
    public event OnDragDropHandler OnDragDrop = delegate { };

    /// <summary>
    /// Pointer travel in pixels after which a press becomes a drag.
    /// </summary>
    private const float DRAG_THRESHOLD_PIXELS = 10f;
    /// <summary>
    /// Radius in world units of the circle tested under the pointer.
    /// </summary>
    private const float PICK_RADIUS = 0.01f;

    private GameObject _pressedObject;
    private BaseCamera _pressedCamera;
    private Vector3 _v3PressScreen;
    private Vector3 _v3LastWorld;
    private Vector3 _v3GrabOffset;
    private bool _bDragging;

    public void PointerDown(Vector3 screenPosition)
    {
        CancelSelection();

        BaseCamera camera;
        GameObject picked = PickObject(screenPosition, out camera);
        if (picked == null)
        {
            return;
        }

        _pressedObject = picked;
        _pressedCamera = camera;
        _v3PressScreen = screenPosition;
        _v3LastWorld = ScreenToWorld(screenPosition, picked.transform.position.z);
        _v3GrabOffset = picked.transform.position - _v3LastWorld;
        _bDragging = false;

        RaiseSelected(SelectedDesc.State.PRESSED, screenPosition);
    }

    public void PointerMove(Vector3 screenPosition)
    {
        if (_pressedObject == null)
        {
            return;
        }

        if (!_bDragging)
        {
            Vector3 travel = screenPosition - _v3PressScreen;
            travel.z = 0f;
            if (travel.magnitude < DRAG_THRESHOLD_PIXELS)
            {
                return;
            }

            // A press that turns into a drag is not a click.
            RaiseSelected(SelectedDesc.State.FOCUS_LOST, screenPosition);
            _bDragging = true;
            RaiseDragDrop(DragDropDesc.State.START, screenPosition);
            return;
        }

        RaiseDragDrop(DragDropDesc.State.DRAG, screenPosition);
    }

    public void PointerUp(Vector3 screenPosition)
    {
        if (_pressedObject == null)
        {
            return;
        }

        if (_bDragging)
        {
            RaiseDragDrop(DragDropDesc.State.DROP, screenPosition);
        }
        else
        {
            BaseCamera camera;
            bool bStillOver = PickObject(screenPosition, out camera) == _pressedObject;
            RaiseSelected(bStillOver ? SelectedDesc.State.RELEASED : SelectedDesc.State.CANCELED, screenPosition);
        }

        Reset();
    }

    /// <summary>
    /// Ends a press or drag in progress without a click or a drop.
    /// </summary>
    public void CancelSelection()
    {
        if (_pressedObject != null)
        {
            if (_bDragging)
            {
                RaiseDragDrop(DragDropDesc.State.CANCEL, _v3PressScreen);
            }
            else
            {
                RaiseSelected(SelectedDesc.State.CANCELED, _v3PressScreen);
            }
        }

        Reset();
    }

    private void Reset()
    {
        _pressedObject = null;
        _pressedCamera = null;
        _bDragging = false;
    }

    private void RaiseSelected(SelectedDesc.State state, Vector3 screenPosition)
    {
        SelectedDesc desc = new SelectedDesc();
        desc.gameObject = _pressedObject;
        desc.state = state;
        desc.v3TapPositionScreen = screenPosition;
        desc.v3TapPositionWorld = ScreenToWorld(screenPosition, _pressedObject.transform.position.z);
        OnObjectSelected(desc);
    }

    private void RaiseDragDrop(DragDropDesc.State state, Vector3 screenPosition)
    {
        Vector3 world = ScreenToWorld(screenPosition, _v3LastWorld.z);

        DragDropDesc desc = new DragDropDesc();
        desc.dragObject = _pressedObject;
        desc.state = state;
        desc.screenPosition = screenPosition;
        desc.dragPositionWorld = world;
        desc.dragDeltaPositionWorld = world - _v3LastWorld;
        desc.objectDragPointPositionWithOffset = world + _v3GrabOffset;

        _v3LastWorld = world;
        OnDragDrop(desc);
    }

    private Vector3 ScreenToWorld(Vector3 screenPosition, float z)
    {
        if (_pressedCamera == null)
        {
            return new Vector3(screenPosition.x, screenPosition.y, z);
        }

        Vector2 world = _pressedCamera.ScreenToWorldPosition(screenPosition);
        return new Vector3(world.x, world.y, z);
    }

    /// <summary>
    /// The nearest object with a GUIWidgetInput under the screen point (the smallest z, as objects
    /// drawn on top are moved toward the camera) among those the camera draws, GUI camera first.
    /// </summary>
    private GameObject PickObject(Vector3 screenPosition, out BaseCamera camera)
    {
        camera = null;
        if (!Singleton.IsValid || Singleton.CameraManager == null)
        {
            return null;
        }

        BaseCamera[] cameras = { Singleton.CameraManager.GUICamera, Singleton.CameraManager.GameCamera };
        foreach (BaseCamera candidateCamera in cameras)
        {
            if (candidateCamera == null)
            {
                continue;
            }

            Vector2 world = candidateCamera.ScreenToWorldPosition(screenPosition);
            int cullingMask = candidateCamera.GetCullingMask();
            GameObject nearest = null;
            foreach (RaycastHit2D hit in Physics2D.CircleCastAll(world, PICK_RADIUS, Vector2.zero))
            {
                if (hit.transform == null)
                {
                    continue;
                }

                GameObject hitObject = hit.transform.gameObject;
                GUIWidgetInput widget = hitObject.GetComponent<GUIWidgetInput>();
                // Only objects this camera draws can be under the pointer through it.
                if (widget == null || !hitObject.activeInHierarchy || (cullingMask & (1 << hitObject.layer)) == 0)
                {
                    continue;
                }

                if (nearest == null || hitObject.transform.position.z < nearest.transform.position.z)
                {
                    nearest = hitObject;
                }
            }

            if (nearest != null)
            {
                camera = candidateCamera;
                return nearest;
            }
        }

        return null;
    }
}
