/*
 * Drives one stat row of a panel: a description label and a bar object whose progress-bar
 * component receives the values. Every setter fetches that component from
 * StatBarProgressBarControl at call time and forwards the numbers, so picking a setter only picks
 * which formatting method of ProgressBarControl or DoubleProgressBarControl runs. The three-value
 * setters need a DoubleProgressBarControl on the bar object; without one they only log a warning.
 */
using UnityEngine;

public class PrimaryStatControl : BaseControlContainer
{
    public GameObject StatDescription;

    public GameObject StatBarProgressBarControl;

    protected override void ShowInternal( float fadingTime )
    {
        base.ShowInternal( fadingTime );
    }

    protected override void HideInternal( float fadingTime )
    {
        base.HideInternal( fadingTime );
    }

    /// <summary>
    /// The int and float overloads of SetMinMaxText and SetAmountFormatedFilling all end in
    /// SetFormatedFilling, so they render alike. SetAmountText differs by calling
    /// SetUnformattedFilling instead.
    /// </summary>
    public void SetMinMaxText(int currentValue, int maxValue)
    {
        // The bar object must carry a ProgressBarControl for every two-value setter; GetComponent
        // is resolved anew on each call rather than cached.
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetFormatedFilling(currentValue, maxValue);
    }

    public void SetMinMaxText(float currentValue, float maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetFormatedFilling(currentValue, maxValue);
    }

    public void SetAmountText(int currentValue, int maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetUnformattedFilling(currentValue, maxValue);
    }

    public void SetAmountFormatedFilling(float currentValue, float maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetFormatedFilling(currentValue, maxValue);
    }

    public void SetAmountFormatedFilling(int currentValue, int maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetFormatedFilling(currentValue, maxValue);
    }

    public void SetAmountText(float currentValue, float maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetUnformattedFilling(currentValue, maxValue);
    }

    /// <summary>
    /// Routes to SetFormattedTimeFilling, so the pair goes through the bar's time formatting rather
    /// than plain number formatting.
    /// </summary>
    public void SetTimeAmountText(float currentValue, float maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetFormattedTimeFilling(currentValue, maxValue);
    }

    /// <summary>
    /// Routes to SetPerHour, the bar's per-hour presentation of the same pair of values.
    /// </summary>
    public void SetProductionText(float currentValue, float maxValue)
    {
        this.StatBarProgressBarControl.GetComponent<ProgressBarControl>().SetPerHour(currentValue, maxValue);
    }

    /// <summary>
    /// Only a bar object carrying DoubleProgressBarControl can show current, upgraded and max
    /// together. On any other bar the call changes nothing visible and only logs a warning, so a
    /// miswired stat row stays silent in the UI.
    /// </summary>
    public void SetCurrentUpgradedMaxText(int currentValue, int upgradedValue, int maxValue)
    {
        if (this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>() != null)
        {
            this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>().SetFormatedFilling(currentValue, upgradedValue, maxValue);
        }
        else
        {
            Debug.LogWarning("Only upgrade window offers dubleProgressBar");
        }
    }

    public void SetCurrentUpgradedMaxText(float currentValue, float upgradedValue, float maxValue)
    {
        if (this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>() != null)
        {
            this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>().SetFormatedFilling(currentValue, upgradedValue, maxValue);
        }
        else
        {
            Debug.LogWarning("Only upgrade window offers dubleProgressBar");
        }
    }

    //reverse order 
    public void SetCurrentUpgradedMaxProductionText(float currentValue, float upgradedValue, float maxValue)
    {
        if (this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>() != null)
        {
            this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>().SetFormatedFillingProduction(currentValue, upgradedValue, maxValue);
        }
        else
        {
            Debug.LogWarning("Only upgrade window offers dubleProgressBar");
        }
    }

    /// <summary>
    /// Same guard as the other three-value setters, routed to the decreasing-time variant of the
    /// double bar.
    /// </summary>
    public void SetCurrentUpgradedDecreasingTimeText(float currentValue, float upgradedValue, float maxValue)
    {
        if (this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>() != null)
        {
            this.StatBarProgressBarControl.GetComponent<DoubleProgressBarControl>().SetFormatedDecreasingFillingTime(currentValue, upgradedValue, maxValue);
        }
        else
        {
            Debug.LogWarning("Only upgrade window offers dubleProgressBar");
        }
    }

    /// <summary>
    /// Appends a colon and a space, so "Damage" is shown as "Damage: ". Callers pass the bare stat
    /// name.
    /// </summary>
    public void SetStatDescription(string stat)
    {
        this.StatDescription.GetComponent<TextFieldExtension>().SetTextOnLabel(stat + ": ");
    }
}
