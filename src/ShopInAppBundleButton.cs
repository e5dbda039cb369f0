/*
 * Shows an in-app purchase offer looked up by inAppID, filling in its price, name, ruby amount and
 * the name of the room type in roomType. ShowInternal re-reads the data on every show. When the
 * shopping mall accepts a click, OnBuyComplete is subscribed. It unsubscribes itself on the first
 * result and closes the shop popup only on success.
 */
using UnityEngine;

public class ShopInAppBundleButton : BaseButton
{
	#region Private Fields

	public string inAppID = string.Empty;
	public GameObject priceLabel;
	public TextFieldExtension amountLabel;
	public TextFieldExtension roomNameLabel;
	public DataManager.CastleDataManager.CastleData.RoomType roomType = DataManager.CastleDataManager.CastleData.RoomType.BUILDER;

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
		// An unknown ID leaves every label with its previous text and _pbd null.
		if (_pbd == null)
		{
			DebugUtils.LogWarning("ShopInAppButton couldn't be initialized! inAppId wasn't found in balconomy!");
			return;
		}

		string inAppPriceTag = Singleton<InAppManager>.Instance.GetInAppFormattedPrice( _pbd );

		priceLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(inAppPriceTag);

		// The offer name goes on a child found by the name inAppLabel, not on a serialized field.
		GameObject inAppLabel = GetChildByName("inAppLabel");
		inAppLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(_pbd.Name);

		amountLabel.SetTextOnLabel(_pbd.Value + " " + Singleton<TextManager>.Instance.GetText("RESOURCENAMERUBIES"));

        DataManager.BalconomyDataManager.RoomDefinition roomDef = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomDefinition(DataManager.CastleDataManager.GetRoomId(roomType));
        roomNameLabel.SetTextOnLabel(roomDef.name, true);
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
		// The handler is removed first so that it does not react to later purchases.
		Singleton<ShoppingMall>.Instance.OnBuyOperationComplete-= OnBuyComplete;
		if (success == true)
		{
			//Close the InApp popup
			Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.SHOP_POPUP, 0.2f);
		}
	}

	#endregion
}
