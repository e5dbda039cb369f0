/*
 * Radial version of the progress bar, with the same setters as ProgressBarControl. It sets a
 * tk2dRadialSprite's visible amount instead of a sprite width, so it needs no size setup. As a
 * button, a click can open a context panel showing the resource limit.
 */
using UnityEngine;

public class RadialProgressBarControl : BaseButton
{
    public TextFieldExtension ProgressLabel;

    public GameObject radialBarProgress;

    public GameObject contextInfo;

    protected override void Awake()
    {
        base.Awake();
    }

    public void SetRemainingTime(System.TimeSpan remainingTime, float totalTime)
    {
        // Truncates and adds one second, so 4.2 s shows as 5 s.
        ProgressLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)remainingTime.TotalSeconds + 1));
        System.TimeSpan remainingTimeCeiled = System.TimeSpan.FromSeconds(remainingTime.TotalSeconds);
        // The visible share grows as time runs out, e.g. 90 s left of 120 s gives 0.25.
        float fill = 1 - ((float)remainingTimeCeiled.TotalSeconds / totalTime);
        SetProgressSpriteDimensions(fill);
    }

    public void SetPerHour(float current, float max)
    {
        ProgressLabel.SetTextOnLabel(current.ToString("0.0") + " / " + Singleton.TextManager.GetText("SHORT_HOUR"));
        float fill = current / max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetFormatedFilling(int current, int max)
    {
        this.ProgressLabel.SetTextOnLabel(current.ToString() + " / " + max.ToString());
        float fill = (float)current / (float)max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetFormatedFilling(float current, float max)
    {
        this.ProgressLabel.SetTextOnLabel(current.ToString("0.0") + " / " + max.ToString("0.0"));
        float fill = (float)current / (float)max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetUnformattedFilling(int current, int max)
    {
        this.ProgressLabel.SetTextOnLabel(current.ToString());
        float fill = (float)current / (float)max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetUnformattedFilling(float current, float max)
    {
        this.ProgressLabel.SetTextOnLabel(current.ToString("0.0"));
        float fill = current / max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetFilling(float current, float max)
    {
        float fill = current / max;
        SetProgressSpriteDimensions(fill);
    }

    public void SetFormattedTimeFilling(float currentSeconds, float maxSeconds)
    {
        this.ProgressLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)currentSeconds));
        float fill = currentSeconds / maxSeconds;
        SetProgressSpriteDimensions(fill);
    }

    private void SetProgressSpriteDimensions(float fill)
    {
        // The ratio is passed straight to VisibleAmount, without the Clamp01 the bar versions
        // apply.
        this.radialBarProgress.GetComponent<tk2dRadialSprite>().VisibleAmount = fill;
    }

    protected override void ClickActionInternal()
    {
        // A click only acts when contextInfo is assigned and currently hidden and this object also
        // has a ResourceControl. Otherwise, including while the panel is already shown, the click
        // does nothing.
        if (contextInfo != null && contextInfo.GetComponent<BaseControl>().IsHided() && GetComponent<ResourceControl>() != null)
        {
            contextInfo.GetComponent<ContextInfoControl>().ShowInfo(GetComponent<ResourceControl>().GetMaxResourcesText());
        }
    }

}
