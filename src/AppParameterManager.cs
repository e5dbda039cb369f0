/*
 * Keeps the current deep-link parameter, read through an AppParameter_Android instance.
 * InitInternal reads it once at startup. OnApplicationPause blanks it while paused and remembers
 * the old value in prevParameter. On resume it reads again and exposes the new value only if it
 * differs from the remembered one, or if nothing was remembered. ClearDeepLink forgets both
 * values, so the next resume accepts whatever is read.
 */
using UnityEngine;

public class AppParameterManager : BaseSingletonObject
{
    private AppParameterInterface appParameterImplementation;
    private string prevParameter = string.Empty;
    //------------------------------------------------------------------------

    private string parameter= string.Empty;

    public string Parameter
    {
        get { return parameter; }
    }
    //------------------------------------------------------------------------

    public AppParameterManager()
	{
        // The Android reader is created on every platform; no other implementation is chosen here.
        appParameterImplementation = new AppParameter_Android();
    }
    //------------------------------------------------------------------------

    ~AppParameterManager()
    {
    }
    //------------------------------------------------------------------------
    protected override void InitInternal()
    {
        base.InitInternal();

        parameter = appParameterImplementation.GetParameter();
    }
    //------------------------------------------------------------------------

    public void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            string tmpParameter = appParameterImplementation.GetParameter();

            // Cleared first so that a repeated link leaves Parameter empty. For example, pausing
            // with "abc" stores "abc"; resuming and reading "abc" yields "", while reading "xyz"
            // yields "xyz".
            parameter = string.Empty;

            if(!string.IsNullOrEmpty(prevParameter))
            {
                if(!tmpParameter.Equals(prevParameter))
                {
                    parameter = tmpParameter;
                }
            }
            else
            {
                parameter = tmpParameter;
            }
        }
        else
        {
            // Remember the link seen before pausing so the resume can reject the same one.
            prevParameter = parameter;
            parameter = string.Empty;
        }
    }

    //------------------------------------------------------------------------

    public void ClearDeepLink ()
    {
        parameter = string.Empty;
        // Clearing prevParameter as well lets even an identical link through on the next resume.
        prevParameter = string.Empty;
    }

    //------------------------------------------------------------------------

    public void OnGUI()
    {
    }
}
