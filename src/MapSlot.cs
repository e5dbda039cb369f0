/*
 * Drives one castle slot on the world map. Slot 0 is the player's own castle and always opens the
 * main scene; other slots are filled by SetSlot with opponent data, picking a tower, boss or
 * opponent castle sprite and showing the owner's name. When a slot changes from empty or defeated
 * to an active opponent, the icon plays a drop animation and the name label waits until it
 * finishes. Defeated slots holding rubies get a bonus control; pressing it or the slot collects
 * the rubies into hard currency, records the collection locally and on the server, and plays
 * flying resource and text effects.
 */
using System;
using Net;
using UnityEngine;

public class MapSlot : BaseButton
{
	public GameObject slotIco;

	public GameObject slotNameControl;

	public GameObject slotLabel;

	public GameObject slotLabelBackground;

	public GameObject slotPagon;

	/// <summary>
	/// Last data passed to SetSlot; compared with the next data to decide whether to play the drop
	/// animation.
	/// </summary>
	private PlayerJSONProfile.MapSlot _slotData;

	/// <summary>
	/// Bonus control instance, created only for defeated slots with rubies.
	/// </summary>
	private GameObject MapBonusControl;

	/// <summary>
	/// Slot index; 0 marks the player's own castle and negative values deactivate the slot in
	/// SetSlot.
	/// </summary>
	public int iSlotID = -1;

	public MapSlot()
	{
	}

