/*
 * Keeps a notification flag that stays set across scene changes and mirrors it on the most
 * recently started indicator. The setter may run before any indicator exists; Start then picks up
 * the stored value.
 */
using UnityEngine;

public class NewNotificationIndicatorControl : BaseControlContainer
{
	private static bool _bNewNotification;

	private static GameObject _instance;

	public NewNotificationIndicatorControl()
	{
	}

	public static bool bNewNotification
	{
		set
		{
			NewNotificationIndicatorControl._bNewNotification = value;
			if (NewNotificationIndicatorControl._instance != null)
			{
				NewNotificationIndicatorControl._instance.GetComponent<BaseControl>().Activate(NewNotificationIndicatorControl._bNewNotification);
			}
		}
	}

	protected override void Start()
	{
		base.Start();
		NewNotificationIndicatorControl._instance = base.gameObject;
		this.Activate(NewNotificationIndicatorControl._bNewNotification);
	}
}
