// Stand-in for the SoundManager Pro plug-in's SoundConnection, so the game's code runs here.

/// <summary>The music that goes with one level (scene), by the level's name.</summary>
public class SoundConnection
{
    internal SoundConnection(string level)
    {
        Level = level;
    }

    internal string Level { get; private set; }
}
