namespace Gestures.Slide
{
    /// <summary>
    /// Stage of a slide: the finger has moved past the start distance, keeps moving, or is lifted.
    /// </summary>
    public enum SlidePhase
    {
        SLIDE_BEGAN,
        SLIDE_MOVED,
        SLIDE_ENDED
    }
}
