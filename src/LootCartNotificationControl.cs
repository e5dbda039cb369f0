/*
 * Drives a selectable loot-cart button that previews how much gold and mana the cart holds right
 * now. A press selects it (unless a new room or a room drag is in progress), swapping the
 * unselected view for the selected one and notifying the main scene layout. While selected, every
 * frame recomputes both amounts from the stored amounts, the elapsed time and the balance rates,
 * and tints each label red when it exceeds free storage. A room-deselected event, or showing the
 * control again, drops it back to the unselected view.
 */
using System;
using UnityEngine;

public class LootCartNotificationControl : BaseButton
{
	/// <summary>
	/// SiEvent raised by CastleManager when the selected room is deselected.
	/// </summary>
	public class OnRoomDeselectedEvent
	{
	}

	public GameObject selected;

	public GameObject noselected;

	public GameObject goldLabel;

	public GameObject manaLabel;

	public GameObject collectLabel;

	public MainSceneLayout mainSceneLayoutRef;

	/// <summary>
	/// Selection state read by Update and PressActionInternal; false until a press selects the
	/// control.
	/// </summary>
	private bool _bEnabled;

	public LootCartNotificationControl()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		// With the default false this shows the unselected view and hides the selected one before
		// Start runs.
		this.OnSelected(this._bEnabled);
	}

	protected override void Start()
	{
		base.Start();
		// Fully deactivates the selected view on top of the hidden state set in Awake, so nothing
		// of it is visible before the first selection.
		this.selected.GetComponent<BaseControlContainer>().Activate(false);
		Singleton.SiEventManager.RegisterEventHandler<LootCartNotificationControl.OnRoomDeselectedEvent>(new SiEventManager.SiEventHandler<LootCartNotificationControl.OnRoomDeselectedEvent>(this.OnRoomDeselected));
		// The collect label is sized against the unselected view's small background sprite, so the
		// background grows or shrinks with the localized text.
		tk2dSlicedSprite smallBackground = this.noselected.GetComponent<BaseControlContainer>().GetChildByName("smallBackground").GetComponent<tk2dSlicedSprite>();
		this.collectLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateSlicedSize("MAINBTNINFO_1", true, 50f, smallBackground);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (Singleton.IsValid)
		{
			// Skipped when the singleton is no longer valid, so teardown does not touch a
			// destroyed event manager.
			Singleton.SiEventManager.UnregisterEventHandler<LootCartNotificationControl.OnRoomDeselectedEvent>(new SiEventManager.SiEventHandler<LootCartNotificationControl.OnRoomDeselectedEvent>(this.OnRoomDeselected));
		}
	}

	private void OnRoomDeselected(LootCartNotificationControl.OnRoomDeselectedEvent obj)
	{
		this.OnSelected(false);
	}

	protected override void Update()
	{
		base.Update();
		// The resource math and label updates run only while selected; the unselected view shows
		// no counts.
		if (this._bEnabled)
		{
			this.UpdateCountOfResources();
		}
	}

	/// <summary>
	/// Shared by Awake, the deselect event, ShowInternal and presses; only the selecting path calls
	/// into mainSceneLayoutRef, so that reference must be set before the first press.
	/// </summary>
	public void OnSelected(bool select)
	{
		this._bEnabled = select;
		if (this._bEnabled)
		{
			this.noselected.GetComponent<BaseControlContainer>().Hide(0.2f);
			this.selected.GetComponent<BaseControlContainer>().Show(0.2f);
			this.mainSceneLayoutRef.LootCartNotificationSelected();
		}
		else
		{
			this.noselected.GetComponent<BaseControlContainer>().Show(0.2f);
			this.selected.GetComponent<BaseControlContainer>().Hide(0.2f);
		}
	}

	protected override void ShowInternal(float fadingTime)
	{
		base.ShowInternal(fadingTime);
		// Each time the control is shown it starts unselected, whatever state it had before it was
		// hidden.
		this.OnSelected(false);
	}

	private void UpdateCountOfResources()
	{
		int quantityOfResourcesInLootCart = Singleton.DataManager.ProfileManager.Viewer.GetQuantityOfResourcesInLootCart(ResourceManager.ResourceType.GOLD);
		int manaInLootCart = Singleton.DataManager.ProfileManager.Viewer.GetQuantityOfResourcesInLootCart(ResourceManager.ResourceType.MANA);
		int numberOfDefeatedCastles = Singleton.DataManager.ProfileManager.Viewer.GetNumberOfDefeatedCastles();
		// Cap on cart contents: rate × defeated castles × fill time, e.g. 10 × 3 × 3600 gives
		// 108000 gold.
		int maxGold = (int)(Singleton.DataManager.BalconomyManager.Viewer.GetLootCartGoldProductionRate() * numberOfDefeatedCastles * Singleton.DataManager.BalconomyManager.Viewer.GetLootCartTimeToFill());
		int maxMana = (int)(Singleton.DataManager.BalconomyManager.Viewer.GetLootCartManaProductionRate() * numberOfDefeatedCastles * Singleton.DataManager.BalconomyManager.Viewer.GetLootCartTimeToFill());
		DateTime realUtcTime = Singleton.TimeMachine.GetRealUtcTime();
		// Seconds since the last collection, measured against the TimeMachine's real UTC time.
		double totalSeconds = realUtcTime.Subtract(Singleton.DataManager.ProfileManager.Viewer.GetLastLootCartCollectedTimestamp()).TotalSeconds;
		// Stored amount plus production since the last collection, e.g. 50 + 10 × 3 × 2.5 seconds
		// gives 125.
		int goldAmount = (int)(quantityOfResourcesInLootCart + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartGoldProductionRate() * numberOfDefeatedCastles * totalSeconds);
		int manaAmount = (int)(manaInLootCart + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartManaProductionRate() * numberOfDefeatedCastles * totalSeconds);
		// With the numbers above, 5 hours away would give far more than 108000 and is cut to
		// 108000; a collection timestamp in the future can push the sum below zero, which is
		// raised to 0.
		goldAmount = Mathf.Clamp(goldAmount, 0, maxGold);
		manaAmount = Mathf.Clamp(manaAmount, 0, maxMana);
		int freeGoldSpace = Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD);
		int freeManaSpace = Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA);
		TextFieldExtension goldText = this.goldLabel.GetComponent<TextFieldExtension>();
		TextFieldExtension manaText = this.manaLabel.GetComponent<TextFieldExtension>();
		goldText.SetNumber(goldAmount, 100000000);
		manaText.SetNumber(manaAmount, 100000000);
		// Red means the cart holds more than storage can take right now.
		if (goldAmount > freeGoldSpace)
		{
			goldText.GetComponent<BaseGraphicControl>().SetColor(Color.red, false, true, false);
		}
		else
		{
			goldText.GetComponent<BaseGraphicControl>().RestoreTK2DDefaultColor(false, false);
		}
		if (manaAmount > freeManaSpace)
		{
			manaText.GetComponent<BaseGraphicControl>().SetColor(Color.red, false, true, false);
		}
		else
		{
			manaText.GetComponent<BaseGraphicControl>().RestoreTK2DDefaultColor(false, false);
		}
	}

	protected override void PressActionInternal(GUIWidgetInput.PressDesc pressDesc)
	{
		base.PressActionInternal(pressDesc);
		// Pressing an already selected control does nothing, and pressing is ignored while a new
		// room is on the scene or a room is being dragged.
		if (!this._bEnabled && !Singleton.CastleManager.IsNewRoomOnScene() && !Singleton.CastleManager.IsRoomDragInProgress())
		{
			// Passes null to the castle manager's room selection handler before this control
			// selects itself.
			Singleton.CastleManager.RoomSelectHandler(null);
			this.OnSelected(true);
		}
	}
}
