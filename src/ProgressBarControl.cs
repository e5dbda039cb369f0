/*
 * Draws one horizontal bar inside a frame. InitProgressBar runs from Awake and works out the inner
 * size that every setter scales. Each public setter writes the label in its own format, unless it
 * sets the fill only. It then divides current by max and passes the ratio to
 * SetProgressSpriteDimensions, which changes only the bar width.
 */
using UnityEngine;

public class ProgressBarControl : BaseControlContainer
{
    public TextFieldExtension ProgressLabel;
    public GameObject ProgressFrame;
    public GameObject ProgressBackground;
    public GameObject ProgressSprite;
    public Vector2 ControlSize = default(Vector2);
    public float progressBarFrameThickness = 4f;
    private Vector2 v2ProgressBarSize;

    protected override void Awake()
    {
        base.Awake();
        InitProgressBar();
    }

    public void InitProgressBar()
    {
	    // Inner area is the control size minus the frame on both sides; e.g. (200, 40) with
	    // thickness 4 gives (192, 32).
	    v2ProgressBarSize =  new Vector2(this.ControlSize.x-(this.progressBarFrameThickness*2),this.ControlSize.y-(this.progressBarFrameThickness*2));
        ProgressFrame.GetComponent<tk2dSlicedSprite>().dimensions = ControlSize;
        ProgressBackground.GetComponent<tk2dSlicedSprite>().dimensions = v2ProgressBarSize;
        ProgressSprite.GetComponent<tk2dSlicedSprite>().dimensions = v2ProgressBarSize;
        ProgressSprite.transform.localPosition = new Vector3(-v2ProgressBarSize.x / 2, 0, ProgressSprite.transform.localPosition.z);
    }

    public void SetRemainingTime(System.TimeSpan remainingTime, float totalTime)
    {
        // The counter truncates the remaining seconds and adds one, so 4.2 s shows as 5 s and
        // exactly 0 s shows as 1 s.
        ProgressLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)remainingTime.TotalSeconds + 1));
        System.TimeSpan remainingTimeCeiled = System.TimeSpan.FromSeconds(remainingTime.TotalSeconds);
        // The bar grows as time runs out, e.g. 30 s left of 120 s gives 1 - 0.25 = 0.75.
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
        // Shows both whole values, e.g. "7 / 10"; the float casts keep the ratio from truncating
        // to 0.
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
        // The label shows only the current value, while max still sets the fill.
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
        // Unlike SetRemainingTime, this counter truncates without adding a second.
        this.ProgressLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)currentSeconds));
        float fill = currentSeconds / maxSeconds;
        SetProgressSpriteDimensions(fill);
    }

    private void SetProgressSpriteDimensions(float fill)
    {
        // The fill is clamped to 0..1, so values past max draw a full bar and negative values an
        // empty one.
        ProgressSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(v2ProgressBarSize.x * Mathf.Clamp01(fill), v2ProgressBarSize.y);
    }
}
