// Stand-in for the SoundManager Pro plug-in's SoundDuckingSetting, so the game's code runs here.

/// <summary>Whether a sound effect lowers the music while it plays.</summary>
public enum SoundDuckingSetting
{
    DoNotDuck,
}
