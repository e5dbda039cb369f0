/// <summary>
/// Направления сортировки
/// </summary>
public class Sorting
{
    /// <summary>
    /// The field a listing is sorted by.
    /// </summary>
    public enum Type
    {
        PLAYS,
        COMMENTS,
        LIKES,
        NAME,
        DATE,
    }
    /// <summary>
    /// The direction applied to the chosen Type.
    /// </summary>
    public enum Order
    {
        ASCENDING,
        DESCENDING
    }
}
