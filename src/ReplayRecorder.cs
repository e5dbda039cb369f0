using System.Collections.Generic;
using UnityEngine;
using static DataManager.ReplayDataManager;

/// <summary>
/// Records the flight of one castle piece (a destructible tile part or decor) for the battle
/// replay: ReplayManager calls RecordFrame every physics frame while recording, and a frame is kept
/// whenever the piece has moved. A piece destroyed while recording ends with a "gone" frame. Also
/// holds the packing of positions and rotations into the replay's ushort fields.
/// </summary>
public class ReplayRecorder : MonoBehaviour
{
    /// <summary>
    /// Positions are kept in steps of 1/POSITION_SCALE world units around 0.
    /// </summary>
    private const float POSITION_SCALE = 100f;
    private const int POSITION_ZERO = 32768;

    /// <summary>
    /// A frame with both packed coordinates at this value marks that the piece is gone from then
    /// on (a real position packs there only at the far corner of the packed range).
    /// </summary>
    public const ushort PACKED_GONE = 0;

    private int _uniqueId;
    private List<ReplayFrame> _frames = new List<ReplayFrame>();
    private ReplayFrame _lastFrame;

    public void Init(int uniqueId)
    {
        _uniqueId = uniqueId;
        _frames.Clear();
        _lastFrame = null;
    }

    public void RecordFrame(ushort frame)
    {
        ReplayFrame replayFrame = new ReplayFrame();
        replayFrame.frame = frame;
        replayFrame.positionX = PackPosition(transform.position.x);
        replayFrame.positionY = PackPosition(transform.position.y);
        replayFrame.rotationZ = PackRotation(transform.rotation.eulerAngles.z);

        if (_lastFrame != null && _lastFrame.positionX == replayFrame.positionX
            && _lastFrame.positionY == replayFrame.positionY && _lastFrame.rotationZ == replayFrame.rotationZ)
        {
            return;
        }

        _frames.Add(replayFrame);
        _lastFrame = replayFrame;
    }

    public ReplayFramesData GetReplayFramesData()
    {
        ReplayFramesData framesData = new ReplayFramesData();
        framesData.objectId = _uniqueId.ToString();
        framesData.FramesList = new List<ReplayFrame>(_frames);
        return framesData;
    }

    private void OnDestroy()
    {
        if (Singleton.IsValid && Singleton.ReplayManager.IsRecording)
        {
            ReplayFrame goneFrame = new ReplayFrame();
            goneFrame.frame = (ushort)Singleton.ReplayManager.CurrentFrame;
            goneFrame.positionX = PACKED_GONE;
            goneFrame.positionY = PACKED_GONE;
            _frames.Add(goneFrame);
        }
    }

    public static bool IsGoneFrame(ushort positionX, ushort positionY)
    {
        return positionX == PACKED_GONE && positionY == PACKED_GONE;
    }

    public static ushort PackPosition(float position)
    {
        int packed = Mathf.RoundToInt(position * POSITION_SCALE) + POSITION_ZERO;
        // 0 on both axes is kept for PACKED_GONE.
        return (ushort)Mathf.Clamp(packed, 1, ushort.MaxValue);
    }

    public static float UnpackPosition(ushort packed)
    {
        return (packed - POSITION_ZERO) / POSITION_SCALE;
    }

    public static ushort PackRotation(float degrees)
    {
        float normalized = Mathf.Repeat(degrees, 360f);
        return (ushort)(Mathf.RoundToInt(normalized / 360f * 65536f) % 65536);
    }

    public static float UnpackRotation(ushort packed)
    {
        return packed / 65536f * 360f;
    }
}
