/// <summary>
/// Advances sprite animations each LateUpdate by tk2dUITime's unscaled step.
/// </summary>
[UnityEngine.AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")] public class tk2dUISpriteAnimator : tk2dSpriteAnimator {
	public override void LateUpdate() {
		this.UpdateAnimation(tk2dUITime.deltaTime);
	}

}
