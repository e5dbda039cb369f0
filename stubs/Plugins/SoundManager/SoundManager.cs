// Stand-in for the SoundManager Pro plug-in's SoundManager, so the game's code runs here.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays no sound. It keeps whether music and sound effects are muted, which level's music
/// connection plays, and an AudioSource (with its clip, loop, volume and pitch) for each sound
/// effect started, until it ends or is stopped. Clips load by name through Resources.
/// </summary>
public static class SoundManager
{
    public delegate void SongCallBack();

    private sealed class SfxPlay
    {
        public AudioSource Source;
        public string CappedId;
        public SongCallBack OnEnd;
    }

    private static bool _musicMuted;
    private static bool _sfxMuted;
    private static SoundConnection _currentConnection;
    private static GameObject _host;
    private static readonly List<SfxPlay> _playing = new List<SfxPlay>();
    private static readonly Dictionary<string, SoundConnection> _connections = new Dictionary<string, SoundConnection>();

    public static AudioClip Load(string clipName)
    {
        return Resources.Load<AudioClip>(clipName);
    }

    /// <summary>No clip groups are set up here, so every group is unknown and gives null.</summary>
    public static AudioClip LoadFromGroup(string groupName)
    {
        Debug.LogWarning("SoundManager: no clip group named " + groupName);
        return null;
    }

    /// <summary>
    /// volume and pitch of float.MaxValue mean the defaults (1). The stand-in starts at once
    /// whatever the delay and does not duck music.
    /// </summary>
    public static void PlaySFX(string clipName, bool tryOtherPools = false, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default(Vector3), SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        PlaySFX(Load(clipName), tryOtherPools, looping, delay, volume, pitch, location, runOnEndFunction, duckingSetting, duckVolume, duckPitch);
    }

    public static void PlaySFX(AudioClip clip, bool tryOtherPools = false, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default(Vector3), SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        Start(clip, null, looping, volume, pitch, runOnEndFunction);
    }

    /// <summary>
    /// At most one effect plays under one cappedId: while it plays, a new one is refused (null).
    /// </summary>
    public static AudioSource PlayCappedSFX(string clipName, string cappedId, bool looping = false, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 location = default(Vector3))
    {
        Prune();
        foreach (SfxPlay play in _playing)
        {
            if (play.CappedId == cappedId)
            {
                return null;
            }
        }
        return Start(Load(clipName), cappedId, looping, volume, pitch, null);
    }

    /// <summary>Stops source (the stand-in does not fade) and then runs callback.</summary>
    public static void CrossOut(float duration, AudioSource source, SongCallBack callback)
    {
        for (int i = _playing.Count - 1; i >= 0; i--)
        {
            if (ReferenceEquals(_playing[i].Source, source))
            {
                Finish(i, false);
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    public static void StopSFX()
    {
        for (int i = _playing.Count - 1; i >= 0; i--)
        {
            Finish(i, false);
        }
    }

    public static void MuteMusic(bool mute)
    {
        _musicMuted = mute;
    }

    public static void MuteSFX(bool mute)
    {
        _sfxMuted = mute;
        foreach (SfxPlay play in _playing)
        {
            if (play.Source != null)
            {
                play.Source.mute = mute;
            }
        }
    }

    /// <summary>The music connection of level, made the first time it is asked for.</summary>
    public static SoundConnection GetSoundConnectionForThisLevel(string level)
    {
        SoundConnection connection;
        if (!_connections.TryGetValue(level, out connection))
        {
            connection = new SoundConnection(level);
            _connections.Add(level, connection);
        }
        return connection;
    }

    /// <summary>Makes connection the music that plays (muted while music is muted); null stops the music.</summary>
    public static void PlayConnection(SoundConnection connection, bool immediately)
    {
        _currentConnection = connection;
        if (connection != null)
        {
            Debug.Log("SoundManager: music of " + connection.Level + (_musicMuted ? " (muted)" : string.Empty));
        }
    }

    private static AudioSource Start(AudioClip clip, string cappedId, bool looping, float volume, float pitch, SongCallBack onEnd)
    {
        Prune();
        if (clip == null)
        {
            return null;
        }
        if (_host == null)
        {
            _host = new GameObject("SoundManager");
            Object.DontDestroyOnLoad(_host);
        }
        AudioSource source = _host.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = looping;
        source.volume = volume == float.MaxValue ? 1f : volume;
        source.pitch = pitch == float.MaxValue ? 1f : pitch;
        source.mute = _sfxMuted;
        source.Play();
        SfxPlay play = new SfxPlay();
        play.Source = source;
        play.CappedId = cappedId;
        play.OnEnd = onEnd;
        _playing.Add(play);
        return source;
    }

    /// <summary>Drops the effects that have ended (or whose source went with its object), running their end callbacks.</summary>
    private static void Prune()
    {
        for (int i = _playing.Count - 1; i >= 0; i--)
        {
            if (_playing[i].Source == null || !_playing[i].Source.isPlaying)
            {
                Finish(i, true);
            }
        }
    }

    private static void Finish(int index, bool ended)
    {
        SfxPlay play = _playing[index];
        _playing.RemoveAt(index);
        if (play.Source != null)
        {
            play.Source.Stop();
            Object.Destroy(play.Source);
        }
        if (ended && play.OnEnd != null)
        {
            play.OnEnd();
        }
    }
}
