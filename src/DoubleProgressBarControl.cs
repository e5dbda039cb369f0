/*
 * Draws two horizontal bars inside one frame: a basic bar and an upgrade bar drawn over the same
 * inner area. InitDoubleProgressBar runs on every ActivateInternal call. It sizes the frame to
 * ControlSize and both bars to the inner size that every setter later scales. Before that first
 * call the inner size is still zero, so a setter run earlier leaves both bars at zero width. Each
 * public setter divides its values by max and hands the two ratios to the private sizing methods,
 * which change only the bar widths.
 */
using UnityEngine;

public class DoubleProgressBarControl : BaseControlContainer
{
    public TextFieldExtension ProgressLabel;
    public GameObject ProgressFrame;
    public GameObject ProgressBackground;
    public GameObject ProgressSpriteBasic;
    public GameObject ProgressSpriteUpgrade;
    public Vector2 ControlSize = default(Vector2);
    public float progressBarFrameThickness = 4f;
    /// <summary>
    /// Inner bar area, set by InitDoubleProgressBar as ControlSize minus the frame thickness on
    /// both sides; e.g. ControlSize (200, 40) with thickness 4 gives (192, 32).
    /// </summary>
    private Vector2 v2ProgressBarSize;

    protected override void ActivateInternal(bool active)
    {
        base.ActivateInternal(active);
        InitDoubleProgressBar();
    }

    public void InitDoubleProgressBar()
    {
        v2ProgressBarSize = new Vector2(ControlSize.x - this.progressBarFrameThickness * 2, ControlSize.y - this.progressBarFrameThickness * 2);
        ProgressFrame.GetComponent<tk2dSlicedSprite>().dimensions = ControlSize;
        ProgressBackground.GetComponent<tk2dSlicedSprite>().dimensions = v2ProgressBarSize;
        ProgressSpriteBasic.GetComponent<tk2dSlicedSprite>().dimensions = v2ProgressBarSize;
        // Moves the bar half the inner width to the left (x = -96 for a 192-wide area), keeps its
        // depth, and zeroes its vertical offset.
        ProgressSpriteBasic.transform.localPosition = new Vector3(-v2ProgressBarSize.x / 2, 0, ProgressSpriteBasic.transform.localPosition.z);
        ProgressSpriteUpgrade.GetComponent<tk2dSlicedSprite>().dimensions = v2ProgressBarSize;
        ProgressSpriteUpgrade.transform.localPosition = new Vector3(-v2ProgressBarSize.x / 2, 0, ProgressSpriteUpgrade.transform.localPosition.z);
    }

    public void SetFormatedFilling(int current, int upgraded, int max)
    {
        // The label shows the current value and the gain, e.g. current 5, upgraded 8 gives "5+3".
        // The float casts below avoid integer division, where 5 / 10 would give 0.
        this.ProgressLabel.SetTextOnLabel(current.ToString() + "+" + (upgraded - current).ToString());
        float fill = (float)current / (float)max;
        SetBasicProgressSpriteDimensions(fill);
        float fill2 = (float)upgraded / (float)max;
        SetUpgradeProgressSpriteDimensions(fill2);
    }

    public void SetFormatedFilling(float current, float upgraded, float max)
    {
        // Same as the int overload, but both numbers use one decimal place and false is passed as
        // the label's second argument.
        this.ProgressLabel.SetTextOnLabel(current.ToString("0.0") + "+" + (upgraded - current).ToString("0.0"), false);
        float fill = current / max;
        SetBasicProgressSpriteDimensions(fill);
        float fill2 = upgraded / max;
        SetUpgradeProgressSpriteDimensions(fill2);
    }

    public void SetFormatedFillingProduction(float current, float upgraded, float max)
    {
        ProgressLabel.SetTextOnLabel(current.ToString("0.0") + "+" + (upgraded - current).ToString("0.0") + " / " + Singleton.TextManager.GetText("SHORT_HOUR"), false);
        float fill = current / max;
        SetBasicProgressSpriteDimensions(fill);
        float fill2 = upgraded / max;
        SetUpgradeProgressSpriteDimensions(fill2);
    }

    public void SetFormatedDecreasingFillingTime(float current, float upgraded, float max)
    {
        // The roles are swapped here: the basic bar shows the smaller upgraded time and the
        // upgrade bar the current time. The label reads as the current time minus the saving, both
        // truncated to whole seconds.
        this.ProgressLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)current) + "-" + Usefull.Time.GetFormattedTimeWith2SignificantUnitsForCounter((int)(current - upgraded)));
        float fill = upgraded / max;
        SetBasicProgressSpriteDimensions(fill);
        float fill2 = current / max;
        SetUpgradeProgressSpriteDimensions(fill2);
    }

    public void SetFilling(float current, float upgraded, float max)
    {
        float fill = current / max;
        SetBasicProgressSpriteDimensions(fill);
        float fill2 = upgraded / max;
        SetUpgradeProgressSpriteDimensions(fill2);
    }

    private void SetBasicProgressSpriteDimensions(float fill)
    {
        // Clamp01 keeps the width between 0 and the inner width; a fill of 1.3 gives the full 192
        // and a negative fill gives 0. The height always stays at the inner height.
        ProgressSpriteBasic.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(v2ProgressBarSize.x * Mathf.Clamp01(fill), v2ProgressBarSize.y);
    }

    private void SetUpgradeProgressSpriteDimensions(float fill)
    {
        ProgressSpriteUpgrade.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(v2ProgressBarSize.x * Mathf.Clamp01(fill), v2ProgressBarSize.y);
    }
}
