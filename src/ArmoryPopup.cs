/*
 * Armory window that lists the projectiles producible at the room's level and pages through the
 * production queue. It also shows ammo slots, mana and gem counts, a countdown, and premium and
 * video-ad buttons that shorten production. ShowWindow unpacks ArmoryPopupParams into
 * ShowWindowInternal, which stores the room, fills every control and subscribes to storage,
 * resource, ad and production events; HideInternal removes most of these subscriptions. Production
 * events raised by the controls are forwarded to ProjectileManager to queue or cancel a
 * projectile, and the queue and production controls are then rebuilt. Start caches the timer
 * labels that ShowWindowInternal and UpdateInternal write to, so Start must run before the window
 * is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArmoryPopup : BasePopup
{
	/// <summary>
	/// Queue page size, used by the left arrow check below.
	/// </summary>
	private const int AMMO_QUEUE_SIZE = 5;

	public GameObject AmmoSlotsProgressBar;

	public GameObject ProductionContainer;

	public GameObject QueueContainer;

	public GameObject EmptyQueueLabel;

	public GameObject QueueLeftArrowButton;

	public GameObject QueueRightArrowButton;

	public GameObject PremiumButton;

	public GameObject VideoButton;

	public GameObject ProductionProjectilesLayoutDesc;

	public GameObject QueueProjectilesLayoutDesc;

	public GameObject ManaContainer;

	public GameObject GemsContainer;

	public GameObject StorageButton;

	public GameObject TimerContainer;

	/// <summary>
	/// Room passed in through ArmoryPopupParams; its Level selects the production list and appears
	/// in the title.
	/// </summary>
	private DataManager.CastleDataManager.CastleData.RoomData _roomRef;

	private TextFieldExtension totalTimeLabel;

	private GameObject timerLabel;

	/// <summary>
	/// Queue index shown in the first queue control; the arrow buttons move it by one and
	/// UpdateProductionQueueControls reads it.
	/// </summary>
	private int _iQueueShowedPositionStart;

	private GameObject[] ProjectileProductionControlTab;

	private GameObject[] ProjectileQueueControlTab;

	/// <summary>
	/// Kept from the show parameters so that refreshes triggered by production events keep the same
	/// info-button visibility.
	/// </summary>
	private bool _bShowInfoButtons;

	public ArmoryPopup()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		// Both control arrays are created once here; PrepareWindowObjects fills the production
		// controls only when their count equals the producible list's count.
		this.ProductionProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref this.ProjectileProductionControlTab);
		this.QueueProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref this.ProjectileQueueControlTab);
	}

	protected override void Start()
	{
		base.Start();
		// Cached here because ShowWindowInternal and UpdateTotalTimeLabel write to these labels on
		// every show and every update.
		this.timerLabel = this.TimerContainer.GetComponent<BaseControlContainer>().GetChildByName("TimeToFinishLabel");
		this.totalTimeLabel = this.TimerContainer.GetComponent<BaseControlContainer>().GetChildByName("TimeCounterLabel").GetComponent<TextFieldExtension>();
	}

	protected override void UpdateInternal()
	{
		base.UpdateInternal();
		// The countdown is rewritten on each UpdateInternal call rather than in response to an
		// event.
		this.UpdateTotalTimeLabel();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void ShowWindow(BasePopup.PopupParams showParams)
	{
		base.ShowWindow(showParams);
		this.ShowWindowInternal(((ArmoryPopup.ArmoryPopupParams)showParams).RoomRef, ((ArmoryPopup.ArmoryPopupParams)showParams).ShowInfoButtons, ((ArmoryPopup.ArmoryPopupParams)showParams).fFadingTime);
	}

	protected void ShowWindowInternal(DataManager.CastleDataManager.CastleData.RoomData armoryRef, bool showInfoButtons, float fFadeTime)
	{
		base.ShowWindowInternal(fFadeTime);
		this._roomRef = armoryRef;
		GameObject popupLabel = this.popupBaseControls.GetComponent<PopupBaseControl>().popupLabel;
		// The title is the ROOM_ARMORY text, followed by the LEVELINFO text and the level number
		// in parentheses.
		popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(string.Concat(Singleton<TextManager>.Instance.GetText("ROOM_ARMORY"), "(", Singleton<TextManager>.Instance.GetText("LEVELINFO"), this._roomRef.Level.ToString(), ")"), true, false, false, false);
		this._bShowInfoButtons = showInfoButtons;
		this.timerLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton<TextManager>.Instance.GetText("ARMORYTIMETOFINISH"), true, false, false, false);
		this.PrepareWindowObjects(this._bShowInfoButtons);
		this.UpdateProductionQueueControls();
		this.RefreshResourceLabels();
		// Each handler is removed before it is added, so showing the window again without hiding
		// it leaves a single subscription.
		Singleton<ProjectileManager>.Instance.OnStorageAmmoChangeEvent -= new ProjectileManager.StorageAmmoChangeEvent(this.OnPlayerAmmoChange);
		Singleton<ProjectileManager>.Instance.OnStorageAmmoChangeEvent += new ProjectileManager.StorageAmmoChangeEvent(this.OnPlayerAmmoChange);
		Singleton<ResourceManager>.Instance.OnResourceCountChanged -= new ResourceManager.ResourceCountChanged(this.OnResourceCountChanged);
		Singleton<ResourceManager>.Instance.OnResourceCountChanged += new ResourceManager.ResourceCountChanged(this.OnResourceCountChanged);
		Singleton<AdsManager>.Instance.onVideoAdPrepared -= new AdsManager.OnVideoAdPrepared(this.OnVideoAdAvailable);
		Singleton<AdsManager>.Instance.onVideoAdPrepared += new AdsManager.OnVideoAdPrepared(this.OnVideoAdAvailable);
		Singleton<AdsManager>.Instance.onVideoAdClosed -= new AdsManager.OnAdCloseWithRewardDelegate(this.OnVideoAdClosed);
		Singleton<AdsManager>.Instance.onVideoAdClosed += new AdsManager.OnAdCloseWithRewardDelegate(this.OnVideoAdClosed);
		Singleton<SiEventManager>.Instance.UnregisterEventHandler<ProjectileManager.ProjectileProductionEvent>(new SiEventManager.SiEventHandler<ProjectileManager.ProjectileProductionEvent>(this.OnProductionProjectileEvent));
		Singleton<SiEventManager>.Instance.RegisterEventHandler<ProjectileManager.ProjectileProductionEvent>(new SiEventManager.SiEventHandler<ProjectileManager.ProjectileProductionEvent>(this.OnProductionProjectileEvent));
		if (Singleton<DataManager>.Instance.ProfileManager.Viewer.IsTutorialInProgress())
		{
			this.StorageButton.GetComponent<BaseControl>().Activate(false);
			return;
		}
		this.StorageButton.GetComponent<BaseControl>().Activate(true);
	}

	protected override void HideInternal(float fadingTime)
	{
		base.HideInternal(fadingTime);
		Singleton<ProjectileManager>.Instance.OnStorageAmmoChangeEvent -= new ProjectileManager.StorageAmmoChangeEvent(this.OnPlayerAmmoChange);
		Singleton<AdsManager>.Instance.onVideoAdPrepared -= new AdsManager.OnVideoAdPrepared(this.OnVideoAdAvailable);
		Singleton<AdsManager>.Instance.onVideoAdClosed -= new AdsManager.OnAdCloseWithRewardDelegate(this.OnVideoAdClosed);
		Singleton<SiEventManager>.Instance.UnregisterEventHandler<ProjectileManager.ProjectileProductionEvent>(new SiEventManager.SiEventHandler<ProjectileManager.ProjectileProductionEvent>(this.OnProductionProjectileEvent));
	}

	private void PrepareWindowObjects(bool showInfo)
	{
		this.UpdateAmmoSlotsLabel();
		// The ammo label is refreshed before the count check below, so it updates even when the
		// controls are left untouched.
		List<ProjectileManager.ProjectileProducibility> list = Singleton<ProjectileManager>.Instance.GetProductionListForArmoryLevel(this._roomRef.Level);
		// Free capacity is total minus stored minus in production. Example: total 50, stored 20
		// and producing 12 give 18, so a projectile needing 20 space is grayed out even if it is
		// producible.
		int totalAmmoCapacity = Singleton<DataManager>.Instance.CastleManager.Viewer.GetTotalAmmoCapacity() - Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInStorage() - Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInProduction();
		// Controls map to list entries by index, so a length mismatch skips filling them entirely.
		if (list.Count != this.ProjectileProductionControlTab.Length)
		{
			return;
		}
		for (int i = 0; i < this.ProjectileProductionControlTab.Length; i++)
		{
			this.ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().SetProjectileData(list[i].projectileData);
			if (!list[i].Productibility || list[i].projectileData.SpaceRequirement > totalAmmoCapacity)
			{
				this.ProjectileProductionControlTab[i].GetComponent<BaseControl>().SetGrayedOut(true);
			}
			else
			{
				this.ProjectileProductionControlTab[i].GetComponent<BaseControl>().SetGrayedOut(false);
			}
			// Info-button visibility follows the flag passed in, regardless of the grayed state.
			this.ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().InfoButton.GetComponent<BaseControl>().Activate(showInfo);
		}
	}

	private void RefreshResourceLabels()
	{
		if (this.ManaContainer != null)
		{
			this.ManaContainer.GetComponent<ResourceControl>().SetResourceButton(Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), Singleton<ResourceManager>.Instance.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), false);
		}
		if (this.GemsContainer != null)
		{
			// Gems are given a capacity of 0, unlike mana, and the parent container is realigned
			// after the gem value is set.
			this.GemsContainer.GetComponent<ResourceControl>().SetResourceButton(Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, false);
			this.GemsContainer.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
		}
	}

	private void UpdateAmmoSlotsLabel()
	{
		// The fill counts stored and in-production ammo together against total capacity, whereas
		// the storage popup counts only stored ammo.
		this.AmmoSlotsProgressBar.GetComponent<ProgressBarControl>().SetFormatedFilling(Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInStorage() + Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInProduction(), Singleton<DataManager>.Instance.CastleManager.Viewer.GetTotalAmmoCapacity());
	}

	private void UpdateProductionQueueControls()
	{
		List<ProjectileManager.BaseProjectileData> productionQueue = Singleton<ProjectileManager>.Instance.GetProductionQueue();
		// For an empty queue, both arrows are turned off, every queue control is hidden and the
		// empty label is shown.
		if (productionQueue.Count <= 0)
		{
			this.QueueLeftArrowButton.GetComponent<BaseControl>().Activate(false);
			this.QueueRightArrowButton.GetComponent<BaseControl>().Activate(false);
			for (int i = 0; i < this.ProjectileQueueControlTab.Length; i++)
			{
				this.ProjectileQueueControlTab[i].GetComponent<BaseControl>().Hide(0.2f);
			}
			this.EmptyQueueLabel.GetComponent<BaseControl>().Activate(true);
		}
		else
		{
			// The left arrow shows only when more than AMMO_QUEUE_SIZE (5) entries remain from the
			// offset onward. For example, with 8 queued and offset 2, 6 remain, so it shows.
			if (productionQueue.Count - this._iQueueShowedPositionStart <= AMMO_QUEUE_SIZE)
			{
				this.QueueLeftArrowButton.GetComponent<BaseControl>().Activate(false);
			}
			else
			{
				this.QueueLeftArrowButton.GetComponent<BaseControl>().Activate(true);
			}
			// The right arrow shows whenever the view is offset from the queue start, which lets
			// the player page back.
			if (this._iQueueShowedPositionStart > 0)
			{
				this.QueueRightArrowButton.GetComponent<BaseControl>().Activate(true);
			}
			else
			{
				this.QueueRightArrowButton.GetComponent<BaseControl>().Activate(false);
			}
			this.EmptyQueueLabel.GetComponent<BaseControl>().Activate(false);
			for (int j = 0; j < this.ProjectileQueueControlTab.Length; j++)
			{
				// Control j shows queue entry j plus the offset when that index exists. Example:
				// with 8 queued and offset 2, five controls show entries 2 to 6, and entry 7 needs
				// the left arrow.
				if (productionQueue.Count - 1 - j - this._iQueueShowedPositionStart >= 0)
				{
					this.ProjectileQueueControlTab[j].GetComponent<BaseControl>().Show(0.2f);
					this.ProjectileQueueControlTab[j].GetComponent<ProjectileControl>().SetProjectileData(productionQueue[j + this._iQueueShowedPositionStart]);
				}
				else
				{
					this.ProjectileQueueControlTab[j].GetComponent<BaseControl>().Hide(0.2f);
				}
				// Only the control showing queue entry 0 gets the progress bar, so none has it
				// once the offset is above 0.
				this.ProjectileQueueControlTab[j].GetComponent<ProjectileControl>().EnableProductionProgressBar(j + this._iQueueShowedPositionStart == 0);
			}
		}
		// Both buttons depend on the remaining production time, so they are refreshed after any
		// queue change.
		this.UpdatePremiumButton();
		this.UpdateVideoAdButton();
	}

	private void UpdatePremiumButton()
	{
		this.PremiumButton.GetComponent<PremiumButton>().ButtonState = global::PremiumButton.EPremiumButtonState.FINISH_IMMEDIATLY_PRODUCTION;
		float totalProductionTime = Singleton<ProjectileManager>.Instance.GetTotalProductionTime();
		// When nothing is in production, the button is hidden rather than grayed out.
		if (totalProductionTime <= 0f)
		{
			this.PremiumButton.GetComponent<BaseControl>().Hide(0.2f);
			return;
		}
		this.PremiumButton.GetComponent<BaseControl>().Show(0.2f);
		this.PremiumButton.GetComponent<PremiumButton>().SetPremiumButton(totalProductionTime, "armoryProductionFinish");
	}

	private void UpdateVideoAdButton()
	{
		float totalProductionTime = Singleton<ProjectileManager>.Instance.GetTotalProductionTime();
		// Hidden during the tutorial, when nothing is being produced, or when no armory video ad
		// is ready; OnVideoAdAvailable calls this again once an ad is prepared.
		if (Singleton<DataManager>.Instance.ProfileManager.Viewer.IsTutorialInProgress() || totalProductionTime <= 0f || !Singleton<AdsManager>.Instance.IsVideoAdAvailable(AdsManager.VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION))
		{
			this.VideoButton.GetComponent<BaseControl>().Hide(0.2f);
			return;
		}
		this.VideoButton.GetComponent<BaseControl>().Show(0.2f);
		// Logged on every call that shows the button, which includes each queue refresh and each
		// ad-prepared notification.
		Singleton<BIManager>.Instance.LogEvent(BIManager.TRANSACTION_BAEVENT.BOOST_AMMO_PRODUCTION_FOR_AD_WATCH, "BOOST AMMO FOR AD", "BUTTON SHOW");
	}

	private void UpdateTotalTimeLabel()
	{
		float totalProductionTime = Singleton<ProjectileManager>.Instance.GetTotalProductionTime();
		if (totalProductionTime <= 0f)
		{
			this.totalTimeLabel.SetTextOnLabel("00:00:00", true, false, false, false);
			return;
		}
		// One second is added before formatting, so a fraction left shows as the next whole
		// second. Example: 59.4 seconds becomes 60.4 and shows as 00:01:00, and 0.5 shows as
		// 00:00:01 rather than 00:00:00.
		TimeSpan timeSpan = TimeSpan.FromSeconds((double)(totalProductionTime + 1f));
		this.totalTimeLabel.SetTextOnLabel(string.Concat(new string[] { timeSpan.Hours.ToString("D2"), ":", timeSpan.Minutes.ToString("D2"), ":", timeSpan.Seconds.ToString("D2") }), true, false, false, false);
	}

	private void OnPlayerAmmoChange(List<ProjectileManager.BaseProjectileData> playerStoredProjectilesList)
	{
		this.UpdateAmmoSlotsLabel();
	}

	private void OnResourceCountChanged()
	{
		this.RefreshResourceLabels();
	}

	protected override void OnWindowButtonClick(GameObject button)
	{
		base.OnWindowButtonClick(button);
		string name = button.name;
		// The left arrow raises the offset to show later queue entries and the right arrow lowers
		// it; each arrow is active only while that move stays inside the queue.
		if (name == "LeftArrowButton")
		{
			this._iQueueShowedPositionStart++;
			this.UpdateProductionQueueControls();
			return;
		}
		if (name == "RightArrowButton")
		{
			this._iQueueShowedPositionStart--;
			this.UpdateProductionQueueControls();
			return;
		}
		if (name == "buttonPremium")
		{
			this.PremiumButton.GetComponent<PremiumButton>().ShowPopup();
			return;
		}
		if (name == "StorageButton")
		{
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.AMMO_STORAGE_POPUP, new AmmoStoragePopup.AmmoStoragePopupParams(0.2f), true);
			return;
		}
		if (name != "buttonVideo")
		{
			return;
		}
		// The reward itself is applied in OnVideoAdClosed; here only whether the ad could start is
		// logged.
		if (Singleton<AdsManager>.Instance.TryToShowVideoAd(AdsManager.VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION))
		{
			Singleton<BIManager>.Instance.LogEvent(BIManager.TRANSACTION_BAEVENT.BOOST_AMMO_PRODUCTION_FOR_AD_WATCH, "BOOST AMMO FOR AD", "PLAY VIDEO");
			return;
		}
		Singleton<BIManager>.Instance.LogEvent(BIManager.TRANSACTION_BAEVENT.BOOST_AMMO_PRODUCTION_FOR_AD_WATCH, "BOOST AMMO FOR AD", "CANT PLAY VIDEO");
	}

	protected override void OnWindowGreyedOutButtonClick(GameObject button)
	{
		base.OnWindowGreyedOutButtonClick(button);
		if (button.name != "buttonPremium")
		{
			return;
		}
		// Tapping the grayed premium button shows the SIMPLE_MESSAGE_TEXT_9 text in red.
		Usefull.ShortCalls.ShowSimpleMessageText(Singleton<TextManager>.Instance.GetText("SIMPLE_MESSAGE_TEXT_9"), Color.red, true);
	}

	private void OnProductionProjectileEvent(ProjectileManager.ProjectileProductionEvent productionEvent)
	{
		switch (productionEvent.ProjectileProductionEventType)
		{
			case ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_ADDED_TO_QUEUE:
			{
				// Queue changes requested by the controls are applied here, and the window is then
				// rebuilt from ProjectileManager's state.
				Singleton<ProjectileManager>.Instance.ProduceProjectile(productionEvent.ProducedProjectile);
				break;
			}
			case ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_REMOVED_FROM_QUEUE:
			{
				int projectilePositionInQueue = Singleton<ProjectileManager>.Instance.GetProjectilePositionInQueue(productionEvent.ProducedProjectile);
				// A position of -1 means the projectile is not in the queue, so nothing is
				// cancelled, but the refresh below still runs.
				if (projectilePositionInQueue != -1)
				{
					Singleton<ProjectileManager>.Instance.CancelProducingProjectile(productionEvent.ProducedProjectile, projectilePositionInQueue);
				}
				break;
			}
		}
		this.UpdateProductionQueueControls();
		// The production list is regraded after the queue changes because queued ammo reduces the
		// free capacity it checks.
		this.PrepareWindowObjects(this._bShowInfoButtons);
	}

	private void OnVideoAdAvailable()
	{
		this.UpdateVideoAdButton();
	}

	private void OnVideoAdClosed(AdsManager.VideoAdShowResultEnum result)
	{
		// Production time is reduced only for the reward result, by the percentage from balance
		// data, and the watch is counted for the armory source; every result is logged.
		if (result == AdsManager.VideoAdShowResultEnum.VIDEO_AD_REWARD)
		{
			Singleton<ProjectileManager>.Instance.ReduceProductionTimeByPercentage(Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetVideoAdAmmoProductionTimeReduce());
			Singleton<AdsManager>.Instance.IncreaseVideoAdWatchedFromSource(AdsManager.VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION);
		}
		Debug.Log(string.Concat("OnVideoAdClosed: ", result));
		Singleton<BIManager>.Instance.LogEvent(BIManager.TRANSACTION_BAEVENT.BOOST_AMMO_PRODUCTION_FOR_AD_WATCH, "BOOST AMMO FOR AD", string.Concat("RESULT: ", result));
	}

	public void TutorialModifyProjectileButton(ProjectileManager.ProjectileGenericType type, TutorialManager.ETutorialControlType tutorialControlType)
	{
		// Uses the first production control whose projectile matches the type; if none matches,
		// nothing changes.
		for (int i = 0; i < this.ProjectileProductionControlTab.Length; i++)
		{
			if (this.ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().GetProjectileData().GetProjectileGenericType() == type)
			{
				TutorialControl component = this.ProjectileProductionControlTab[i].GetComponent<TutorialControl>();
				if (component == null)
				{
					// A TutorialControl is added only when the control has none, so repeated calls
					// reuse it.
					component = this.ProjectileProductionControlTab[i].AddComponent<TutorialControl>();
				}
				component.tutorialControlType = tutorialControlType;
				int totalAmmoCapacity = Singleton<DataManager>.Instance.CastleManager.Viewer.GetTotalAmmoCapacity() - Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInStorage() - Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInProduction();
				// Amount becomes how many projectiles fit into free capacity, using integer
				// division. Example: 18 free and a requirement of 5 give 3.
				this.ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().GetProjectileData().Amount = totalAmmoCapacity / this.ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().GetProjectileData().SpaceRequirement;
				return;
			}
		}
	}

	/// <summary>
	/// Carries the armory room, the info-button flag and the fade time that ShowWindow unpacks.
	/// </summary>
	public class ArmoryPopupParams : BasePopup.PopupParams
	{
		public DataManager.CastleDataManager.CastleData.RoomData RoomRef;

		public bool ShowInfoButtons;

		public ArmoryPopupParams(DataManager.CastleDataManager.CastleData.RoomData roomReference, bool showInfoButtons = true, float fadeTime = 0.2f) : base(fadeTime)
		{
			this.RoomRef = roomReference;
			this.ShowInfoButtons = showInfoButtons;
		}
	}
}