	protected override void Start()
	{
		base.Start();
		if (this.iSlotID == 0)
		{
			this.slotLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateSlicedSize(Singleton.DataManager.ProfileManager.Viewer.GetPlayerName(), false, 20f, this.slotLabelBackground.GetComponent<tk2dSlicedSprite>());
			// Two-digit throne level in the sprite name, e.g. level 7 gives "user_Castle_07".
			string spriteName = "user_Castle_" + string.Format("{0:00}", Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
			Usefull.Sprite.ChangeSprite(this.slotIco, spriteName, string.Empty);
		}
		this.slotPagon.GetComponent<PagonControl>().Activate(false);
	}

	public bool HasSlotData()
	{
		return this._slotData != null;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (this.MapBonusControl != null)
		{
			this.MapBonusControl.GetComponent<GUIWidgetInput>().onPress -= new GUIWidgetInput.OnPressDelegate(this.OnBonusControlPress);
		}
	}

	/// <summary>
	/// mapSlotData is dereferenced right after it is stored, so it must be non-null; only the
	/// drop-animation check tolerates null.
	/// </summary>
	public void SetSlot(PlayerJSONProfile.MapSlot mapSlotData)
	{
		if (this.iSlotID < 0)
		{
			this.Activate(false);
			return;
		}
		bool showLabel = true;
		// The drop plays only on a change from empty or defeated to occupied and undefeated, and
		// never on the first data a slot receives.
		if (this._slotData != null && mapSlotData != null)
		{
			if (this._slotData.defeated || !this._slotData.occupied)
			{
				if (mapSlotData.occupied && !mapSlotData.defeated)
				{
					this.slotIco.GetComponent<DropBehaviour>().Drop(true);
					this.slotIco.GetComponent<DropBehaviour>().OnDropComplete += new DropBehaviour.BehaviourComplete(this.OnDropComplete);
					// The label stays hidden until OnDropComplete shows it.
					showLabel = false;
				}
			}
		}
		this._slotData = mapSlotData;
		this.Activate(this._slotData.occupied);
		// Unoccupied slots are deactivated and disabled, and nothing else is updated for them.
		this.Enable(this._slotData.occupied);
		if (!this._slotData.occupied)
		{
			return;
		}
		if (string.IsNullOrEmpty(this._slotData.user.username))
		{
			// A missing or empty username is replaced on the slot data itself, so the substitute
			// text is also what later readers of that data see.
			this._slotData.user.username = "Empty DisplayName";
		}
		this.slotLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateSlicedSize(this._slotData.user.username, false, 20f, this.slotLabelBackground.GetComponent<tk2dSlicedSprite>());
		this.slotLabel.GetComponent<BaseGraphicControl>().Activate(showLabel);
		if (this._slotData.defeated)
		{
			Usefull.Sprite.ChangeSprite(this.slotIco, "user_Tower", string.Empty);
			this.slotNameControl.GetComponent<BaseControl>().Activate(false);
			// Defeated slots show a tower; a positive ruby count adds the bonus control once, and
			// a zero count destroys an existing one.
			if (this._slotData.rubies > 0)
			{
				if (this.MapBonusControl == null)
				{
					this.MapBonusControl = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/MapBonusConrol")) as GameObject);
					this.MapBonusControl.transform.parent = base.gameObject.transform;
					Usefull.SetLocalPosition(this.MapBonusControl, new Vector3(0f, 0.8f, 0f));
					this.MapBonusControl.GetComponent<BaseButton>().OnPressAction += new BaseButton.BaseButtonPressAction(this.OnBonusControlPress);
				}
			}
			else if (this.MapBonusControl != null)
			{
				UnityEngine.Object.Destroy(this.MapBonusControl);
			}
		}
		else if (this._slotData.user.profileType.Contains("BOSS"))
		{
			string spriteName = "boss_Castle_" + string.Format("{0:00}", this._slotData.user.throneLevel);
			// Falls back to "opponent_Castle_01" when the level-specific sprite is not available.
			Usefull.Sprite.ChangeSprite(this.slotIco, spriteName, "opponent_Castle_01");
			this.slotNameControl.GetComponent<BaseControl>().Activate(true);
		}
		else
		{
			string spriteName = "opponent_Castle_" + string.Format("{0:00}", this._slotData.user.throneLevel);
			Usefull.Sprite.ChangeSprite(this.slotIco, spriteName, "opponent_Castle_01");
			this.slotNameControl.GetComponent<BaseControl>().Activate(true);
		}
	}

	private void OnDropComplete(GameObject go)
	{
		// Unsubscribes before showing the label, so the handler runs once for each drop it was
		// attached to.
		this.slotIco.GetComponent<DropBehaviour>().OnDropComplete -= new DropBehaviour.BehaviourComplete(this.OnDropComplete);
		this.slotLabel.GetComponent<BaseGraphicControl>().Show(0.2f);
	}

	protected override void Update()
	{
		base.Update();
	}

	protected virtual void onButtonClickAction(GameObject go)
	{
		if (this.iSlotID == 0)
		{
			Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAIN);
		}
		else if (this.IsEnabled())
		{
			// An enabled slot with no rubies opens the context popup; with rubies, the click
			// collects them instead.
			if (this._slotData.rubies == 0)
			{
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP, new MapSlotContextPopup.MapSlotParams(base.gameObject, this._slotData, 0.2f), true);
			}
			else
			{
				this.CollectBonus();
			}
		}
	}

	protected virtual void OnBonusControlPress(GUIWidgetInput.PressDesc pressDesc)
	{
		if (pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.PRESS)
		{
			this.CollectBonus();
		}
	}

	protected virtual void CollectBonus()
	{
		GameObject flyingResource = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl")) as GameObject;
		flyingResource.transform.parent = base.gameObject.transform;
		flyingResource.transform.localPosition = Vector3.zero;
		flyingResource.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
		GameObject gemsButton = GameObject.Find("radialButtonGems");
		if (gemsButton != null)
		{
			gemsButton.GetComponent<BaseControlContainer>().GetChildByName("resourceIco");
		}
		this.SpawnFlyParticleText(this._slotData.rubies.ToString(), ResourceManager.ResourceType.RUBY);
		flyingResource.GetComponent<FlyingResourceControl>().Init(gemsButton);
		// The map layout is told to ignore the next resource change before AddHardCurrency changes
		// the count.
		GameObject.Find("MapSceneLayout").GetComponent<MapSceneLayout>().IgnoreNextResourceChange();
		Singleton.ResourceManager.AddHardCurrency(this._slotData.rubies);
		Singleton.DataManager.ProfileManager.Writer.CollectRewardFromSlot(this._slotData.locationId);
		// The amount is kept before rubies is zeroed so the analytics event reports what was
		// collected; after zeroing, the next click opens the context popup.
		int collectedRubies = this._slotData.rubies;
		this._slotData.rubies = 0;
		Usefull.Request.PostCollectReward(this._slotData.locationId, null, null);
		Singleton.BIManager.LogEvent<BIManager.RESOURCE_COLLECT_BAEVENT>(BIManager.RESOURCE_COLLECT_BAEVENT.MAP_GEMS, "GEMS_AMOUNT", collectedRubies.ToString());
		this.MapBonusControl.GetComponent<BaseControl>().Hide(0.2f);
	}

	private void SpawnFlyParticleText(string textToShow, ResourceManager.ResourceType resType)
	{
		GameObject textParticle = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/TextParticle")) as GameObject;
		MapSceneLayout mapSceneLayout = UnityEngine.Object.FindObjectOfType<MapSceneLayout>();
		textParticle.transform.parent = mapSceneLayout.transform;
		// The particle lives under the map layout, placed at this slot's world position converted
		// to GUI screen space.
		textParticle.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.gameObject.transform.position);
		textParticle.GetComponent<TextParticle>().StartFlyEffect(textToShow, resType, base.gameObject, 1f, 0.3f);
	}
}
