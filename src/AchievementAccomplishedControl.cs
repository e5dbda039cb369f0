/*
 * Shows a timed achievement banner. In Start the control stores a reference to itself in the
 * achievement manager, and the manager later calls ShowAccomplishedAchievControl with an
 * achievement. That method resolves the achievement into the _currentAchi key and fills the name,
 * description and stars from the viewer data. Update then runs the banner through a fixed timeline
 * on real time: it slides in, holds, slides out and hides itself.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script controls <b>AchievementAccomplishedControl</b> window prefab.
/// </summary>
public class AchievementAccomplishedControl : BaseControlContainer
{
	#region landcape position
	/// <summary>
	/// This is the local Y when the banner is retracted. The slide runs between this value and
	/// MIN_POSITION_Y, a span of 200 units.
	/// </summary>
	private const float MAX_POSITION_Y = 850;
	private const float MIN_POSITION_Y = 650;

	private const float ANIMATION_TIME = 0.5f;
	/// <summary>
	/// The full timeline is ANIMATION_TIME + SHOW_TIME + ANIMATION_TIME = 3 seconds, after which
	/// Update hides the control.
	/// </summary>
	private const float SHOW_TIME = 2.0f; //without animation (in and out)
	#endregion

	private float _fProgressTime = 0.0f;
	private string _currentAchi = null;

	#region External
	#region References to prefab elements
	/// <summary>
	/// <b>REFERENCE FROM PREFAB</b> <br/>
	/// Reference to pure text description component.
	/// </summary>
	public TextFieldExtension DescriptionLabel;

	/// <summary>
	/// <b>REFERENCE FROM PREFAB</b> <br/>
	/// Reference to pure text name component.
	/// </summary>
	public TextFieldExtension NameLabel;

	/// <summary>
	/// <b>REFERENCE FROM PREFAB</b> <br/>
	/// 3 stars holder (from left star with No1 to star with No3)
	/// </summary>
	public List<GameObject> ResultStars;
	#endregion
	#endregion

	#region Core MonoBehaviour implementation
	protected override void Start()
	{
		// Registering here lets the achievement manager call ShowAccomplishedAchievControl later;
		// the banner then starts hidden.
		Singleton.AppAchievementManager.AccomplishedAchievementControl = this;

		Hide(0f);
	}
	#endregion

	#region External methods
	public void ShowAccomplishedAchievControl(AppAchievementManager.Achievements achiToShow)
	{
		Show(0f);

		// This must be set before the three setters below, which all read _currentAchi.
		_currentAchi = Singleton.AppAchievementManager.AchievementsNameResolver(achiToShow);

		SetName();
		SetDescription();
		LightUpStars();

		// Resetting the timer and position restarts the slide-in, even if a previous banner is
		// still on screen.
		_fProgressTime = 0f;

		Usefull.SetLocalPosition(transform, new Vector3(0, MAX_POSITION_Y, 0));
	}
	#endregion

	#region Internal methods
	private void SetName()
	{
		NameLabel.SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementName(_currentAchi), true,
			false, false, false);
	}

	private void SetDescription()
	{
		int currentLevelDone = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(_currentAchi);
		DescriptionLabel.SetTextOnLabel(
			Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementDescriptionOnStep(_currentAchi, currentLevelDone),
			true, false, false, false);
	}

	private void LightUpStars()
	{
		int currentStage = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(_currentAchi);
		// The progress step becomes a count of lit stars: step 0 lights one star with "star01" and
		// gives the other two "star02". ResultStars needs at least three entries.
		currentStage++;

		for (int i = 0; i < 3; i++) {
			ResultStars[i].GetComponent<BaseControl>().Activate(true);
			if (i < currentStage) {
				Usefull.Sprite.ChangeSprite(ResultStars[i], "star01", string.Empty);
			} else {
				Usefull.Sprite.ChangeSprite(ResultStars[i], "star02", string.Empty);
			}
		}
	}
	#endregion

	#region Core MonoBehaviour implementation

	protected override void Update()
	{
		base.Update();

		// While hidden the timer does not advance, so the timeline only runs between Show and
		// Hide.
		if (IsHideOrHideInProgress()) {
			return;
		}

		_fProgressTime += Singleton.TimeMachine.deltaTimeReal;

		float positionY = MAX_POSITION_Y;
		float offsetMaxLevel = 0;

		if (_fProgressTime < ANIMATION_TIME) {
			float progress = _fProgressTime / ANIMATION_TIME;
			// The banner slides down linearly: at 0.25 s progress is 0.5, giving 850 - 0.5 * 200 =
			// 750.
			positionY = MAX_POSITION_Y - (progress * (MAX_POSITION_Y - MIN_POSITION_Y));
		} else if (_fProgressTime >= ANIMATION_TIME &&
				   _fProgressTime < ANIMATION_TIME + SHOW_TIME + offsetMaxLevel) {
			positionY = MIN_POSITION_Y;
		} else if (_fProgressTime >= ANIMATION_TIME + SHOW_TIME + offsetMaxLevel &&
				   _fProgressTime < ANIMATION_TIME + SHOW_TIME + offsetMaxLevel + ANIMATION_TIME) {
			float progress = (_fProgressTime - (ANIMATION_TIME + SHOW_TIME + offsetMaxLevel)) / ANIMATION_TIME;
			// The banner slides back up: at 2.75 s progress is (2.75 - 2.5) / 0.5 = 0.5, giving
			// 650 + 100 = 750.
			positionY = MIN_POSITION_Y + (progress * (MAX_POSITION_Y - MIN_POSITION_Y));
		} else {
			// Past 3 s positionY stays at MAX_POSITION_Y, so the hidden banner is parked at its
			// start position for the next Show.
			Hide(0f);
		}

		Usefull.SetLocalPosition(transform, new Vector3(0, positionY, 0));
	}
	#endregion
}
