/// <summary>
/// A source of stylus hover events (Android hover plugin, mouse simulation, or none).
/// </summary>
public interface IStylusDevice
{
    void Initialize();
    bool HasPendingEvent();
    StylusState GetStylusState();
    void Update();
}
