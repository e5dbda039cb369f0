// Stand-in for the Spine runtime's SkeletonAnimation, so the game's code runs here.
using Spine;
using UnityEngine;

/// <summary>An animated skeleton on a GameObject. No animation data is loaded; the skeleton's slots keep their colours.</summary>
public class SkeletonAnimation : MonoBehaviour
{
    public Skeleton skeleton = new Skeleton();
}
