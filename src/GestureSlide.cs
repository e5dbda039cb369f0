using UnityEngine;

namespace Gestures.Slide
{
    public delegate void GestureSlideHandler(ref GestureSlideDesc slideDescription);

    /// <summary>
    /// Recognises slides of the pointer (mouse button 0, which is also the first touch): once a
    /// press has moved SLIDE_START_DISTANCE pixels it raises SLIDE_BEGAN, then SLIDE_MOVED for
    /// each frame it moves, and SLIDE_ENDED when released. InputHandler calls Update each frame.
    /// </summary>
    public class GestureSlide
    {
        public const float SLIDE_START_DISTANCE = 10.0f;

        public event GestureSlideHandler OnGestureSlide;

        private bool _bInputEnabled = true;
        private bool _bPressed;
        private bool _bSliding;
        private Vector2 _v2StartPosition;
        private Vector2 _v2LastPosition;
        private GameObject _selectedObject;

        public void EnableInput()
        {
            _bInputEnabled = true;
        }

        /// <summary>
        /// Drops a press in progress without raising SLIDE_ENDED.
        /// </summary>
        public void DisableInput()
        {
            _bInputEnabled = false;
            _bPressed = false;
            _bSliding = false;
            _selectedObject = null;
        }

        public void Update()
        {
            if (!_bInputEnabled)
            {
                return;
            }

            Vector2 position = Input.mousePosition;

            if (Input.GetMouseButton(0))
            {
                if (!_bPressed)
                {
                    _bPressed = true;
                    _bSliding = false;
                    _v2StartPosition = position;
                    _v2LastPosition = position;
                    _selectedObject = FindGestureObject(position);
                    return;
                }

                Vector2 delta = position - _v2LastPosition;
                if (!_bSliding)
                {
                    if ((position - _v2StartPosition).magnitude < SLIDE_START_DISTANCE)
                    {
                        return;
                    }
                    _bSliding = true;
                    Raise(SlidePhase.SLIDE_BEGAN, Vector2.zero);
                }

                if (delta != Vector2.zero)
                {
                    Raise(SlidePhase.SLIDE_MOVED, delta);
                }
                _v2LastPosition = position;
            }
            else if (_bPressed)
            {
                if (_bSliding)
                {
                    Raise(SlidePhase.SLIDE_ENDED, Vector2.zero);
                }
                _bPressed = false;
                _bSliding = false;
                _selectedObject = null;
            }
        }

        private void Raise(SlidePhase phase, Vector2 delta)
        {
            if (OnGestureSlide == null)
            {
                return;
            }

            GestureSlideDesc slideDescription = new GestureSlideDesc();
            slideDescription.slidePhase = phase;
            slideDescription.selectedObject = _selectedObject;
            slideDescription.screenPositionDelta = delta;
            OnGestureSlide(ref slideDescription);
        }

        /// <summary>
        /// The GUI object under the screen point, else the world object: one marked as a gesture
        /// collider if any, otherwise the first hit, or null.
        /// </summary>
        private static GameObject FindGestureObject(Vector2 screenPosition)
        {
            Camera camera = null;
            if (Singleton.CameraManager != null && Singleton.CameraManager.GUICamera != null)
            {
                camera = Singleton.CameraManager.GUICamera.GetComponent<Camera>();
            }
            if (camera == null)
            {
                return null;
            }

            Collider2D[] hits = Physics2D.OverlapPointAll(camera.ScreenToWorldPoint(screenPosition));
            // No GUI object there: a world object the game camera shows (the catapult's arm).
            if (hits.Length == 0 && Singleton.CameraManager.GameCamera != null)
            {
                hits = Physics2D.OverlapPointAll(Singleton.CameraManager.GameCamera.ScreenToWorldPosition(screenPosition));
            }
            foreach (Collider2D hit in hits)
            {
                GUIWidgetInput widgetInput = hit.gameObject.GetComponent<GUIWidgetInput>();
                if (widgetInput != null && widgetInput.gestureCollider)
                {
                    return hit.gameObject;
                }
            }
            return hits.Length > 0 ? hits[0].gameObject : null;
        }
    }
}
