/*
 * Declares the hit-point callback for destructible models; the default model only finds its sprite
 * animator in Start and ignores hit-point changes.
 */
using UnityEngine;

abstract public class BaseDestructibleModel : MonoBehaviour
{
    abstract public void OnItemHitPointsChanged(float fHitPoints);
}

public class DefaultDestructibleModel : BaseDestructibleModel
{
    public tk2dSpriteAnimator animatedSprite;
	
	private void Start()
	{
		if (animatedSprite == null)
		{
			animatedSprite = GetComponent<tk2dSpriteAnimator>();
		}
	}

	public override void OnItemHitPointsChanged(float fHitPoints)
	{
	}
}
