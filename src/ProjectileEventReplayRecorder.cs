using UnityEngine;
using static DataManager.ReplayDataManager;

/// <summary>
/// Records the flight of one fired projectile (catapult shot, arrow, cannonball) into its replay
/// event: registered with ReplayManager when it is fired during a recording, then one frame per
/// physics frame with the position, the sprite's rotation and hp 1, and a last frame with hp 0
/// when the projectile is gone.
/// </summary>
public class ProjectileEventReplayRecorder : MonoBehaviour
{
    private ReplayManager.ProjectileReplayEvent _replayEvent;
    private GameObject _projectileSprite;
    private bool _bRecording = false;

    public void Init(ReplayManager.ProjectileReplayEvent replayEvent)
    {
        _replayEvent = replayEvent;
        _bRecording = false;

        if (Singleton.ReplayManager.IsRecording)
        {
            Singleton.ReplayManager.RegisterAndInitEvent(_replayEvent);
            _bRecording = true;
        }
    }

    /// <summary>
    /// The sprite turns on its own while the projectile flies, so its rotation is the one kept.
    /// </summary>
    public void SetProjectileSpriteRef(GameObject projectileSprite)
    {
        _projectileSprite = projectileSprite;
    }

    private void FixedUpdate()
    {
        if (_bRecording && Singleton.ReplayManager.IsRecording)
        {
            AddFrame(1);
        }
    }

    private void OnDestroy()
    {
        if (_bRecording && Singleton.IsValid && Singleton.ReplayManager.IsRecording)
        {
            AddFrame(0);
        }
        _bRecording = false;
    }

    private void AddFrame(ushort hp)
    {
        Transform rotationSource = _projectileSprite != null ? _projectileSprite.transform : transform;

        ReplayFrameWithHp replayFrame = new ReplayFrameWithHp();
        replayFrame.frame = (ushort)Singleton.ReplayManager.CurrentFrame;
        replayFrame.positionX = ReplayRecorder.PackPosition(transform.position.x);
        replayFrame.positionY = ReplayRecorder.PackPosition(transform.position.y);
        replayFrame.rotationZ = ReplayRecorder.PackRotation(rotationSource.rotation.eulerAngles.z);
        replayFrame.hp = hp;
        _replayEvent.FramesList.Add(replayFrame);
    }
}
