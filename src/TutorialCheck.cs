using System;

/// <summary>
/// The server's answer to tutorialCheck (JSON): whether the player has already won the tutorial fight.
/// </summary>
[Serializable]
public class TutorialCheck
{
    public bool tutorialFinished;
}
