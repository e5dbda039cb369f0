/// <summary>
/// Platform wrapper, used to choose valid Stylus implementation on
/// target platfrom and hides these implementations behind generic stylus state
/// </summary>
public class StylusAdapter : IStylusDevice
{
    private IStylusDevice device;

    public StylusAdapter()
    {
        // The Android implementation is always chosen. On other platforms its Initialize returns
        // early.
        device = new StylusAndroidHover();
    }

    /* IStylusDevice */
    public void                         Initialize()
    {
        device.Initialize();
    }

    /* IStylusDevice */
    public bool HasPendingEvent()
    {
        return device.HasPendingEvent();
    }

    /* IStylusDevice */
    public StylusState                  GetStylusState()
    {
        return device.GetStylusState();
    }

    /* IStylusDevice */
    public void                         Update()
    {
        device.Update();
    }
}
