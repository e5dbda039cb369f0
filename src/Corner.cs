/// <summary>
/// Names the four screen corners; __COUNT equals 4, the number of corners.
/// </summary>
public class Corner {
    public enum Position {
        TOP_LEFT = 0,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        __COUNT,
    }
}
