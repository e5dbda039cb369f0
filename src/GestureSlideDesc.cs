using UnityEngine;

namespace Gestures.Slide
{
    /// <summary>
    /// One slide event: its phase, the object the slide started on, and the pointer's movement in
    /// screen pixels since the previous event.
    /// </summary>
    public struct GestureSlideDesc
    {
        public SlidePhase slidePhase;
        public GameObject selectedObject;
        public Vector2 screenPositionDelta;
    }
}
