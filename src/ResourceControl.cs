/*
 * Shows a resource amount, its maximum and a fill bar, and can count the shown amount toward a new
 * value frame by frame. SetResourceButton stores the target and the maximum. Without the spinner
 * it writes the value and fill at once; with it, Update steps from the last shown amount by
 * GetDeltaResourceTextSpinner until it reaches the target.
 */
using System;
using UnityEngine;
using static DataViewer;
using static DataManager;

/// <summary>
/// Control responsible for displaying current and max resource amount and amount rate
/// </summary>
public class ResourceControl : MonoBehaviour
{
    public TextFieldExtension CurrentAmountLabel;
    public TextFieldExtension MaxAmountLabel;
    public GameObject CurrentFillRateSprite;
    public GameObject ResourceIconSprite;
    public String MaxLabelLockitId = "RESOURCEMAXLABEL";
    public float MaxFillRateSpriteLength = 450.0f;
    
    private bool _bIsCountingInProgress = false;
    /// <summary>
    /// Last amount shown, which is where the next count starts.
    /// </summary>
    private int _iOldAmount = 0;
    private int _iNewResourceAmount = 0;
    private int _iMaxResourceCount = 5;

    protected void Update()
    {
        if (_bIsCountingInProgress)
        {
            // Each step is at most the remaining gap, so counting ends exactly on
            // _iNewResourceAmount.
            Int32 tmpCount = _iOldAmount + GetDeltaResourceTextSpinner(_iNewResourceAmount, _iOldAmount);

            if (CurrentAmountLabel != null)
            {
                CurrentAmountLabel.SetTextOnLabel(tmpCount.ToString(), true);
            }

            SetFillRateSprite(tmpCount / (float)_iMaxResourceCount);

            _iOldAmount = tmpCount;

            if (tmpCount == _iNewResourceAmount)
            {
                _bIsCountingInProgress = false;
            }
        }
    }

    public void SetResourceButton(int currentResourceAmount, int maxResourceAmount, bool textSpinnerEnabled = false)
    {
        // With the spinner on, the current label and fill are left to Update.
        _bIsCountingInProgress = textSpinnerEnabled;
        _iNewResourceAmount = currentResourceAmount;
        _iMaxResourceCount = maxResourceAmount;

        //update the text
        if (MaxAmountLabel != null)
        {
            MaxAmountLabel.SetTextOnLabel(GetMaxResourcesText(), true);
        }

        if (!textSpinnerEnabled)
        {
            if (this.CurrentAmountLabel != null)
            {
                this.CurrentAmountLabel.SetTextOnLabel(currentResourceAmount.ToString(), true);
            }

            SetFillRateSprite((float)currentResourceAmount / maxResourceAmount);

            _iOldAmount = currentResourceAmount;
        }
    }

    /// <summary>
    /// (0.f - 1.f)
    /// </summary>
    private void SetFillRateSprite(float fillRate)
    {
        if (CurrentFillRateSprite != null)
        {
            if (CurrentFillRateSprite.GetComponent<tk2dTiledSprite>() != null) //if we have tiled sprite
            {                
                // Width is the fill share of MaxFillRateSpriteLength at a fixed height of 5, so
                // 0.5 gives 225 of 450. A tiled sprite is used before a radial one.
                CurrentFillRateSprite.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(fillRate * MaxFillRateSpriteLength, 5);
            }
            else if (CurrentFillRateSprite.GetComponent<tk2dRadialSprite>() != null) //if we have radial sprite
            {
                CurrentFillRateSprite.GetComponent<tk2dRadialSprite>().VisibleAmount = (fillRate);
            }                    
        }
    }

    private int GetDeltaResourceTextSpinner(int newVal, int oldVal)
    {
        if (newVal != oldVal)
        {
            int delta = Mathf.Abs(newVal - oldVal);

            int returnVal = 0;

            // Step size grows with the gap by adding every threshold passed: a gap of 250 gives
            // 10+5+1 = 16, a gap of 50000 gives 1000+100+10+5+1 = 1116, and any gap of 10 or less
            // gives 1.
            if (delta > 100000)
            {
                returnVal += 10000;
            }

            if (delta > 10000)
            {
                returnVal += 1000;
            }

            if (delta > 1000)
            {
                returnVal += 100;
            }

            if (delta > 100)
            {
                returnVal += 10;
            }
                        
            if (delta > 10)
            {
                returnVal += 5;
            }

            if (delta > 0)
            {
                returnVal += 1;
            }
            
            if (returnVal > delta)
            {
                returnVal = delta;
            }

            // The sign follows the direction, so counting also works downward.
            if (newVal > oldVal)
            {
                return returnVal;
            }
            else
            {
                return -returnVal;
            }            
        }
        
        return 0;
    }

    public void ShakeIco(float shakeT, float pulseT)
    {
        ResourceIconSprite.GetComponent<ShakeBehaviour>().ShakeOnce(shakeT);
        // Pulse time is set to half of pulseT before the single pulse.
        ResourceIconSprite.GetComponent<PulseBehaviour>().pulseTime = pulseT / 2.0f;
        ResourceIconSprite.GetComponent<PulseBehaviour>().PulseOnce();
    }

    /// <summary>
    /// Get string for max resource according to database content.
    /// </summary>
    public string GetMaxResourcesText()
    {
        // Localized text for MaxLabelLockitId, a space, then the maximum stored by the last
        // SetResourceButton (5 before any call).
        return Singleton.TextManager.GetText(MaxLabelLockitId) + " " + _iMaxResourceCount.ToString(); //add numbers
    }
}
