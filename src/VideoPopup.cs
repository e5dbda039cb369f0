/*
 * Offers the player a rewarded video for free gems. On show, the message is filled with the reward
 * amount and the currency name with its first letter capitalized. Either button records whether a
 * video ad was started and then hides the popup, and hiding raises VideoLounchedEvent with that
 * result.
 */
using UnityEngine;

using System;
public class VideoPopup : BasePopup
{

    // public members
    public GameObject MessageLabel;
    public delegate void VideoLaunched(bool result);
    /// <summary>
    /// Starting with an empty delegate lets Invoke run even when nothing has subscribed.
    /// </summary>
    public event VideoLaunched VideoLounchedEvent = delegate { };
    /// <summary>
    /// Becomes true only when the play button's ad call returns true. Showing the popup does not
    /// reset it.
    /// </summary>
    private bool _bVideoShowResult = false;

    #region PopupParams

    public class VideoPopupParams : PopupParams
    {
        public VideoPopupParams(float fadeTime = 0.2f):base(fadeTime){}
    }

    #endregion

    #region MonoBehaviour events

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    #endregion

    #region ShowOperation

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        ShowWindowInternal(((VideoPopupParams) showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        string rubiesText = Singleton<TextManager>.Instance.GetText("RESOURCENAMERUBIES");
        // Upper-cases only the first character, so "rubies" becomes "Rubies". An empty text would
        // throw here.
        rubiesText = rubiesText[0].ToString().ToUpper() + rubiesText.Substring(1);

        string text = Singleton<TextManager>.Instance.GetTextParametrized("MESSAGEPOPUPMASSAGE_19",
            Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetFreeGemsVideoAdReward().ToString(),
            rubiesText);

        MessageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(text);
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
        // Raised on every hide, including hides not caused by this popup's buttons.
        VideoLounchedEvent.Invoke (_bVideoShowResult);
    }
    #endregion


    #region Events handling
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        switch (button.name)
        {
            case "PlayVideoButton":
                _bVideoShowResult = Singleton<AdsManager>.Instance.TryToShowVideoAd(AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS);
                break;
           
            case "CancelButton":
                _bVideoShowResult = false;
                break;
        }

        // Every button hides the popup. A button with an unmatched name leaves the previous result
        // in place.
        Hide(0.2f);
    }
    #endregion

}
