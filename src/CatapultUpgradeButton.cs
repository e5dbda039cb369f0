/*
 * Shows the next level of one catapult upgrade. It reads the player's current level for
 * UpgradeType from the profile's research list and adds one. It then asks the balance data whether
 * that level exists, whether the workshop room is high enough for it, and what it costs.
 * InitCatapultUpgradeButton picks one of three layouts: cost badge, requirement badge, or
 * everything hidden. It also subscribes to resource count changes, whose handler later recolors
 * only the cost text; OnDestroy removes that subscription. A click while grayed out shows red
 * messages that name the workshop level needed.
 */
using UnityEngine;

public class CatapultUpgradeButton : BaseButton
{
	public CatapultManager.CatapultUpgradeType UpgradeType;
	public GameObject NextLevelBadge;
	public GameObject CostBadge;
	public GameObject RequirementBadge;
	public TextFieldExtension LevelText;
	public TextFieldExtension CostText;
	public TextFieldExtension RequirementText;
	public tk2dSprite CostIco;
	public tk2dSlicedSprite Backgroung;
	
	public tk2dSprite IcoGraphic;
	
	[SerializeField]
	public Color redText;

	/// <summary>
	/// roomId names the workshop room whose Level gates the upgrade. Each call adds the resource
	/// handler again. The handler only recolors, so repeated subscriptions repeat the same recolor.
	/// </summary>
	public void InitCatapultUpgradeButton(string roomId)
	{
		DataManager.CastleDataManager.CastleData.RoomData target = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(roomId);
		Singleton.ResourceManager.OnResourceCountChanged += ResourceManager_OnResourceCountChanged;
		this.IcoGraphic.SetSprite(this.GetSpriteNameFromUpgradeType(this.UpgradeType));


		// The next level is the stored level plus one: an entry at level 2 checks level 3. An
		// entry for UpgradeType must exist in catapultResearchList, because the Find result is
		// dereferenced directly.
		int levelToChecking = Singleton.DataManager.ProfileManager.JSONData.castle.catapultResearchList.Find((PlayerJSONProfile.CastleData.CatapultResearchData x) => x.upgradeId == this.UpgradeType.ToString()).upgradeLevel + 1;
		// If the balance data has no entry for the next level, the upgrade is maxed and the last
		// branch hides the badges and grays the button out.
		if(Singleton.DataManager.BalconomyManager.Viewer.IsLevelUpgradeExist(levelToChecking, this.UpgradeType.ToString()))
		{
			this.LevelText.SetTextOnLabel(levelToChecking.ToString(), true, false, false, false);
			// Compares the workshop room's current Level against the requirement for the same next
			// level, which is recomputed inline here.
			if(Singleton.DataManager.BalconomyManager.Viewer.IsWorkshopLevelIsHighEnoughToUpgradeThisStat(target.Level, 
			                                                                                              Singleton.DataManager.ProfileManager.JSONData.castle.catapultResearchList.Find((PlayerJSONProfile.CastleData.CatapultResearchData x) => x.upgradeId == this.UpgradeType.ToString()).upgradeLevel + 1,
			                                                                                              this.UpgradeType.ToString()))
			{

				this.RequirementBadge.GetComponent<BaseControl>().Activate(false);
				this.CostBadge.GetComponent<BaseControl>().Activate(true);
				int cost = Singleton.DataManager.BalconomyManager.Viewer.GetCostOfThisUpgrade(levelToChecking, this.UpgradeType.ToString());
				this.CostText.SetTextAndUpdateControlWidth(cost.ToString(), 10f, this.CostText.gameObject);
				this.CostIco.SetSprite(this.GetCostIcoFromUpgradeType(this.UpgradeType));
				ResourceManager.ResourceType resType = Singleton.DataManager.BalconomyManager.Viewer.GetCostCurrencyTypeOfThisUpgrade(this.UpgradeType.ToString());
				// Affordability only changes the cost text color: white when affordable, redText
				// otherwise. Both branches leave the button active, so an unaffordable upgrade
				// stays clickable.
				if(Singleton.ResourceManager.GetQuantityOfResourceOfType(resType) >= cost)
				{
					this.CostText.GetComponent<BaseGraphicControl>().SetColor(new Color(1f, 1f, 1f), true, true, false);
					this.CostBadge.GetComponent<BaseControlContainer>().AlignControls(false);
					gameObject.GetComponent<BaseButton>().SetGrayedOut(false);
				}
				else
				{
					this.CostText.GetComponent<BaseGraphicControl>().SetColor(this.redText, true, true, false);
					this.CostBadge.GetComponent<BaseControlContainer>().AlignControls(false);
					gameObject.GetComponent<BaseButton>().SetGrayedOut(false);
				}
			}
			else
			{
				this.CostBadge.GetComponent<BaseControl>().Activate(false);
				this.RequirementBadge.GetComponent<BaseControl>().Activate(true);
				this.RequirementText.GetComponent<BaseGraphicControl>().SetColor(this.redText, true, true, false);
				// Builds the requirement line from the needed workshop level, the room's
				// BalconomyId and the localized REQUIREDLABEL text. The width update is given
				// CostText's object as its third argument.
				this.RequirementText.SetTextAndUpdateControlWidth("LOCKIT NEED: Level " + Singleton.DataManager.BalconomyManager.Viewer.GetWorkshopLevelNeededForThisUpgrade(levelToChecking, this.UpgradeType.ToString()).ToString() + " " + target.BalconomyId + " " + Singleton.TextManager.GetText("REQUIREDLABEL"), 10f, this.CostText.gameObject);
				this.RequirementBadge.GetComponent<BaseControlContainer>().AlignControls(false);
				gameObject.GetComponent<BaseButton>().SetGrayedOut(true);
			}
		}
		else
		{
			// At the last level, the next-level badge, the cost badge and the requirement text are
			// all deactivated, and the button is grayed out.
			this.NextLevelBadge.GetComponent<BaseControl>().Activate(false);
			this.CostBadge.GetComponent<BaseControl>().Activate(false);
			this.RequirementText.GetComponent<BaseControl>().Activate(false);	
			gameObject.GetComponent<BaseButton>().SetGrayedOut(true);
		}
	}

