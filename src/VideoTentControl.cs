/*
 * Runs a tent in the main scene where the player can watch a rewarded video ad for free gems. Once
 * the main scene finishes loading, OnSceneLoad enables the tent if no tutorial is running and the
 * ad source's limit isn't reached, places it beside the castle and hooks clicks. A click opens the
 * video popup. A launched video arms OnVideoAdClosed, and a rewarded close counts the view and
 * shows a story character popup. When that popup closes, the gems are granted with flying text and
 * resource effects. A screen-space notification button plus an indicator mark the tent while an ad
 * is available, and the tent puffs and fades once the limit is hit.
 */
using UnityEngine;

public class VideoTentControl : BaseControlContainer
{
	public GameObject TentObject;
	private GameObject characterPrefabInstance;
	public GameObject notificationPrefab;
	public GameObject IndicatorPrefab;
	public GameObject notificationAnchor;
	public Transform VisibilityCheckTransform;
	public GameObject characterAnchor;
	public GameObject characterAnimatorPrefab;
	
	/// <summary>
	/// Both are created together by ShowNotification(true) and destroyed together by
	/// ShowNotification(false); a non-null _notificationButton means the pair exists.
	/// </summary>
	GameObject _notificationButton = null;
	GameObject _indicatorGO = null;
	
	const float FADE_TIMEOUT = 0.4f;
	/// <summary>
	/// Shared by the F6 key and the limit-reached path; TentFadeTimeout is attached before each
	/// Start and detaches itself when it fires.
	/// </summary>
	Timer _tentFadeTimeout = new Timer();

	protected override void Start()
	{
		base.Start();

		// Creates the character only once and only when prefab and anchor are assigned; the later
		// Activate calls dereference characterPrefabInstance.
		if (characterPrefabInstance == null && characterAnimatorPrefab != null && characterAnchor != null)
		{
			// Read before reparenting and reapplied afterwards, because assigning transform.parent
			// keeps world scale and would otherwise change the local scale under the anchor.
			Vector3 originalScale = characterAnimatorPrefab.transform.localScale;
			characterPrefabInstance = Instantiate(characterAnimatorPrefab) as GameObject;
			
			characterPrefabInstance.transform.parent = characterAnchor.transform;
			characterPrefabInstance.transform.localScale = originalScale;
			characterPrefabInstance.transform.localPosition = Vector3.zero;
			// A container is added at runtime so the instance can be shown, hidden and activated
			// like the other controls.
			BaseControlContainer container = characterPrefabInstance.AddComponent<BaseControlContainer>();
			container.AddControlToParent(container);
			container.InitControl(false);
		}
		
		// Removed in OnDestroy; OnSceneLoad also removes itself after its first matching call.
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
		Singleton.AdsManager.onVideoAdPrepared += OnVideoAdPrepared;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		GetComponent<GUIWidgetInput>().onClick -= ClickAction;
		
		// Guards against the singleton already being gone during teardown, so the manager events
		// are detached only while it still exists.
		if(Singleton.IsValid)
		{
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
			Singleton.AdsManager.onVideoAdPrepared -= OnVideoAdPrepared;
			Singleton.AdsManager.onVideoAdClosed -= OnVideoAdClosed;
		}
	}

	const float EDGE_MARGIN = -14.0f;
	protected override void Update()
	{
		base.Update();

		// F6 plays the same puff-and-fade as reaching the ad limit; F7 shows the tent and
		// reactivates the character.
		if (Input.GetKeyDown(KeyCode.F6))
		{
			Singleton.ParticleManager.SpawnParticleControl("Puff_04", TentObject.transform.position, 10, 1.0f, true);
			_tentFadeTimeout.OnTimeElapsed += TentFadeTimeout;
			_tentFadeTimeout.Start(FADE_TIMEOUT);
		}
		else if (Input.GetKeyDown(KeyCode.F7))
		{
			TentObject.GetComponent<BaseControl>().Show(0.5f);
			characterPrefabInstance.GetComponent<BaseControl>().Activate(true);
		}
	}
	
	void TentFadeTimeout( )
	{
		// Detached on every firing because both F6 and the limit path add it before starting the
		// timer; left attached, later starts would run it more than once.
		_tentFadeTimeout.OnTimeElapsed -= TentFadeTimeout;
		TentObject.GetComponent<BaseControl>().Hide(0.5f);
		characterPrefabInstance.GetComponent<BaseControl>().Activate(false);
	}
	
	void LateUpdate()
	{
		// LateUpdate runs after all Update calls, so the button tracks the anchor's screen
		// position after everything has moved this frame.
		if (_notificationButton != null)
		{
			_notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(notificationAnchor.transform.position);
		}

	}

