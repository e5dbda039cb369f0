/*
 * Keeps SoundManager's mute state in step with the flags held by DataManager.TemporaryManager:
 * InitInternal applies the saved flags, each Mute method flips one flag, applies it and saves at
 * once, and the ads helper mutes around an ad.
 */
using UnityEngine;

public class SoundsManager : BaseSingletonObject
{
    public SoundsManager ()
    {
    }

    ~SoundsManager ()
    {
    }

    /// <summary>
    /// Reads through Singleton.DataManager, so DataManager must be initialized first.
    /// </summary>
    protected override void    InitInternal()
    {
        base.InitInternal();
        SoundManager.MuteMusic( Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted() );
        SoundManager.MuteSFX( Singleton.DataManager.TemporaryManager.Viewer.IsSFXMuted () );
    }

    protected override void    DeinitInternal()
    {
        base.DeinitInternal();
    }

    public void MuteMusic ()
    {
        Singleton.DataManager.TemporaryManager.Writer.SetMusicMuted(!Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted());
        SoundManager.MuteMusic (Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted ());
        Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
    }

    public void MuteSFX ()
    {
        Singleton.DataManager.TemporaryManager.Writer.SetSFXMuted(!Singleton.DataManager.TemporaryManager.Viewer.IsSFXMuted());
        SoundManager.MuteSFX (Singleton.DataManager.TemporaryManager.Viewer.IsSFXMuted ());
        Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
    }
    /// <summary>
    /// Channels the player already muted are left alone, so a later false call does not unmute
    /// them. For example, with music muted by the player, only SFX is muted for the ad and restored
    /// afterwards.
    /// </summary>
    public void MuteAllSoundsForAds(bool mute)
    {
        if (Singleton.DataManager.TemporaryManager.Viewer.IsSFXMuted() != true)
        {
            SoundManager.MuteSFX (mute);
        }
        if (Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted() != true)
        {
            SoundManager.MuteMusic (mute);
        }
    }
}
