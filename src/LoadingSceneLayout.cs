/*
 * Shows loading progress over a fullscreen background sprite. Once localized text is available, it
 * brings in the loading label.
 */
using UnityEngine;

public class LoadingSceneLayout : SceneGuiLayoutBase
{
	public ProgressBarControl LoadingProgressControl;

	public GameObject loadingSprite;

	public GameObject LoadingLabel;

	public GameObject LoadingTipLabel;

	/// <summary>
	/// The progress bar's maximum, so values passed to UpdateLoadingProgressBar are read against a
	/// range of 0 to 1.
	/// </summary>
	private float _maxProgress = 1f;

	protected override void Awake()
	{
		base.Awake();
		tk2dSprite spriteToScale = loadingSprite.GetComponent<tk2dSprite>();
		Usefull.Sprite.SetSpriteToFullscreenWithTrimming(spriteToScale, 1f, false);
		LoadingProgressControl.InitProgressBar();
	}

	protected override void Update()
	{
		base.Update();
	}

	public void UpdateLoadingProgressBar(float progress)
	{
		LoadingProgressControl.SetFilling(progress, _maxProgress);
		// The label is added only after the text dictionary exists, and only while the label is
		// inactive.
		if (Singleton.TextManager._lockitDict != null && !LoadingLabel.activeSelf)
		{
			BaseControlContainer.StaticAddControlToParent(LoadingLabel.GetComponent<BaseControl>());
			LoadingLabel.GetComponent<BaseControl>().InitControl(false);
		}
	}
}
