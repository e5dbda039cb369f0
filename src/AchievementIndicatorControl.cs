using UnityEngine;

/// <summary>
/// This script handles indicator object that is visual presentation of achievement notifications.
/// </summary>
public class AchievementIndicatorControl : BaseControlContainer
{
	/// <summary>
	/// Holds the last started indicator, so the static setter can reach it; before Start it is null
	/// and the value is only stored.
	/// </summary>
	private static GameObject _instance = null;

	#region External methods
	private static bool _bNewAchievement;

	/// <summary>
	/// This property will show/hide achievements indicator.
	/// </summary>
	public static bool bNewAchievement {
		// Stores the value even without an instance, so Start can apply it when the indicator
		// appears.
		set {
			_bNewAchievement = value;
			if (_instance != null) {
				_instance.GetComponent<BaseControl>().Activate(_bNewAchievement);
			}
		}
	}

	protected override void ShowInternal(float fadingTime = 0.0f)
	{
		base.ShowInternal(fadingTime);

		// Refreshes the indicator from the manager whenever the control is shown.
		bNewAchievement = Singleton.AppAchievementManager.IsAnyRewardAvaliable();
	}
	#endregion

	#region Core MonoBehaviour implementation
	protected override void Start ()
	{
		base.Start();
		_instance = gameObject;
		Activate(_bNewAchievement);
	}
	#endregion
}