	protected override void OnDestroy()
	{
		// The unsubscribe only touches ResourceManager while Singleton reports itself valid.
		if(Singleton.IsValid)
		{
			Singleton.ResourceManager.OnResourceCountChanged -= ResourceManager_OnResourceCountChanged;
		}
		base.OnDestroy();
	}
	
	private void ResourceManager_OnResourceCountChanged()
	{
		// Repeats the same next-level lookup as the init method, so a level bought since init is
		// picked up here.
		int levelToChecking = Singleton.DataManager.ProfileManager.JSONData.castle.catapultResearchList.Find((PlayerJSONProfile.CastleData.CatapultResearchData x) => x.upgradeId == this.UpgradeType.ToString()).upgradeLevel + 1;

		// At the maximum level there is no cost to compare, so the handler leaves the text color
		// as it was.
		if (!Singleton.DataManager.BalconomyManager.Viewer.IsLevelUpgradeExist(levelToChecking, this.UpgradeType.ToString()))
			return;

		int cost = Singleton.DataManager.BalconomyManager.Viewer.GetCostOfThisUpgrade(levelToChecking, this.UpgradeType.ToString());
		ResourceManager.ResourceType resType = Singleton.DataManager.BalconomyManager.Viewer.GetCostCurrencyTypeOfThisUpgrade(this.UpgradeType.ToString());
		if(Singleton.ResourceManager.GetQuantityOfResourceOfType(resType) >= cost)
		{
			this.CostText.GetComponent<BaseGraphicControl>().SetColor(new Color(1f, 1f, 1f), true, true, false);
		}
		else
		{
			this.CostText.GetComponent<BaseGraphicControl>().SetColor(this.redText, true, true, false);
		}
	}

	/// <summary>
	/// Maps the currency string from the balance data to a cost icon sprite name. Any unlisted
	/// currency yields an empty name.
	/// </summary>
	private string GetCostIcoFromUpgradeType(CatapultManager.CatapultUpgradeType type)
	{
		string iconName;
		switch (Singleton.DataManager.BalconomyManager.Viewer.GetCostCurrencyStringOfThisUpgrade(type.ToString()))
		{
		case "resourceMana"://Mana
			iconName = "mana";
			break;
		case "resourceGold"://Gold
			iconName = "gold";
			break;
		case "resourceHard"://Hard
			iconName = "ruby";
			break;
		default:
			iconName = string.Empty;
			break;
		}
		return iconName;
	}
	
	/// <summary>
	/// RANGE uses the "CatapultStrength" sprite. Any type not listed gives an empty sprite name.
	/// </summary>
	private string GetSpriteNameFromUpgradeType(CatapultManager.CatapultUpgradeType type)
	{
		switch(type)
		{
		case CatapultManager.CatapultUpgradeType.CAPACITY:
			return "CatapultCapacity";
		case CatapultManager.CatapultUpgradeType.HEALTH:
			return "CatapultHealth";
		case CatapultManager.CatapultUpgradeType.RANGE:
			return "CatapultStrength";
		default:
			return string.Empty;
		}		
	}

	public override void SetGrayedOut(bool bGrayOut)
	{
		base.SetGrayedOut(bGrayOut);
	}
	
	protected override void ClickActionInternal()
	{
		base.ClickActionInternal();
		if(Singleton.GuiManager.Popups.CatapultWorkshopPopup != null)
		{
			if(Singleton.GuiManager.Popups.CatapultWorkshopPopup.IsShowOrShowInProgress())
			{
			}
		}
	}
	
	/// <summary>
	/// Shows three red messages in order; the last names the catapultWorkshop room and the workshop
	/// level needed for the next upgrade level.
	/// </summary>
	protected override void GreyedOutClickActionInternal()
	{
		base.GreyedOutClickActionInternal();
		int levelToChecking = Singleton.DataManager.ProfileManager.JSONData.castle.catapultResearchList.Find((PlayerJSONProfile.CastleData.CatapultResearchData x) => x.upgradeId == this.UpgradeType.ToString()).upgradeLevel + 1;
		Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_1"), Color.red, true);
		Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_2"), Color.red, true);
		Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("catapultWorkshop"), Singleton.DataManager.BalconomyManager.Viewer.GetWorkshopLevelNeededForThisUpgrade(levelToChecking, this.UpgradeType.ToString()).ToString()), Color.red, true);
	}
}
