/*
 * Displays a price with its currency icon and colours it by whether the player can afford it.
 * SetPrice stores the amount, currency and colour for affordable prices, resizes the label, sets
 * the icon and realigns the children; after that, each resource count change recolours the label.
 */
using UnityEngine;

public class PriceControl : BaseControlContainer
{
	public GameObject priceLabel;

	public GameObject priceIco;

	private ResourceManager.ResourceType _currencyType;

	/// <summary>
	/// Price last passed to SetPrice, used by OnResourceCountChanged to recheck affordability.
	/// </summary>
	private int labelValue;

	public Color redTextColor = new Color(0.9137255f, 0.15294118f, 0.26666668f);

	public Color activeTextColor = Color.white;

	public PriceControl()
	{
	}

	protected override void Start()
	{
		base.Start();
		Singleton.ResourceManager.OnResourceCountChanged += new ResourceManager.ResourceCountChanged(this.OnResourceCountChanged);
	}

	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			// Unsubscribes before base teardown and only while the singleton is still valid.
			Singleton.ResourceManager.OnResourceCountChanged -= new ResourceManager.ResourceCountChanged(this.OnResourceCountChanged);
		}
		base.OnDestroy();
	}

	public void SetPrice(int iPrice, ResourceManager.ResourceType currencyType, Color ActiveTextColor)
	{
		this.activeTextColor = ActiveTextColor;
		this._currencyType = currencyType;
		this.labelValue = iPrice;
		this.priceLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(this.labelValue.ToString(), 30f, this.priceLabel);
		// Ruby prices are never turned red here; gold and mana prices go red when the stored
		// quantity is below the price.
		if (this._currencyType != ResourceManager.ResourceType.RUBY && Singleton.DataManager.CastleManager.Viewer.GetResourceTypeQuantity(this._currencyType.ToString()) < iPrice)
		{
			this.priceLabel.GetComponent<BaseGraphicControl>().SetColor(this.redTextColor, true, true, false);
		}
		switch (this._currencyType)
		{
		case ResourceManager.ResourceType.GOLD:
			Usefull.Sprite.ChangeSprite(this.priceIco, "gold", string.Empty);
			break;
		case ResourceManager.ResourceType.MANA:
			Usefull.Sprite.ChangeSprite(this.priceIco, "mana", string.Empty);
			break;
		case ResourceManager.ResourceType.RUBY:
			Usefull.Sprite.ChangeSprite(this.priceIco, "ruby", string.Empty);
			break;
		}
		this.AlignControls(false);
	}

	private void OnResourceCountChanged()
	{
		// Unlike SetPrice, this check covers every currency, rubies included, and also restores
		// the active colour once the price is affordable again.
		if (Singleton.DataManager.CastleManager.Viewer.GetResourceTypeQuantity(this._currencyType.ToString()) < this.labelValue)
		{
			this.priceLabel.GetComponent<BaseGraphicControl>().SetColor(this.redTextColor, true, true, false);
		}
		else
		{
			this.priceLabel.GetComponent<BaseGraphicControl>().SetColor(this.activeTextColor, true, true, false);
		}
	}
}
