/*
 * Shows an in-app purchase offer looked up by inAppID, with its store-formatted price, name and
 * ruby amount, refreshed on every show. A click starts the purchase. When the shopping mall
 * accepts it, OnBuyComplete is subscribed for the result; it unsubscribes itself and closes the
 * shop popup if the purchase succeeded.
 */
using UnityEngine;

public class ShopInAppButton : BaseButton
{
	#region Private Fields
	
	public string inAppID = string.Empty;
	public GameObject priceLabel;
	public TextFieldExtension amountLabel;

	private PriceBonusData _pbd;
	
	#endregion
	
	#region GameObject
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		GetComponent<BaseButton>().OnClickAction += OnRoomButtonClick;
	}
	protected override void ShowInternal( float fadingTime )
	{
		base.ShowInternal(fadingTime);
		
		SetInAppData(inAppID);
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		GetComponent<BaseButton>().OnClickAction -= OnRoomButtonClick;
	}
	// Update is called once per frame
	protected override void Update ()
	{
		base.Update();
	}
	
	public void SetInAppData(string itemId)
	{
		inAppID = itemId;
		
		_pbd = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetPriceBonusDataByInAppID(inAppID);
		// When the ID is not in the economy data, the labels keep their earlier text and clicks
		// pass a null _pbd to the shopping mall.
		if (_pbd == null)
		{
			DebugUtils.LogWarning("ShopInAppButton couldn't be initialized! inAppId wasn't found in balconomy!");
			return;
		}
		
		string inAppPriceTag = Singleton<InAppManager>.Instance.GetInAppFormattedPrice( _pbd );
		
		priceLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(inAppPriceTag);
		
		GameObject inAppLabel = GetChildByName("inAppLabel");
		inAppLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(_pbd.Name);
		
		// The amount text is the offer's value followed by the localized name for rubies.
		amountLabel.SetTextOnLabel(_pbd.Value + " " + Singleton<TextManager>.Instance.GetText("RESOURCENAMERUBIES"));
	}
	
	void OnRoomButtonClick( GameObject button )
	{
		if (Singleton<ShoppingMall>.Instance.IDecideToBuyThisPreciousPriceBonusData(_pbd) == true)
		{
			SoundManager.PlaySFX("fxGuiShopRoomBuy");
			Singleton<ShoppingMall>.Instance.OnBuyOperationComplete+= OnBuyComplete;
		}
	}
	
	void OnBuyComplete(bool success, string inAppUID)
	{
		Singleton<ShoppingMall>.Instance.OnBuyOperationComplete-= OnBuyComplete;
		if (success == true)
		{
			//Close the InApp popup
			Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.SHOP_POPUP, 0.2f);
		}
	}
	
	#endregion
}
