// Stand-in for the 2D Toolkit plug-in's tk2dSpriteAnimator, so the game's code runs here.
using UnityEngine;

/// <summary>
/// Advances its clip clock each frame in LateUpdate (game time); subclasses may drive it on another
/// clock through UpdateAnimation. No clip frames are switched: the game never plays a clip by name.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    private float _clipTime;

    public virtual void LateUpdate()
    {
        UpdateAnimation(Time.deltaTime);
    }

    public void UpdateAnimation(float deltaTime)
    {
        _clipTime += deltaTime;
    }
}
