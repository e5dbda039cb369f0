// Stand-in for the IronSource ads plug-in's IronSourceError, so the game's code runs here.

/// <summary>An ad network error: code and description.</summary>
public class IronSourceError
{
    private readonly int _code;
    private readonly string _description;

    internal IronSourceError(int code, string description)
    {
        _code = code;
        _description = description;
    }

    public int getCode()
    {
        return _code;
    }

    public string getDescription()
    {
        return _description;
    }
}
