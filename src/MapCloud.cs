/*
 * Drives one fog cloud on the map that the player can buy with gold to uncover what lies beneath.
 * InitCloud must run after iCloudID is set: it either removes a bought cloud, makes one inside the
 * radar cloud range purchasable by attaching a price tag, or marks it locked and disabled. A click
 * on a purchasable cloud asks for confirmation; confirming runs the purchase through the shopping
 * mall, records the uncovered cloud in the profile, posts it to the server and tells any enemy
 * castle beneath it. If the purchase fails while the currency exchange popup is up, one retry is
 * queued for when the exchange completes.
 */
using System;
using Net;
using UnityEngine;

public class MapCloud : BaseButton
{
	public GameObject cloudLabel;

	private GameObject _priceControl;

	/// <summary>
	/// Index of this cloud; negative values make the cloud inert in InitCloud's bought check,
	/// clicks and purchases.
	/// </summary>
	public int iCloudID = -1;

	/// <summary>
	/// Explorer room level needed before the cloud can be bought, read in InitCloud.
	/// </summary>
	private int _iRequiredRadarRoomLvl = -1;

	private Color activeCloudColor = Color.white;

	private Color inactiveCloudColor = new Color(0.9411765f, 0.9647059f, 1f, 1f);

	public MapCloud()
	{
	}

	protected override void Start()
	{
		base.Start();
	}

