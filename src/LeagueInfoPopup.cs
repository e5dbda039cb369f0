/*
 * Shows the league information page: the trophy count needed for each of seven leagues, the
 * top-rank loot bonus, and a description that names the top rank's title. All values are read from
 * the economy and balance viewers each time the window is shown, so they follow the current data.
 * Four buttons switch between this page and the My League, Top Players and Clans popups by hiding
 * this one at once and opening the other.
 */
using UnityEngine;

public class LeagueInfoPopup : BasePopup
{
    public GameObject league1TrophiesRequiredLabel;
    public GameObject league2TrophiesRequiredLabel;
    public GameObject league3TrophiesRequiredLabel;
    public GameObject league4TrophiesRequiredLabel;
    public GameObject league5TrophiesRequiredLabel;
    public GameObject league6TrophiesRequiredLabel;
    public GameObject league7TrophiesRequiredLabel;
    public GameObject maxLootBonusGold;
    public GameObject maxLootBonusMana;
    public GameObject leagueInfo;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        // Nothing is released here, so destruction only defers to the base class.
        if (Singleton.IsValid)
        { 
        }
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        // Expects LeagueInfoPopupParams. With another params type, the as-cast yields null.
        ShowWindowInternal((showParams as LeagueInfoPopupParams).fFadingTime);
    }
    /// <summary>
    /// Fills every label each time the window opens, so changes in economy data show on the next
    /// open.
    /// </summary>
    protected override void ShowWindowInternal(float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        // Each league label shows its required trophy count followed by "+". For example, a league
        // needing 400 trophies reads "400+". Leagues 1 through 7 are filled the same way on the
        // following lines.
        league1TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(1).ToString() + "+", false, false, false, false);
        league2TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(2).ToString() + "+", false, false, false, false);
        league3TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(3).ToString() + "+", false, false, false, false);
        league4TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(4).ToString() + "+", false, false, false, false);
        league5TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(5).ToString() + "+", false, false, false, false);
        league6TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(6).ToString() + "+", false, false, false, false);
        league7TrophiesRequiredLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRequiredTrophiesForLeague(7).ToString() + "+", false, false, false, false);

        // Both the gold and the mana bonus read the top rank's (21) reward, so the two labels
        // always show the same number.
        maxLootBonusGold.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(DataViewer.EconomyDataViewer.RANKS_COUNT).ToString(), true, false, false, false);
        maxLootBonusMana.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRankReward(DataViewer.EconomyDataViewer.RANKS_COUNT).ToString(), true, false, false, false);
        // The description text is filled in with the top rank's title, which goes with the max
        // bonus above.
        string pageText = Singleton.TextManager.GetTextParametrized("LEAGUE_DESCRIPTION_2", Singleton.DataViewer.EconomyData.GetRankTitle(DataViewer.EconomyDataViewer.RANKS_COUNT)); 
        // The description is written without the first flag that the bonus labels set to true.
        leagueInfo.GetComponent<TextFieldExtension>().SetTextOnLabel(pageText, false, false, false, false);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {

            // These four cases act as tabs between sibling popups. Each hides the current popup
            // with no fade and opens the target with a zero fade time, so the switch looks
            // instant.
            case "buttonLeagueInfo":
                Hide(0.0f);
                // This button reopens this same popup type after hiding it.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LEAGUE_INFO_POPUP, new LeagueInfoPopupParams(0f), false);
                break;
            case "buttonMyLeague":
                Hide(0.0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MY_LEAGUE_POPUP, new MyLeaguePopup.MyLeaguePopupParams(0f), false);
                break;
            case "buttonTopPlayers":
                Hide(0.0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.TOP_PLAYERS_POPUP, new TopPlayersPopup.TopPlayersPopupParams(0f), false);
                break;
            case "buttonClans":
                Hide(0.0f);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CLANS_POPUP, new ClansPopup.ClansPopupParams(0f), false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Carries only the fade time, which defaults to 0.2 seconds.
    /// </summary>
    public class LeagueInfoPopupParams : PopupParams
    {
        public LeagueInfoPopupParams(float fadeTime = 0.2f) : base(fadeTime) { }
    }
}
