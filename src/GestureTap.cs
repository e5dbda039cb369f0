using UnityEngine;

namespace Gestures.Tap
{
    public delegate void TapHandler(ref TapDescription tapDescription);

    /// <summary>
    /// Recognises taps of the pointer (mouse button 0, which is also the first touch): a press
    /// released less than TAP_MAX_DISTANCE pixels from where it started. InputHandler calls
    /// Update each frame.
    /// </summary>
    public class GestureTap
    {
        public const float TAP_MAX_DISTANCE = 10.0f;

        public event TapHandler OnTapGesture;

        private bool _bInputEnabled = true;
        private bool _bPressed;
        private Vector2 _v2StartPosition;

        public void EnableInput()
        {
            _bInputEnabled = true;
        }

        /// <summary>
        /// Drops a press in progress, so its release is no tap.
        /// </summary>
        public void DisableInput()
        {
            _bInputEnabled = false;
            _bPressed = false;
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
                    _v2StartPosition = position;
                }
            }
            else if (_bPressed)
            {
                _bPressed = false;
                if ((position - _v2StartPosition).magnitude < TAP_MAX_DISTANCE && OnTapGesture != null)
                {
                    TapDescription tapDescription = new TapDescription();
                    OnTapGesture(ref tapDescription);
                }
            }
        }
    }
}
