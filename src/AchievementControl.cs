/*
 * Fills one pooled row of a scrolling achievement list and lets the player claim its reward. When
 * the container assigns a row index, SetButtonID looks up the achievement at that position and
 * reads its reached step and reward. It then refreshes the stars, texts and progress bar, and
 * chooses which of the claim button, loot, progress bar or completed marker to show. Claiming pays
 * the reward and records the collected step. It then reruns SetButtonID with the same index, so
 * the row redraws from the updated profile data.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementControl : BaseSlideControl {
  public TextFieldExtension DescriptionLabel;
  public TextFieldExtension NameLabel;
  public TextFieldExtension RewardLabel;
  public TextFieldExtension RewardValueLabel;
  public TextFieldExtension RewardValueButtonLabel;

  public List<GameObject> ResultStars;
  public ProgressBarControl ProgresBar;

  public GameObject ClaimButton;
  public BaseControlContainer LootContainer;
  public GameObject AchievementCompleted;

  private string thisAchievement;
  /// <summary>
  /// Progress step the achievement has reached. SetButtonID compares it with the profile's
  /// lastCollectedReward to tell whether a reward is waiting. This class treats step 2 as the last
  /// one.
  /// </summary>
  protected int step;
  protected int reward;

  protected override void Start() {
    base.Start();
  }
  protected override void SetButtonID(int iButton) {
    base.SetButtonID(iButton);

    // Pooled rows past the end of the achievement list are deactivated, so the pool can be larger
    // than the list.
    if (iButton >= Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementsCount()) {
      Activate(false);
      return;
    }

    // AchievementsNameResolver is used in both directions. Here it turns the list entry into the
    // string key the data viewers take; in the reward and progress checks it turns that string
    // into the Achievements value that AppAchievementManager compares against.
    thisAchievement = Singleton.AppAchievementManager.AchievementsNameResolver(Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementFromPosition(iButton));
    step = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(thisAchievement);
    reward = Singleton.AppAchievementManager.GetPlayerReward(Singleton.AppAchievementManager.AchievementsNameResolver(thisAchievement));

    LightUpStars();
    SetName();
    SetDescription();
    SetReward();
    SetProgresBar();

    // A step that is reached but not collected shows only the claim button. Example: step 2 with
    // lastCollectedReward 1 offers a claim. After collecting, both are 2 and the completed marker
    // shows; any lower step that is already collected shows loot and progress instead.
    if (step > Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(thisAchievement).lastCollectedReward) {
      LootContainer.gameObject.GetComponent<BaseControl>().Hide(0);
      AchievementCompleted.GetComponent<BaseControl>().Hide(0);
      ProgresBar.gameObject.GetComponent<BaseControl>().Hide(0);
      ClaimButton.GetComponent<BaseControl>().Show(0);

    }
    else {
      if (step == 2) {
        ClaimButton.GetComponent<BaseControl>().Hide(0);
        LootContainer.gameObject.GetComponent<BaseControl>().Hide(0);
        ProgresBar.gameObject.GetComponent<BaseControl>().Hide(0);
        AchievementCompleted.GetComponent<BaseControl>().Show(0);
      }

      else {
        ClaimButton.GetComponent<BaseControl>().Hide(0);
        AchievementCompleted.GetComponent<BaseControl>().Hide(0);
        LootContainer.gameObject.GetComponent<BaseControl>().Show(0);
        ProgresBar.gameObject.GetComponent<BaseControl>().Show(0);
      }
    }

    RefreshParentVieprort();
  }
  private void SetName() {
    NameLabel.SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementName(thisAchievement), true);
  }
  private void SetDescription() {
    // This local shadows the field. The description follows the next step to collect and stops at
    // 2. Example: lastCollectedReward 0 shows the text for step 1.
    int step = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(thisAchievement).lastCollectedReward;

    if (step != 2) {
      step += 1;
    }
    //tady se menil Step, aby se menilo Description vzdy (protoze obsahuje hodnoty, to je nejjednodussi)
    DescriptionLabel.SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementDescriptionOnStep(thisAchievement, step), true);

  }
  private void SetReward() {

    RewardValueButtonLabel.SetTextOnLabel(reward.ToString(), true);
    RewardValueLabel.SetTextOnLabel(reward.ToString(), true);
    RewardLabel.SetTextOnLabel(Singleton.TextManager.GetText("ACHIV_REWARD"), true);
  }
  private void LightUpStars() {
    // Lights one more star than the collected count. Example: lastCollectedReward 1 gives 2, so
    // stars 0 and 1 get the first sprite and star 2 gets the second.
    int step = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(thisAchievement).lastCollectedReward;

    step += 1;

    for (int i = 0; i < 3; i++) {
      ResultStars[i].GetComponent<BaseControl>().Activate(true);
      if (i < step) {
        Usefull.Sprite.ChangeSprite(ResultStars[i], "star01", "");
      }

      else {
        Usefull.Sprite.ChangeSprite(ResultStars[i], "star02", "");

      }
    }
  }

  private void SetProgresBar() {
    int current = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(thisAchievement).currentProgress;
    int final = 0;

    // The target is the need for the next step, or for step 2 itself once it is reached, so a
    // finished achievement never asks for step 3.
    if (step != 2) {
      final = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementProgressNeedForStep(thisAchievement, step + 1);
    }
    else {
      final = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementProgressNeedForStep(thisAchievement, step);
    }

    // For achivDestruction the bar is forced to 0 of 1, whatever the stored progress.
    if(Singleton.AppAchievementManager.AchievementsNameResolver(thisAchievement) ==  AppAchievementManager.Achievements.achivDestruction)
    {
      current = 0;
      final = 1;
    }
    ProgresBar.SetFormatedFilling(current, final);
  }

  protected override void OnInternalButtonClick(GameObject button) {
    base.OnInternalButtonClick(button);

    switch (button.name) {
      case ("ClaimButton"): {
          if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress()) {

          
            GameObject sceneLayout = null;

            GameObject RubyIco = null;

            // Only the main and map scenes are handled. Each is told to ignore the coming currency
            // change and to refresh changed resources after 0.5 seconds with a spinner.
            if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN) {
              sceneLayout = GameObject.Find("MainSceneLayout");
              RubyIco = sceneLayout.GetComponent<MainSceneLayout>().RubyButton;

              sceneLayout.GetComponent<MainSceneLayout>().IgnoreNextResourceChange();
              sceneLayout.GetComponent<MainSceneLayout>().DelayedUpdateOnlyChangedResourcesWithSpinner(0.5f);
            }
            else if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP) {
              sceneLayout = GameObject.Find("MapSceneLayout");
              RubyIco = sceneLayout.GetComponent<MapSceneLayout>().RubyButton;

              sceneLayout.GetComponent<MapSceneLayout>().IgnoreNextResourceChange();
              sceneLayout.GetComponent<MapSceneLayout>().DelayedUpdateOnlyChangedResourcesWithSpinner(0.5f);
            }

            if (RubyIco.GetComponent<ResourceControl>() != null)
              RubyIco.GetComponent<ResourceControl>().ShakeIco(0.3f, 0.3f);

            // Currency is added before the step is recorded. lastCollectedReward is read after
            // SetAchievementLastCollectReward, so the posted request carries the updated step.
            Singleton.ResourceManager.AddHardCurrency(reward);
            Singleton.AppAchievementManager.SetAchievementLastCollectReward(Singleton.AppAchievementManager.AchievementsNameResolver(thisAchievement));

            var lastCollectStep = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(thisAchievement).lastCollectedReward;

            Usefull.Request.PostCollectAchievement(thisAchievement, reward, lastCollectStep, null, null);

            // Static flag on AchievementIndicatorControl, set from whether any achievement still
            // has a claimable reward.
            AchievementIndicatorControl.bNewAchievement = Singleton.AppAchievementManager.IsAnyRewardAvaliable();


            // Reruns setup with this row's own index, so the row switches from the claim view to
            // the loot or completed view.
            SetButtonID(_iButtonID);
          }
          break;
        }

    }

  }

}