	void ShowNotification(bool bActive)
	{
		if (bActive)
		{
			// Repeated show requests keep the existing button and indicator instead of stacking
			// new ones.
			if (_notificationButton == null)
			{
				_notificationButton = Instantiate(notificationPrefab) as GameObject;
				MainSceneLayout targetLayout = FindObjectOfType<MainSceneLayout>();
				_notificationButton.transform.parent = targetLayout.transform;
				
				_notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(notificationAnchor.transform.position);
				
				_notificationButton.GetComponent<BaseControl>().InitControl(true);
				_notificationButton.GetComponent<BaseControl>().Activate(false);
				_notificationButton.GetComponent<BaseControl>().Show(0.2f);
				
				_indicatorGO = Instantiate(IndicatorPrefab) as GameObject;
				_indicatorGO.transform.parent = targetLayout.transform;
				_indicatorGO.GetComponent<ClickableIndicatorControl>().SetObjectRef(VisibilityCheckTransform.gameObject, targetLayout.bottomLefAnchor, targetLayout.topRightAnchor);
			}
		}
		else
		{
			if (_notificationButton != null)
			{
				// The fields are not cleared, but Unity's overloaded equality reports destroyed
				// objects as null, so a later ShowNotification(true) builds a new pair once
				// destruction completes at the end of the frame.
				Destroy(_notificationButton);
			}
			
			if (_indicatorGO != null)
			{
				Destroy (_indicatorGO);
			}
		}
	}

	/// <summary>
	/// True only while the tent is active in this scene; it keeps OnVideoAdPrepared from showing
	/// the notification on a disabled tent.
	/// </summary>
	private bool _bEnabled = false;
	
	private void ClickAction( GameObject gObj )
	{
        // Availability is checked again at click time rather than trusting the notification's
        // state.
        if (Singleton.AdsManager.IsVideoAdAvailable (AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS))
        {
            Usefull.ShortCalls.ShowPopupWithCallback(PopupManager.EPopupType.VIDEO_POPUP, new VideoPopup.VideoPopupParams(0.2f), OnVideoPopupOpened, true);
        }
        else
        {
            Usefull.ShortCalls.ShowCustomMessage("No video ad!", "Please try again later!");
        }
	}
	
	private void OnVideoPopupOpened()
	{
		// Remove-then-add keeps a single subscription when the popup opens more than once.
		Singleton.GuiManager.Popups.VideoPopup.VideoLounchedEvent -= VideoPopupCloseResult;
		Singleton.GuiManager.Popups.VideoPopup.VideoLounchedEvent += VideoPopupCloseResult;
	}
	
	private void VideoPopupCloseResult( bool result )
	{
		if(Singleton.GuiManager.Popups.VideoPopup != null)
		{
			Singleton.GuiManager.Popups.VideoPopup.VideoLounchedEvent -= VideoPopupCloseResult;
		}
		
		// Only a launched video (true) arms the ad-closed handler; false leaves the reward path
		// unhooked.
		if(result)
		{
			DebugUtils.Log("Register on video ad closed in video tent!");
			Singleton.AdsManager.onVideoAdClosed -= OnVideoAdClosed;
			Singleton.AdsManager.onVideoAdClosed += OnVideoAdClosed;
		}
	}

	private void OnVideoAdPrepared()
	{
		if (_bEnabled)
		{
			ShowNotification(true);
		}
	}
	
