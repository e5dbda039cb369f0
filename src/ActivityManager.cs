/*
 * Watches input and real elapsed time every frame. It posts an activity heartbeat about every 60
 * seconds and logs the user out once 300 seconds pass without a key press or touch. After that
 * logout, Update returns at once until InitInternal runs again.
 */
using UnityEngine;


public class ActivityManager : BaseSingletonObject
{
	float fTimeFromLastActivity = 0.0f;

	const float ACTIVITY_TIME_LIMIT = 30.0f * 10.0f; //time in seconds.
	
	float fTimeFromLastHearthBeat = 0.0f;
	
	const float HEARTH_BEAT_RATE =  1.0f * 60.0f; //time in seconds.
	
	bool bOnline = true;
	
    public ActivityManager() : base()
    {		
    }

    ~ActivityManager()
    {
    }

    protected override void InitInternal()
    {
        base.InitInternal();
		
		// Re-arms the manager after an inactivity logout cleared bOnline, and restarts the idle
		// countdown from zero.
		bOnline = true;
		fTimeFromLastActivity = 0.0f;
    }

    protected override void DeinitInternal()
    {
        base.DeinitInternal();
    }
	
	public void Update ()
	{
		if (!bOnline)
		{
			return;
		}
		
		if (Input.anyKey || Input.touchCount > 0)
		{
			OnTap();
		}
		
		fTimeFromLastHearthBeat += Singleton.TimeMachine.deltaTimeReal;
		
		if (fTimeFromLastHearthBeat > HEARTH_BEAT_RATE)
		{
			// Reset to zero rather than reduced by the limit, so time past 60 seconds in the
			// triggering frame is dropped.
			fTimeFromLastHearthBeat = 0.0f;
			Usefull.Request.PostUserActivity();
		}
		
		fTimeFromLastActivity += Singleton.TimeMachine.deltaTimeReal;
		
		if (fTimeFromLastActivity > ACTIVITY_TIME_LIMIT)
		{
			Singleton.ServerManager.LogoutUser("INACTIVITY_LOGOUT");
			bOnline = false;
		}
	}
	
	void OnTap()
	{
		fTimeFromLastActivity = 0.0f;
	}
}
