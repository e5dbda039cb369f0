/*
 * Shows the player's league: rank title, trophy badge, maximum loot bonus, league colours, and a
 * list of league players that loads asynchronously. ShowWindowInternal shows a spinner, subscribes
 * OnGetMyLeaguePlayersList to the league leaderboard event and requests the data. It then fills
 * the static fields from the player's trophy count. When the leaderboard arrives, the handler
 * hides the spinner and sizes the slide list. The tab buttons hide this popup at once and open the
 * matching leaderboard popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyLeaguePopup : BasePopup
{
	public class MyLeaguePopupParams : BasePopup.PopupParams
	{
		public MyLeaguePopupParams(	float fadeTime 	= 0.2f ):base(fadeTime)
		{
			
		}
	}

	public GameObject SlideContainer;
	public GameObject Spinner;
	public GameObject leagueNameLabel;
	public GameObject pagonControl;
	public GameObject maxLootBonusGold;
	public GameObject maxLootBonusMana;
	public GameObject backgroundInfo;
	public GameObject backgroundInfoGradient;

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			// Unsubscribes so LeaderboardManager stops calling back into a destroyed popup. The
			// IsValid check skips this when the singleton is already gone during teardown.
			Singleton.LeaderboardManager.OnLeagueLeaderboardRefreshedEvent -= 
				new LeaderboardManager.OnLeagueLeaderboardRefreshed(OnGetMyLeaguePlayersList);
		}
		
		base.OnDestroy();
	}
	
	public override void ShowWindow(PopupParams showParams)
	{
		base.ShowWindow(showParams);
		
		ShowWindowInternal(
		                   	((MyLeaguePopupParams)showParams).fFadingTime);
	}
	
	protected override void ShowWindowInternal(float fFadeTime)
	{
		base.ShowWindowInternal(fFadeTime);

		Spinner.GetComponent<BaseControl>().Activate(true);
		// Removes any earlier handler before subscribing, so each reopen keeps a single
		// handler on the event.
		Singleton.LeaderboardManager.OnLeagueLeaderboardRefreshedEvent -= 
				new LeaderboardManager.OnLeagueLeaderboardRefreshed(OnGetMyLeaguePlayersList);
		Singleton.LeaderboardManager.OnLeagueLeaderboardRefreshedEvent += 
				new LeaderboardManager.OnLeagueLeaderboardRefreshed(OnGetMyLeaguePlayersList);
		// Requested after subscribing, so a result delivered during this call still reaches the
		// handler; swapping the order could miss it.
		Singleton.LeaderboardManager.GetLeagueLeaderboard();

		// The trophy count drives everything below: rank index, reward, league index, title and
		// badge.
		int trophies 			= Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
		int rankIndex 			= Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(trophies);
		int maxLootBonuse 		= Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(rankIndex);

		int leagueIndex = Singleton.DataViewer.EconomyData.GetPlayerLeagueByTrophies(trophies);

		leagueNameLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(
   			Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(trophies), false, false, false, false);
		pagonControl.GetComponent<PagonControl>().SetPagon(trophies);
		// The same maxLootBonuse value is shown for both gold and mana.
		maxLootBonusGold.GetComponent<TextFieldExtension>().SetTextOnLabel(maxLootBonuse.ToString(), true, false, false, false);
		maxLootBonusMana.GetComponent<TextFieldExtension>().SetTextOnLabel(maxLootBonuse.ToString(), true, false, false, false);

		backgroundInfo.GetComponent<BaseGraphicControl>().SetColor(
			Singleton.GuiManager.GetLeagueColor(leagueIndex), true, true);
		backgroundInfoGradient.GetComponent<BaseGraphicControl>().SetColor(
			Singleton.GuiManager.GetLeagueGradientColor(leagueIndex), true, true);

		// Refreshes the clipping viewport after the content above has changed.
		SlideContainer.GetComponent<GUIClippingViewport>().Refresh();
	}
	
	private void OnGetMyLeaguePlayersList(List<LeaderboardList.LeaderboardPlayer> leaderboardList) {
		Spinner.GetComponent<BaseControl>().Activate(false);
		// Marks each existing slide control that has a LeaderboardPlayerControl as a my-league
		// entry before the list count is set.
		foreach (BaseSlideControl control in SlideContainer.GetComponent<SlideControlsContainer>().slideButtons) {
			if (control.GetComponent<LeaderboardPlayerControl>() != null) {
				control.GetComponent<LeaderboardPlayerControl>().leaderboardType = LeaderboardPlayerControl.EnumLeaderboardType.LEADERBOARD_MY_LEAGUE;
			}
		}
		// Only the Count of the received list is used here; the entries themselves are not read in
		// this handler.
		SlideContainer.GetComponent<SlideControlsContainer>().SetSlideControlsListCount(leaderboardList.Count);
	}
	
	protected override void OnWindowButtonClick(GameObject button)
	{
		base.OnWindowButtonClick(button);

		switch(button.name)
		{
			case "buttonLeagueInfo": {
				// Each tab button hides this popup with no fade and opens the target popup with a
				// zero fade time, so the switch is immediate. buttonMyLeague reopens this same
				// popup type.
				Hide(0f);
				Usefull.ShortCalls.ShowPopup(
					PopupManager.EPopupType.LEAGUE_INFO_POPUP, 
					new LeagueInfoPopup.LeagueInfoPopupParams(0f), false );
			}	break;
			case "buttonMyLeague": {
				Hide(0f);
				Usefull.ShortCalls.ShowPopup(
					PopupManager.EPopupType.MY_LEAGUE_POPUP, 
					new MyLeaguePopup.MyLeaguePopupParams(0f), false );
			}	break;
			case "buttonTopPlayers": {
				Hide(0f);
				Usefull.ShortCalls.ShowPopup(
					PopupManager.EPopupType.TOP_PLAYERS_POPUP, 
					new TopPlayersPopup.TopPlayersPopupParams(0f), false );				
			}	break;
			case "buttonClans": {
				Hide(0f);
				Usefull.ShortCalls.ShowPopup(
					PopupManager.EPopupType.CLANS_POPUP, 
					new ClansPopup.ClansPopupParams(0f), false );							
			}	break;				
			
		}
	}

}