	private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
        // Reacts once, at the END phase of the main scene load, then detaches.
        if (sceneType == ScenesManager.ESceneType.SCENE_MAIN && phase == ScenesManager.LevelStatePhase.END)
		{
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
			
			if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress() 
                && !Singleton.AdsManager.IsVideoAdLimitReached (AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS))
			{
				_bEnabled = true;
				TentObject.GetComponent<BaseControl>().Activate(true);
				characterPrefabInstance.GetComponent<BaseControl>().Activate(true);
				
				GetComponent<GUIWidgetInput>().onClick += ClickAction;
				
				// Places the tent EDGE_MARGIN beyond the castle's smallest x: a center x of 100
				// and a width of 40 give 100 - 20 - 14 = 66.
				float positionX = Singleton.CastleManager.myCastle.GetCenterOfCastle().x - Singleton.CastleManager.myCastle.GetCastleSize().x / 2.0f + EDGE_MARGIN;

				gameObject.transform.localPosition = new Vector3(positionX, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);

                if (Singleton.AdsManager.IsVideoAdAvailable (AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS))
                {
                    ShowNotification(true);
                }
                else
                {
                    ShowNotification(false);
                }
			}
			else
			{
				_bEnabled = false;
				ShowNotification(false);
				TentObject.GetComponent<BaseControl>().Activate(false);
				characterPrefabInstance.GetComponent<BaseControl>().Activate(false);
			}
		}
	}
	
	private void OnVideoAdClosed(AdsManager.VideoAdShowResultEnum result)
	{
		DebugUtils.Log("on video ad closed event in video tent! Result: " + result.ToString());

        // Non-reward results return before unsubscribing, so the handler stays attached and a
        // later rewarded close is still processed.
        if (result != AdsManager.VideoAdShowResultEnum.VIDEO_AD_REWARD)
        {
            return;
        }

        Singleton.AdsManager.onVideoAdClosed -= OnVideoAdClosed;
		Singleton.AdsManager.IncreaseVideoAdWatchedFromSource(AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS);
		// Called here, before StoryCharacterPopupClose adds the gems.
		GameObject.Find("MainSceneLayout").GetComponent<MainSceneLayout>().IgnoreNextResourceChange();

        if (!Singleton.AdsManager.IsVideoAdAvailable(AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS))
        {
            ShowNotification(false);
        }

        // Reaching the limit retires the tent: notifications stop via _bEnabled, the puff plays,
        // the tent fades after FADE_TIMEOUT (0.4 s) and clicks are no longer handled.
        if (Singleton.AdsManager.IsVideoAdLimitReached(AdsManager.VideoAdSourceEnum.VIDEO_AD_FREE_GEMS))
        {
			_bEnabled = false;
			Singleton.ParticleManager.SpawnParticleControl("Puff_04", TentObject.transform.position, 10, 1.0f, true);
			_tentFadeTimeout.OnTimeElapsed += TentFadeTimeout;
			_tentFadeTimeout.Start(FADE_TIMEOUT);
			GetComponent<GUIWidgetInput>().onClick -= ClickAction;
		}
		
        // Gems are granted only when this popup closes, through OnStoryCharacterPopupOpened
        // hooking StoryCharacterPopupClose.
        Usefull.ShortCalls.ShowPopupWithCallback(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP, 
			new StoryCharacterTextPopup.StoryCharacterTextPopupParams(StoryCharacterTextPopup.StoryCharacter.SZLAUFA_SABINA, 
				StoryCharacterTextPopup.CharacterSide.LEFT, "VIDEO_WATCHED_TEXT1", 0.2f), 
			OnStoryCharacterPopupOpened,
			false
		);
	}
	
    private void OnStoryCharacterPopupOpened()
	{
		Singleton.GuiManager.Popups.StoryCharacterTextPopup.OnPopupClosed -= StoryCharacterPopupClose;
		Singleton.GuiManager.Popups.StoryCharacterTextPopup.OnPopupClosed += StoryCharacterPopupClose;
	}
	
	private void StoryCharacterPopupClose()
	{
		if(Singleton.GuiManager.Popups.StoryCharacterTextPopup != null)
		{
			Singleton.GuiManager.Popups.StoryCharacterTextPopup.OnPopupClosed -= StoryCharacterPopupClose;
		}

        // Refreshes the castle's resource data, then adds the configured reward locally, posts the
        // request and plays the text and flying effects; the reward value is read again for each
        // step.
        Singleton.DataManager.CastleManager.CallCastleDataRefresh(DataManager.CastleDataManager.CastleRefreshDataType.RESOURCES);
        Singleton.ResourceManager.AddHardCurrency(Singleton.DataManager.BalconomyManager.Viewer.GetFreeGemsVideoAdReward());
		Usefull.Request.PostFreeGemsCommercial();
        SpawnFlyParticleText(Singleton.DataManager.BalconomyManager.Viewer.GetFreeGemsVideoAdReward().ToString(), ResourceManager.ResourceType.RUBY);
		SpawnFlyResourcesPrefab();
		Singleton.BIManager.LogEvent<BIManager.RESOURCE_COLLECT_BAEVENT>( BIManager.RESOURCE_COLLECT_BAEVENT.VIDEO_AD_FREE_GEMS, "GEMS_AMOUNT", Singleton.DataManager.BalconomyManager.Viewer.GetFreeGemsVideoAdReward().ToString() );
	}

    private void SpawnFlyParticleText(string textToShow, ResourceManager.ResourceType resType)
	{
		MainSceneLayout targetLayout = FindObjectOfType<MainSceneLayout>();
		
		if(targetLayout != null)
		{
            // Loaded by resource path on each call; if the layout or the prefab is missing, no
            // text is shown.
            GameObject ParicleTextPref = Instantiate(Resources.Load("Prefabs/GUI/Controls/TextParticle")) as GameObject;
			if(ParicleTextPref != null)
			{
                ParicleTextPref.transform.parent = targetLayout.transform;

                // Converts the tent's world position into GUI space so the text starts over the
                // tent.
                ParicleTextPref.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(gameObject.transform.position);

                ParicleTextPref.GetComponent<TextParticle>().StartFlyEffect(textToShow, resType, this.gameObject, 1.0f, 0.3f);
			}
		}
	}
	
	private void SpawnFlyResourcesPrefab()
	{
		GameObject flyPref = Instantiate(Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl")) as GameObject;
		// Parented to the tent at local zero so the flight starts from the tent, with the gems
		// radial button found by name as its destination.
		flyPref.transform.parent = gameObject.transform;
		flyPref.transform.localPosition = Vector3.zero;
		flyPref.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
		GameObject targetObj = GameObject.Find("radialButtonGems");
		if (targetObj != null)
		{
			GameObject iconObject = targetObj.GetComponent<BaseControlContainer>().GetChildByName("resourceIco");
		}
		
		flyPref.GetComponent<FlyingResourceControl>().Init(targetObj);
	}
}
