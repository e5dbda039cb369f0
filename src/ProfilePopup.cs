/*
 * Shows a player's profile: name, id, rank title, trophies, battle statistics, producible
 * projectiles and a visit button. Passed profile data fills the window at once. A user id also
 * triggers a server request, and OnProfileLoaded fills the window again with the reply, so with
 * both the passed data shows first and is then overwritten. InitWindow records _userId, which the
 * visit button later uses to request that user's battle data. The projectile slots are created
 * once in Awake and reused on every fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfilePopup : BasePopup
{
    public class ProfilePopupParams : PopupParams
    {
        #region ========================== PARAM FIELDS ==========================
        /// <summary>
        /// When non-empty, ShowWindow requests this user's data from the server.
        /// </summary>
        public string sUserID;
        /// <summary>
        /// May be null; the window then stays unfilled until the server answers.
        /// </summary>
        public PlayerJSONProfile ProfileDataRef;
        #endregion

        #region ========================== CONSTRUCTOR ==========================
        public ProfilePopupParams(PlayerJSONProfile profileData, string userID, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            sUserID = userID;
            ProfileDataRef = profileData;
        }
        #endregion
    };

    #region ========================== LINKS FIELDS ==========================
    public GameObject PlayerPagon;
    public GameObject UserName;
    public GameObject UserID;
    public GameObject UserTitle;
    public GameObject UserTrophies;

    public ProjectileControlLayoutDesc AvailableProjectilesLayoutDesc;
    /// <summary>
    /// Fixed pool created in Awake. InitWindow shows the first N slots for N producible projectiles
    /// and hides the rest.
    /// </summary>
    private GameObject[] availableProjectilesControlTab;

    public GameObject DefensesWonLabel;
    public GameObject AttacksWonLabel;
    public GameObject DefensesLostLabel;
    public GameObject AttacksLostLabel;
    public GameObject SummaryWonLabel;
    public GameObject SummaryLostLabel;
    public GameObject AmmoUsedLabel;
    public GameObject WinsStreakLabel;
    public GameObject ThreeStarsWinsLabel;

    public GameObject VisitButton;
    #endregion

    /// <summary>
    /// Empty until InitWindow runs; buttonVisit passes it to the user-data request.
    /// </summary>
    private string _userId = string.Empty;

    //--------------------------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        // Runs once per instance, so every later ShowWindow reuses these controls instead of
        // creating new ones.
        AvailableProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref availableProjectilesControlTab);
    }

    //--------------------------------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
        }

        base.OnDestroy();
    }

    //--------------------------------------------------------------------------------------------------
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        ProfilePopupParams parameters = (ProfilePopupParams)showParams;
        // Fills the window from the passed data before any server request is made.
        ShowWindowInternal(parameters.ProfileDataRef, parameters.fFadingTime);

        if (!string.IsNullOrEmpty(((ProfilePopupParams)showParams).sUserID))
        {
            // Asynchronous: OnProfileLoaded runs later and replaces what the passed data showed.
            // null is passed as the error callback.
            ServerApi.GetUserData(((ProfilePopupParams)showParams).sUserID, OnProfileLoaded, null);
        }
    }

    //--------------------------------------------------------------------------------------------------
    protected void ShowWindowInternal(PlayerJSONProfile profileData, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        // Opened by user id alone (map slot, notification): the window fills when getUserData answers.
        if (profileData != null)
        {
            InitWindow(profileData);
        }
    }

    #region ========================== INIT WINDOW ==========================
    private void InitWindow(PlayerJSONProfile profileData)
    {
        _userId = profileData.userId;
        PlayerPagon.GetComponent<PagonControl>().SetPagon(profileData.trophies);
        
        UserName.GetComponent<TextFieldExtension>().SetTextOnLabel(profileData.username, true);
        UserID.GetComponent<TextFieldExtension>().SetTextOnLabel(profileData.userId, true);
        // The rank title comes from the trophy count, not from a field of the profile.
        UserTitle.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(profileData.trophies), true);
        UserTrophies.GetComponent<TextFieldExtension>().SetTextOnLabel(profileData.trophies.ToString(), true);

        // Each label is resized to its text. The parent rows are realigned only after every text
        // is set, so each row lays out against its final widths.
        DefensesWonLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.defencesWon.ToString(), 5.0f, DefensesWonLabel);
        AttacksWonLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.attacksWon.ToString(), 5.0f, AttacksWonLabel);
        DefensesLostLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.defencesLost.ToString(), 5.0f, DefensesLostLabel);
        AttacksLostLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.attacksLost.ToString(), 5.0f, AttacksLostLabel);
        // Totals are computed here; for example 12 defences won and 30 attacks won show 42.
        SummaryWonLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth((profileData.stats.defencesWon + profileData.stats.attacksWon).ToString(), 5.0f, SummaryWonLabel);
        SummaryLostLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth((profileData.stats.defencesLost + profileData.stats.attacksLost).ToString(), 5.0f, SummaryLostLabel);
        AmmoUsedLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.projectilesUsed.ToString(), 5.0f, AmmoUsedLabel);
        WinsStreakLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.winsStreak.ToString(), 5.0f, WinsStreakLabel);
        ThreeStarsWinsLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(profileData.stats.threeStarsWins.ToString(), 5.0f, ThreeStarsWinsLabel);

        // AlignControls(false) lays out each row again now that its label has a new width.
        DefensesWonLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        AttacksWonLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        DefensesLostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        AttacksLostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        SummaryWonLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        SummaryLostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        AmmoUsedLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        WinsStreakLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        ThreeStarsWinsLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);

        List<ProjectileManager.BaseProjectileData> achievedProjectiles = Singleton.ProjectileManager.GetPlayersProductibleProjectiles(profileData);
        // With 3 producible projectiles and 8 slots, slots 0–2 are activated and given data and
        // slots 3–7 are hidden. Projectiles beyond the slot count are not shown.
        for (int i = 0; i < availableProjectilesControlTab.Length; i++)
        {
            if (i < achievedProjectiles.Count)
            {
                availableProjectilesControlTab[i].GetComponent<BaseControl>().Activate(true);
                availableProjectilesControlTab[i].GetComponent<ProjectileControl>().SetProjectileData(achievedProjectiles[i]);
            }
            else
            {
                availableProjectilesControlTab[i].GetComponent<BaseControl>().Activate(false);
            }
        }

        // Compares the profile's userId with the signed-in credentials name; when they are equal
        // this is the player's own profile and visiting is hidden.
        if (_userId == Singleton.DataManager.Credentials.Name) // visit button visble only for other users profiles
        {
            VisitButton.GetComponent<BaseControl>().Activate(false);
        }
        else
        {
            VisitButton.GetComponent<BaseControl>().Activate(true);
        }
    }
    #endregion

    #region ========================== CALLBACK ==========================
    private void OnProfileLoaded(ServerRequest requestResult)
    {
        // Parses the response into a profile and refills the whole window, including _userId.
        PlayerJSONProfile profileData = requestResult.GetData<PlayerJSONProfile>();

        InitWindow(profileData);
    }
    #endregion

    #region ========================== BUTTONS ==========================
    //--------------------------------------------------------------------------------------------------
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        switch (button.name)
        {
            case "buttonVisit":
                // Starts the visit request and hides this popup with no fade, then shows the
                // search curtain. BattleUserLogic handles the response or the error.
                Usefull.Request.GetUserData(_userId, BattleUserLogic.OnVisitUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                Hide(0.0f);
                Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
                break;
        }
    }
    #endregion
}
