/*
 * Subscribes OnApplicationVersionUpdate to ProfileManager.OnApplicationUpdate in InitInternal and
 * unsubscribes in the finalizer. CalculateSessionCount runs at init and whenever
 * OnApplicationPause gets false. A version update calls ResetAskForReviewConditions.
 * TryToRateThisApp opens the store page returned by GetReviewLink.
 */
using UnityEngine;
using static Usefull;
using static Usefull.Native;
using static Usefull.MoreStandard;

public class RateThisAppManager : BaseSingletonObject 
{
 	const int HOURS_TO_COUNT_NEW_SESSION = 4;
    
    public RateThisAppManager()
    {
    }
	//------------------------------------------------------------------------


	~RateThisAppManager()
	{
        // Runs only when the garbage collector finalizes this object, so the handler stays
        // registered until then, at an unpredictable time.
        Singleton.DataManager.ProfileManager.OnApplicationUpdate -= OnApplicationVersionUpdate;
    }

    //------------------------------------------------------------------------

    protected override void InitInternal()
    {
        base.InitInternal();

        Singleton.DataManager.ProfileManager.OnApplicationUpdate += OnApplicationVersionUpdate;

        CalculateSessionCount();
    }
	//------------------------------------------------------------------------

    public void OnApplicationPause(bool focus)
    {
        // Returns when the argument is true, so only calls with false reach CalculateSessionCount.
        if (focus) return;

        CalculateSessionCount();
    }
	//------------------------------------------------------------------------

    void CalculateSessionCount()
    {
    }
    //------------------------------------------------------------------------

    /////////////////////////////
    // Session counting utils
    /////////////////////////////

    public void OnApplicationVersionUpdate(float prevVersion)
    {        
        ResetAskForReviewConditions();
    }

    /// <summary>
    /// Resets all the rate this app data. To be used on new release
    /// </summary>
    public void ResetAskForReviewConditions()
    {
    }

    /// <summary>
    /// Opens the store review page of this app.
    /// </summary>
    public void TryToRateThisApp()
    {
        Application.OpenURL(GetReviewLink());
    }

    public string GetReviewLink() {
        return "market://details?id=com.Valvatix.Createrria";
    }
}
