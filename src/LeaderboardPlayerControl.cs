/*
 * Shows one row of a leaderboard list. When the row gets its index, SetButtonID fetches the player
 * record for that index from either the player's league list or the global top list, depending on
 * leaderboardType. If a record comes back, the row fills its labels and colours in turn. If none
 * does, the row deactivates itself. The stored record is read again when the row's big button is
 * clicked, which opens that player's profile unless a tutorial is running.
 */
using UnityEngine;

public class LeaderboardPlayerControl : BaseSlideControl
{
    /// <summary>
    /// Picks which manager list SetButtonID reads and which position colouring SetPositionColor
    /// applies.
    /// </summary>
    public enum EnumLeaderboardType
    {
        LEADERBOARD_MY_LEAGUE,
        LEADERBOARD_TOP_PLAYERS
    }

    public EnumLeaderboardType leaderboardType;

    public GameObject playerName;

    public GameObject playerTitle;

    public GameObject playerPosition;

    public GameObject playerTrophies;

    public GameObject attacksWon;

    public GameObject attacksLost;

    public GameObject controlBackground;

    public GameObject trophiesBackground;

    public GameObject trophiesBackgroundGradient;

    public GameObject positionBackground;

    public GameObject positionBackgroundGradient;

    /// <summary>
    /// Alternating row colours chosen by whether the row index is even or odd.
    /// </summary>
    public Color colorBackgroundEven;

    public Color colorBackgroundOdd;

    /// <summary>
    /// Position colours for the top three rows of the global list, with the Secondary* colours used
    /// for the matching gradient.
    /// </summary>
    public Color colorPositionGold;

    public Color colorPositionSilver;

    public Color colorPositionBronze;

    public Color colorPositionDefault;

    /// <summary>
    /// Used only in the league view, for the row whose user id matches the logged-in user.
    /// </summary>
    public Color colorPositionMy;

    public Color colorPositionSecondaryGold;

    public Color colorPositionSecondarySilver;

    public Color colorPositionSecondaryBronze;

    public Color colorPositionSecondaryDefault;

    /// <summary>
    /// Filled by SetButtonID and null until then; SetLabels, the colour methods and the click
    /// handler all read it.
    /// </summary>
    private LeaderboardList.LeaderboardPlayer _leaderboardPlayerData;

    protected override void Start()
    {
        base.Start();
    }

    protected override void SetButtonID(int iButtonID)
    {
        base.SetButtonID(iButtonID);
        switch (leaderboardType)
        {
            case EnumLeaderboardType.LEADERBOARD_MY_LEAGUE:
                _leaderboardPlayerData = Singleton.LeaderboardManager.GetLeaderboarPlayerFromMyLeague(iButtonID);
                break;
            case EnumLeaderboardType.LEADERBOARD_TOP_PLAYERS:
                _leaderboardPlayerData = Singleton.LeaderboardManager.GetLeaderboarPlayerFromTopGlobal(iButtonID);
                break;
        }

        // When the manager returns no player for this index, the row is switched off instead of
        // being filled, so none of the label or colour methods run with a null record.
        if (_leaderboardPlayerData != null)
        {
            SetLabels();
            SetBackgroundColor();
            SetTrophiesColor();
            SetPositionColor();
        }
        else
        {
            Activate(false);
        }
    }

    private void SetLabels()
    {
        this.playerName.GetComponent<TextFieldExtension>().SetTextOnLabel(_leaderboardPlayerData.display_name);
        this.playerTitle.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(_leaderboardPlayerData.trophies));
        // The displayed position is the zero-based index plus one, e.g. index 0 shows "1.".
        this.playerPosition.GetComponent<TextFieldExtension>().SetTextOnLabel((_iButtonID + 1).ToString() + ".");
        this.playerTrophies.GetComponent<TextFieldExtension>().SetTextOnLabel(_leaderboardPlayerData.trophies.ToString());
        this.attacksWon.GetComponent<TextFieldExtension>().SetTextOnLabel(_leaderboardPlayerData.attacksWon.ToString());
        this.attacksLost.GetComponent<TextFieldExtension>().SetTextOnLabel(_leaderboardPlayerData.defencesWon.ToString());
    }

    private void SetBackgroundColor()
    {
        // Index 0 counts as even, so the first row uses colorBackgroundEven and rows then
        // alternate.
        if (_iButtonID % 2 == 0)
        {
            this.controlBackground.GetComponent<BaseGraphicControl>().SetColor(colorBackgroundEven);
        }
        else
        {
            this.controlBackground.GetComponent<BaseGraphicControl>().SetColor(colorBackgroundOdd);
        }
    }

    private void SetTrophiesColor()
    {
        // The league is derived from the trophy count, and both the background and its gradient
        // take that league's colours from GuiManager.
        int league = Singleton.DataViewer.EconomyData.GetPlayerLeagueByTrophies(_leaderboardPlayerData.trophies);
        this.trophiesBackground.GetComponent<BaseGraphicControl>().SetColor(Singleton.GuiManager.GetLeagueColor(league));
        this.trophiesBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(Singleton.GuiManager.GetLeagueGradientColor(league));
    }

    private void SetPositionColor()
    {
        if (leaderboardType == EnumLeaderboardType.LEADERBOARD_TOP_PLAYERS)
        {
            // Rank colours depend only on the row index: 0, 1 and 2 get gold, silver and bronze,
            // and every later index gets the default pair.
            switch (_iButtonID)
            {
                case 0:
                    {
                        positionBackground.GetComponent<BaseGraphicControl>().SetColor(colorPositionGold);
                        positionBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(colorPositionSecondaryGold);
                        break;
                    }
                case 1:
                    {
                        positionBackground.GetComponent<BaseGraphicControl>().SetColor(colorPositionSilver);
                        positionBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(colorPositionSecondarySilver);
                        break;
                    }
                case 2:
                    {
                        positionBackground.GetComponent<BaseGraphicControl>().SetColor(colorPositionBronze);
                        positionBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(colorPositionSecondaryBronze);
                        break;
                    }
                default:
                    {
                        positionBackground.GetComponent<BaseGraphicControl>().SetColor(colorPositionDefault);
                        positionBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(this.colorPositionSecondaryDefault);
                        break;
                    }
            }
        }
        else
        {
            //LEADERBOARD_MY_LEAGUE
            this.positionBackgroundGradient.GetComponent<BaseGraphicControl>().SetColor(colorPositionSecondaryDefault);
            // In the league view the gradient is always the default colour, and only the main
            // background marks the current user's own row.
            if (_leaderboardPlayerData.userId == Singleton.DataManager.Credentials.Id)
            {
                this.positionBackground.GetComponent<BaseGraphicControl>().SetColor(this.colorPositionMy);
            }
            else
            {
                this.positionBackground.GetComponent<BaseGraphicControl>().SetColor(colorPositionDefault);
            }
        }
    }

    protected override void OnInternalButtonClick(GameObject button)
    {
        base.OnInternalButtonClick(button);
        
        // Only a child named "bigButton" triggers an action here; clicks from other children are
        // passed to the base handler only.
        switch (button.name)
        {
            case "bigButton":
                {
                    // The profile popup is suppressed while a tutorial is in progress, so the
                    // click does nothing then.
                    if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
                    {
                        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP, new ProfilePopup.ProfilePopupParams(null, _leaderboardPlayerData.userId, 0.2f));
                    }
                    break;
                }
        }
    }
}
