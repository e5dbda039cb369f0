/*
 * Shows a low-connection warning for a few seconds each time the server manager reports a poor
 * connection. Every report restarts a 5-second timer that Update counts down only while the
 * warning is visible, then fades it out over 1 second. A business-intelligence event tagged with
 * the device's reachability type is logged only when the warning goes from hidden to shown, so
 * repeated reports while it is up extend the display without logging again.
 */
using UnityEngine;

public class LowConnectionControl : BaseControlContainer
{
	public GameObject LowConnectionSprite;

	private float showTimeLeft;

	public LowConnectionControl()
	{
	}

	protected override void Start()
	{
		base.Start();
		Singleton.ServerManager.OnLowConnectionChange += new ServerManager.LowConnectionChange(this.OnLowConnectionActive);
		// Starts fully deactivated; only a low-connection report brings it up.
		this.Activate(false);
	}

	protected override void Update()
	{
		base.Update();
		// The decrement sits inside the condition, so the timer only runs down while the control
		// is shown.
		if (base.IsShow() && (this.showTimeLeft -= Time.deltaTime) < 0f)
		{
			this.Hide(1f);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (Singleton.IsValid)
		{
			Singleton.ServerManager.OnLowConnectionChange -= new ServerManager.LowConnectionChange(this.OnLowConnectionActive);
		}
	}

	private void OnLowConnectionActive()
	{
		// Reset before the hidden check, so a report during display keeps the warning up for
		// another full 5 seconds.
		this.showTimeLeft = 5f;
		if (base.IsHided())
		{
			this.Show(1f);
			NetworkReachability internetReachability = Application.internetReachability;
			switch (internetReachability)
			{
			case NetworkReachability.NotReachable:
				Singleton.BIManager.LogEvent<BIManager.BAD_CONNECTION_BAEVENT>(BIManager.BAD_CONNECTION_BAEVENT.BAD_CONNECTION_OCCURED, "CONNECTION_TYPE", "NO_CONNECTION");
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				Singleton.BIManager.LogEvent<BIManager.BAD_CONNECTION_BAEVENT>(BIManager.BAD_CONNECTION_BAEVENT.BAD_CONNECTION_OCCURED, "CONNECTION_TYPE", "MOBILE_NET");
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				Singleton.BIManager.LogEvent<BIManager.BAD_CONNECTION_BAEVENT>(BIManager.BAD_CONNECTION_BAEVENT.BAD_CONNECTION_OCCURED, "CONNECTION_TYPE", "LOCAL_NET");
				break;
			}
		}
	}
}
