/// <summary>
/// Stylus device with no input: it never reports pending events and always returns the same default
/// state, HOVER_EXIT at the origin.
/// </summary>
public class StylusEmpty : IStylusDevice
{
    private StylusState empty = new StylusState();

    /* IStylusDevice */
    public void Initialize()
    {
    }

    /* IStylusDevice */
    public bool HasPendingEvent()
    {
        return false;
    }

    /* IStylusDevice */
    public StylusState GetStylusState()
    {
        return empty;
    }
    public void Update()
    {
    }
}
