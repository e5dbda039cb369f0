/*
 * Offers an exchange of gems for gold or mana in the shop. Each time the button is shown,
 * ShowInternal works out the amount it would give: either a FillRate share of storage capacity or
 * all of the free space. It greys the button out when that amount does not fit or is zero, prices
 * it in gems and stores the offer in _pbd. A click hands _pbd to the shopping mall. When the mall
 * accepts it, the exchange request is posted and the shop popup closes.
 */
using UnityEngine;

public class ShopExchangeButton : BaseButton
{
	public PriceBonusData.ResourceType resourceType;
	public float FillRate;
	public bool FillCompletely;
	public GameObject priceLabel;
	public TextFieldExtension resourceAmountLabel;
	public Color redTextColor = new Color( 0.9137255f,  0.15294118f,  0.26666668f );
	private PriceBonusData _pbd;

	#region GameObject
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		// The handlers are attached to this object's BaseButton events and detached again in
		// OnDestroy.
		GetComponent<BaseButton>().OnClickAction += OnShopButtonClick;
		GetComponent<BaseButton>().OnGreyedOutClickAction += OnShopGreyedOutButtonClick;
	}
	protected override void ShowInternal( float fadingTime )
	{
		base.ShowInternal(fadingTime);
		
		int currentFreeCapacity;
		int maxResourceStorageCapacity;
		string roomName;
		switch(resourceType)
		{
		case PriceBonusData.ResourceType.GOLD:
			currentFreeCapacity = Singleton<ResourceManager>.Instance.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD);
			maxResourceStorageCapacity = Singleton<ResourceManager>.Instance.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD);
			roomName = Singleton<TextManager>.Instance.GetText("RESOURCENAMEGOLD");
			break;
		case PriceBonusData.ResourceType.MANA:
			currentFreeCapacity = Singleton<ResourceManager>.Instance.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA);
			maxResourceStorageCapacity = Singleton<ResourceManager>.Instance.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA);
			roomName = Singleton<TextManager>.Instance.GetText("RESOURCENAMEMANA");
			break;
		// Any other resource type leaves the labels and _pbd as an earlier show left them.
		default:
			DebugUtils.LogWarning("ExchangeButton setup is wrong!");
			return;
		}
		
		float numResources = 0.0f;		
		if ( FillCompletely == false )
		{
			// Example: capacity 1000, free space 300 and FillRate 0.5 give a ratio of 0.3 and an
			// offer of 500. The button is greyed out because 0.5 exceeds 0.3, so 500 would not
			// fit.
			float currentResourceRatio = (float)currentFreeCapacity / (float)maxResourceStorageCapacity;
			numResources = maxResourceStorageCapacity * FillRate;
			if ( FillRate > currentResourceRatio )
			{
				//This button won't fill enough space for the selected resource,
				//hence it gets greyed out.
				SetGrayedOut( true );
			}
			else
			{
				//This button is an option, but it may still be too expensive and get
				//greyed out later in the code.
				SetGrayedOut( false );
			}
		}
		else
		{
			// Filling completely offers exactly the free space.
			numResources = (float)currentFreeCapacity;
			if ( numResources == 0 )
			{
				//If there's no free space, obviously gray this out
				SetGrayedOut( true );
			}
			else
			{
				//It's likely this button will be an option.
				SetGrayedOut( false );
			}
		}
		int InAllGemPrice = Singleton<DataViewer>.Instance.EconomyData.GetExchangeRescourcesGemsCost(numResources);

		// The amount is truncated to an int here, while the label below prints the float value.
		_pbd = new PriceBonusData(InAllGemPrice, "exchangeGemsForResource", (int)numResources, resourceType);

		// Red price text marks an offer that costs more gems than the player holds. Unlike a lack
		// of space, this does not grey the button out.
		if (InAllGemPrice > Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY))
		{
			priceLabel.GetComponent<BaseGraphicControl>().SetColor(redTextColor, true, true, false);
		}
		else
		{
			priceLabel.GetComponent<BaseGraphicControl>().SetColor(Color.white, true, true, false);
		}

		priceLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(InAllGemPrice.ToString(), 5, priceLabel);
		// The parent container is realigned because the price label's width was just updated.
		priceLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls();

		resourceAmountLabel.SetTextOnLabel(numResources.ToString()+" "+roomName);
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		GetComponent<BaseButton>().OnClickAction -= OnShopButtonClick;
		GetComponent<BaseButton>().OnGreyedOutClickAction -= OnShopGreyedOutButtonClick;
	}
	// Update is called once per frame
	protected override void Update ()
	{
		base.Update();
	}

	void OnShopButtonClick( GameObject button )
	{
		if (Singleton<ShoppingMall>.Instance.IDecideToBuyThisPreciousPriceBonusData(_pbd) == true)
		{
			Usefull.Request.PostExchangeResources(_pbd.Price, _pbd.ResourceTypeOfValue.ToString(), _pbd.Value);

			SoundManager.PlaySFX("fxGuiShopRoomBuy");

			Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.SHOP_POPUP, 0.2f);
		}
	}

	/// <summary>
	/// A click on the greyed-out button only plays the generic button sound.
	/// </summary>
	void OnShopGreyedOutButtonClick( GameObject button )
	{
		SoundManager.PlaySFX("fxGuiButton");
	}
	#endregion

}
