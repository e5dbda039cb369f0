using System.Collections.Generic;
using UnityEngine;
using static DataManager.ReplayDataManager;

/// <summary>
/// Moves one castle piece along its recorded frames while the replay plays: at each replay frame
/// the piece stands where its last recorded frame up to then put it, and is hidden from its "gone"
/// frame on. The id matches the recorder the piece had in the battle.
/// </summary>
public class ReplayPlayer : MonoBehaviour
{
    private int _uniqueId;
    private List<ReplayFrame> _frames;
    private int _frameIndex = -1;
    private Vector3 _v3Scale;
    private bool _bHidden = false;

    public void Init(int uniqueId)
    {
        _uniqueId = uniqueId;
    }

    /// <summary>
    /// Takes this piece's frames from the loaded replay; a piece with none stays where it is.
    /// </summary>
    public void GetFramesToPlay()
    {
        _frames = Singleton.ReplayManager.GetFramesForObject(_uniqueId.ToString());
        _frameIndex = -1;
    }

    private void Update()
    {
        if (_frames == null || _frames.Count == 0 || !Singleton.ReplayManager.IsPlaying)
        {
            return;
        }

        int currentFrame = Singleton.ReplayManager.CurrentFrame;

        // A restarted replay starts over from the first frame.
        if (_frameIndex >= 0 && _frames[_frameIndex].frame > currentFrame)
        {
            _frameIndex = -1;
        }

        int newIndex = _frameIndex;
        while (newIndex + 1 < _frames.Count && _frames[newIndex + 1].frame <= currentFrame)
        {
            newIndex++;
        }

        if (newIndex == _frameIndex || newIndex < 0)
        {
            return;
        }

        _frameIndex = newIndex;
        ApplyFrame(_frames[_frameIndex]);
    }

    private void ApplyFrame(ReplayFrame replayFrame)
    {
        // The piece is hidden by scaling it to nothing rather than deactivating it, which keeps
        // this Update running for a restart.
        if (ReplayRecorder.IsGoneFrame(replayFrame.positionX, replayFrame.positionY))
        {
            if (!_bHidden)
            {
                _v3Scale = transform.localScale;
                transform.localScale = Vector3.zero;
                _bHidden = true;
            }
            return;
        }

        if (_bHidden)
        {
            transform.localScale = _v3Scale;
            _bHidden = false;
        }

        transform.position = new Vector3(ReplayRecorder.UnpackPosition(replayFrame.positionX), ReplayRecorder.UnpackPosition(replayFrame.positionY), transform.position.z);
        transform.rotation = Quaternion.Euler(0f, 0f, ReplayRecorder.UnpackRotation(replayFrame.rotationZ));
    }
}
