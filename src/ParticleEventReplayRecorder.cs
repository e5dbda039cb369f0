using UnityEngine;
using static DataManager.ReplayDataManager;

/// <summary>
/// Records where a particle effect attached to a moving object goes, into its replay event:
/// registered with ReplayManager when it is attached during a recording, then one frame per physics
/// frame with its position and rotation, until the effect is gone.
/// </summary>
public class ParticleEventReplayRecorder : MonoBehaviour
{
    private ReplayManager.AttachedParticleEvent _replayEvent;
    private bool _bRecording = false;

    public void Init(ReplayManager.AttachedParticleEvent replayEvent)
    {
        _replayEvent = replayEvent;
        _bRecording = false;

        if (Singleton.ReplayManager.IsRecording)
        {
            Singleton.ReplayManager.RegisterAndInitEvent(_replayEvent);
            _bRecording = true;
        }
    }

    private void FixedUpdate()
    {
        if (!_bRecording || !Singleton.ReplayManager.IsRecording)
        {
            return;
        }

        ReplayFrame replayFrame = new ReplayFrame();
        replayFrame.frame = (ushort)Singleton.ReplayManager.CurrentFrame;
        replayFrame.positionX = ReplayRecorder.PackPosition(transform.position.x);
        replayFrame.positionY = ReplayRecorder.PackPosition(transform.position.y);
        replayFrame.rotationZ = ReplayRecorder.PackRotation(transform.rotation.eulerAngles.z);
        _replayEvent.FramesList.Add(replayFrame);
    }
}
