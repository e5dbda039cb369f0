/*
 * Shows a simple popup that fades in with the given time and hides itself with a 0.2 s fade when
 * the button named testButton is clicked.
 */
using UnityEngine;

public class SketchPopup : BasePopup
{
    protected override void Awake()
    {
        base.Awake();
    }
    
    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
        }

        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // The params must be a SketchPopupParams, or the cast throws InvalidCastException.
        ShowWindowInternal(((SketchPopupParams)showParams).fSketchData, 
                            ((SketchPopupParams)showParams).fFadingTime);
    }
    
    protected void ShowWindowInternal(float fSketchData, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
    }
    
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "testButton":
                Hide(0.2f);
                break;
        }
    }

    /// <summary>
    /// Carries one float value and the fade time, which defaults to 0.2 s.
    /// </summary>
    public class SketchPopupParams : PopupParams
    {
        public float fSketchData;

        public SketchPopupParams(float fSketchDataParam, float fadeTime = 0.2f) : base(fadeTime)
        {
            fSketchData = fSketchDataParam;
        }
    }
}
