/// <summary>
/// What a stylus hovering over the screen did: came into range, moved, or left.
/// </summary>
public enum StylusAction
{
    HOVER_ENTER,
    HOVER_MOVE,
    HOVER_EXIT
}
