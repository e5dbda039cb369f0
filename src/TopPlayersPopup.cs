/*
 * Shows the global top players leaderboard. On show it turns on the spinner, subscribes to the
 * refresh event and requests the list. When the list arrives, it hides the spinner, marks each
 * slide control that has a LeaderboardPlayerControl as the top players type, and sets the slide
 * list count. The league buttons hide this popup at once and open the matching league popup.
 */
using UnityEngine;

public class TopPlayersPopup : BasePopup
{
    public GameObject SlideContainer;
    public GameObject Spinner;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
            // The handler is removed only when the singleton is still valid.
            Singleton.LeaderboardManager.OnTopGlobalLeaderboardRefreshedEvent -= OnGetTopPlayersList;
        }

        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        ShowWindowInternal(((TopPlayersPopupParams)showParams).fFadingTime);
    }

    protected override void ShowWindowInternal(float fFadeTime)
    { 
        base.ShowWindowInternal(fFadeTime);

        Spinner.GetComponent<BaseControl>().Activate(true);

        // Any earlier subscription is removed before subscribing, so each reopen keeps a single handler
        // on the event.
        Singleton.LeaderboardManager.OnTopGlobalLeaderboardRefreshedEvent -= OnGetTopPlayersList;
        Singleton.LeaderboardManager.OnTopGlobalLeaderboardRefreshedEvent += OnGetTopPlayersList;
        // Requested after subscribing so that the refresh event reaches OnGetTopPlayersList.
        Singleton.LeaderboardManager.GetTopGlobalLeaderboard();
    }

    private void OnGetTopPlayersList(System.Collections.Generic.List<LeaderboardList.LeaderboardPlayer> leaderboardList)
    {
        Spinner.GetComponent<BaseControl>().Activate(false);

        // Sets the leaderboard type on the slide controls before the count is set below.
        foreach (BaseSlideControl slideControl in SlideContainer.GetComponent<SlideControlsContainer>().slideButtons)
        {
            if (slideControl.GetComponent<LeaderboardPlayerControl>() != null)
            {
                slideControl.GetComponent<LeaderboardPlayerControl>().leaderboardType = LeaderboardPlayerControl.EnumLeaderboardType.LEADERBOARD_TOP_PLAYERS;
            }
        }

        // Only the entry count is passed to the container; the player entries themselves are not
        // passed here.
        SlideContainer.GetComponent<SlideControlsContainer>().SetSlideControlsListCount(leaderboardList.Count);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "buttonLeagueInfo":
                // Each button hides this popup with no fade before opening the next one.
                Hide(0);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LEAGUE_INFO_POPUP, new LeagueInfoPopup.LeagueInfoPopupParams(0.0f), false);
                break;

            case "buttonMyLeague":
                Hide(0);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MY_LEAGUE_POPUP, new MyLeaguePopup.MyLeaguePopupParams(0.0f), false);
                break;

            case "buttonTopPlayers":
                Hide(0);
                // Reopens this same popup through the popup manager with a fade time of 0.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.TOP_PLAYERS_POPUP, new TopPlayersPopupParams(0.0f), false);
                break;

            case "buttonClans":
                Hide(0);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CLANS_POPUP, new ClansPopup.ClansPopupParams(0.0f), false);
                break;
        }
    }

    public class TopPlayersPopupParams : PopupParams
    {
        public TopPlayersPopupParams(float fadeTime = 0.2f)
            : base(fadeTime)
        {
        }
    }
}
