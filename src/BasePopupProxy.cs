/*
 * Stands in for a popup whose prefab is loaded on demand. InitParameters primes the proxy as
 * hidden with the descriptor. ShowWindow marks it as show-in-progress and starts LoadPopupAsync on
 * the Singleton, which loads the prefab from Resources behind a LATE_LOAD curtain, instantiates it
 * hidden and has the popup manager swap the proxy for it. It then shows the real popup, invokes
 * the proxy callback and destroys the proxy object. PreloadWindowCoroutine repeats the loading
 * steps but only registers the hidden popup, without showing it.
 */
using System.Collections;
using UnityEngine;

public class BasePopupProxy : BasePopup
{
    /// <summary>
    /// Invoked on the proxy returned by ReplacePopupProxy after the loaded popup's ShowWindow, just
    /// before that proxy is destroyed.
    /// </summary>
    public PopupLoaded popupLoaded;

    /// <summary>
    /// Inits the parameters.
    /// </summary>
    /// <param name="descriptor">Popup descriptor.</param>
    /// <param name="popupParams">Popup parameters.</param>
    public void InitParameters(PopupManager.PopupDescriprtor descriptor, PopupParams popupParams = null)
    {
        this.popupType = descriptor.ePopupType;
        this.descriptor = descriptor;
        // The state is assigned directly instead of calling Hide, so the proxy counts as hidden
        // without running any hide logic, and the empty button array leaves the loops in Start and
        // OnDestroy with nothing to do.
        this._visibilityState = VisibilityState.HIDE;
        this.myButtons = new GameObject[0];
    }


    /// <summary>
    /// Shows the window.
    /// </summary>
    /// <param name="showParams">Show parameters.</param>
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // A second ShowWindow while loading only logs a warning, so each proxy starts at most one
        // load at a time.
        if (_visibilityState == VisibilityState.SHOW_IN_PROGRESS)
        {
            DebugUtils.LogWarning("Trying to show popup for a second time:" + popupType);
            return;
        }

        _visibilityState = VisibilityState.SHOW_IN_PROGRESS;

        // The coroutine runs on the Singleton rather than on this proxy, which LoadPopupAsync
        // destroys partway through.
        Singleton.Instance.StartCoroutine(LoadPopupAsync(showParams));
    }

    /// <summary>
    /// Preload window coroutine.
    /// </summary>
    /// <returns>The window coroutine.</returns>
    /// <param name="descriptor">Popup descriptor.</param>
    public static IEnumerator PreloadWindowCoroutine(PopupManager.PopupDescriprtor descriptor)
    {
        GameObject go = null;
        // The path is PopupsPath followed by the descriptor's windowName; if no asset is found, go
        // stays null and the else branch runs.
        ResourceRequest resourceRequest = Resources.LoadAsync(DataManager.PathData.PopupsPath + descriptor.windowName);
        yield return resourceRequest;
        if (resourceRequest.asset != null)
        {
            go = Instantiate(resourceRequest.asset) as GameObject;
            go.name = resourceRequest.asset.name;
        }

        yield return new WaitForEndOfFrame();

        if (go != null && Singleton.GuiManager.Popups != null)
        {
            BasePopup popup = go.GetComponent<BasePopup>();
            // Hide(0) hides the new popup instantly before it is parented and added to the
            // manager.
            popup.Hide(0);
            Singleton.GuiManager.Popups.LinkPopupToParent(go, descriptor.ePopupType);
            Singleton.GuiManager.Popups.AddPopup(popup);
        }
        else
        {
            // Without a popup manager the instance is destroyed, so no unregistered copy remains.
            if (go != null)
            {
                Destroy(go);
            }
        }

        yield break;
    }

    private IEnumerator LoadPopupAsync(PopupParams popupParams = null)
    {
        bool bShowCurtain = true;

        if (bShowCurtain)
        {
            Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.LATE_LOAD);
        }

        // The descriptor is looked up again from popupType, not taken from the field.
        PopupManager.PopupDescriprtor descriptor = PopupManager.GetPopupDescriptor(popupType);

        GameObject go = null;
        ResourceRequest resourceRequest = Resources.LoadAsync(DataManager.PathData.PopupsPath + descriptor.windowName);
        yield return resourceRequest;
        if (resourceRequest.asset != null)
        {
            go = Instantiate(resourceRequest.asset) as GameObject;
            go.name = resourceRequest.asset.name;
        }

        yield return new WaitForEndOfFrame();

        if (go != null && Singleton.GuiManager.Popups != null)
        {
            BasePopup popup = go.GetComponent<BasePopup>();
            popup.Hide(0);
            Singleton.GuiManager.Popups.LinkPopupToParent(go, popupType);

            // The manager puts the real popup in the proxy's place and returns the proxy instance
            // whose callback and GameObject are handled below.
            BasePopupProxy basePopupProxyClone = Singleton.GuiManager.Popups.ReplacePopupProxy(popup,
                popupType, popupParams);

            if (bShowCurtain)
            {
                // The curtain is removed before the real popup starts showing.
                Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.LATE_LOAD);
            }

            popup.ShowWindow(popupParams);

            if (basePopupProxyClone.popupLoaded != null)
            {
                basePopupProxyClone.popupLoaded();
            }

            // Only the proxy object is destroyed; the loaded popup stays registered in its place.
            Destroy(basePopupProxyClone.gameObject);

            // Show background mask.
            if (popup.IsShowOrShowInProgress() == true &&
                popup.maskEnable == true)
            {
                // The mask fades in over the same time as the popup, and only if the popup
                // actually began showing.
                Singleton.GuiManager.Popups.ShowBackgroundMask(true,
                                                    popupParams.fFadingTime,
                                                    false);
            }
        }
        else
        {
            // On failure, any instance is destroyed and the curtain is removed, so the screen is
            // not left blocked.
            if (go != null)
            {
                Destroy(go);
            }

            if (bShowCurtain)
            {
                Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.LATE_LOAD);
            }
        }

        yield break;
    }

}
