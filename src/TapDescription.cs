namespace Gestures.Tap
{
    /// <summary>
    /// One tap (a press released without sliding); handlers only need to know that it happened.
    /// </summary>
    public struct TapDescription
    {
    }
}