	public void InitCloud()
	{
		this._iRequiredRadarRoomLvl = Singleton.DataManager.BalconomyManager.Viewer.GetExplorerLevelRequireForSlot(this.iCloudID);
		if (this.IsCloudBought())
		{
			this.Activate(false);
		}
		else if (this.iCloudID >= 0 && this.iCloudID <= Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange())
		{
			this._priceControl = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/PriceControlMapCloud")) as GameObject);
			this._priceControl.transform.parent = base.transform;
			this._priceControl.transform.localPosition = new Vector3(0f, 0f, 0f);
			// The price prefab is scaled down to 0.01 on X and Y to fit inside the cloud's local
			// space.
			this._priceControl.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			// Registers the new price control with its parent container before initializing it.
			BaseControlContainer.StaticAddControlToParent(this._priceControl.GetComponent<BaseControl>());
			this._priceControl.GetComponent<BaseControl>().InitControl(false);
			this._priceControl.GetComponent<PriceControl>().SetPrice(Singleton.DataViewer.EconomyData.GetCloudPrice(this.iCloudID), ResourceManager.ResourceType.GOLD, Usefull.Color.Color256(230, 160, 5));
			this.cloudLabel.GetComponent<BaseControl>().Activate(false);
			base.GetChildByName("cloudSprite").GetComponent<BaseGraphicControl>().SetColor(this.activeCloudColor, true, true, false);
		}
		else
		{
			// The requirement text appears only when the player is exactly one explorer level
			// short, e.g. required 4 with the room at level 3; clouds further out hide the label.
			if (this._iRequiredRadarRoomLvl == Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel() + 1)
			{
				this.cloudLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetTextParametrized("RADAR_LVL_REQUIRED", Singleton.TextManager.GetText("ROOM_EXPLORER"), this._iRequiredRadarRoomLvl.ToString()), true, false, false, false);
			}
			else
			{
				this.cloudLabel.GetComponent<BaseControl>().Activate(false);
			}
			base.GetChildByName("cloudSprite").GetComponent<BaseGraphicControl>().SetColor(this.inactiveCloudColor, true, true, false);
			// Locked clouds are disabled as buttons as well as tinted.
			this.Enable(false);
		}
	}

	protected override void EnableInternal(bool bEnable)
	{
		base.EnableInternal(bEnable);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void Update()
	{
		base.Update();
	}

	private void BuyCloud()
	{
		if (this.iCloudID < 0)
		{
			return;
		}
		// The purchase decision belongs to the shopping mall; a false result leaves profile,
		// server and visuals untouched.
		if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(this.iCloudID, Singleton.DataViewer.EconomyData.GetCloudPrice(this.iCloudID), PriceBonusData.PBDType.PBD_CLOUD)))
		{
			// The local profile is updated before the server request is posted.
			Singleton.DataManager.ProfileManager.Writer.UncoverCloud(this.iCloudID);
			Usefull.Request.PostUncoverCloud(this.iCloudID, Singleton.DataViewer.EconomyData.GetCloudPrice(this.iCloudID), null, null);
			if (base.GetComponentInChildren<EnemyCastleOnMap>() != null)
			{
				base.GetComponentInChildren<EnemyCastleOnMap>().CloudBought();
			}
			SoundManager.PlaySFX("fxGameCloud", false, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), (SoundManager.SongCallBack)null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			this.Hide(0.2f);
		}
		else if (Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress())
		{
			Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete += new CantorPopup.CantorExchangeDelegate(this.CantorPopup_OnExchangeComplete);
		}
		// Runs after every purchase attempt, whether or not it succeeded.
		Singleton.StoryManager.InitialCloudsBoughtCheck();
	}

	private void CantorPopup_OnExchangeComplete(bool success)
	{
		// Unsubscribes first, so each failed purchase queues at most one retry and later exchanges
		// do not buy again.
		Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete -= new CantorPopup.CantorExchangeDelegate(this.CantorPopup_OnExchangeComplete);
		// Repeats the success path of BuyCloud without the sound effect.
		if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(this.iCloudID, Singleton.DataViewer.EconomyData.GetCloudPrice(this.iCloudID), PriceBonusData.PBDType.PBD_CLOUD)))
		{
			Singleton.DataManager.ProfileManager.Writer.UncoverCloud(this.iCloudID);
			Usefull.Request.PostUncoverCloud(this.iCloudID, Singleton.DataViewer.EconomyData.GetCloudPrice(this.iCloudID), null, null);
			if (base.GetComponentInChildren<EnemyCastleOnMap>() != null)
			{
				base.GetComponentInChildren<EnemyCastleOnMap>().CloudBought();
			}
			this.Hide(0.2f);
		}
		Singleton.StoryManager.InitialCloudsBoughtCheck();
	}

	private bool IsCloudBought()
	{
		if (this.iCloudID < 0)
		{
			return false;
		}
		// Cloud 0 always counts as bought, so InitCloud deactivates it without asking the profile.
		if (this.iCloudID == 0)
		{
			return true;
		}
		return Singleton.DataManager.ProfileManager.Viewer.IsCloudUncovered(this.iCloudID);
	}

	protected virtual void onButtonClickAction(GameObject go)
	{
		if (this.iCloudID < 0)
		{
			return;
		}
		// Below the required level a click only reveals the requirement label and never opens the
		// purchase popup.
		if (Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel() < this._iRequiredRadarRoomLvl)
		{
			this.cloudLabel.GetComponent<BaseControl>().Activate(true);
			this.cloudLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetTextParametrized("RADAR_LVL_REQUIRED", Singleton.TextManager.GetText("ROOM_EXPLORER"), this._iRequiredRadarRoomLvl.ToString()), true, false, false, false);
		}
		else
		{
			// Declared as null first so the anonymous method can refer to itself and unsubscribe
			// after the first answer, whichever button was chosen.
			MessagePopup.YesNoChoosen askToPurchaseThisCloud = null;
			askToPurchaseThisCloud = delegate(bool bResult)
			{
				if (bResult)
				{
					this.BuyCloud();
				}
				if (Singleton.GuiManager.Popups != null)
				{
					Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= askToPurchaseThisCloud;
				}
			};
			Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += askToPurchaseThisCloud;
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_QUESTION, Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_33"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_18"), true, 0.2f), false);
		}
	}

	/// <summary>
	/// Puts the cloud into the same locked look as InitCloud's locked branch and also hides the
	/// price tag when one was created.
	/// </summary>
	public void TutorialDisableCloud()
	{
		this.cloudLabel.GetComponent<BaseControl>().Activate(false);
		base.GetChildByName("cloudSprite").GetComponent<BaseGraphicControl>().SetColor(this.inactiveCloudColor, true, true, false);
		this.Enable(false);
		if (this._priceControl != null)
		{
			this._priceControl.GetComponent<BaseControl>().Activate(false);
		}
	}
}
