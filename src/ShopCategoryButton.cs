/*
 * Shop category button that shows a badge with the number of purchasable items.
 */
using UnityEngine;

public class ShopCategoryButton : BaseButton
{
	public GameObject NotificationBadgeControl;
	
	/// <summary>
	/// Returns without error if no badge is assigned. A count of 0 hides the badge, and any other
	/// value shows it with that number.
	/// </summary>
	public void SetBadgeControl(int itemsToPurchase)
	{
		if(NotificationBadgeControl == null)
		{
			return;
		}
		if(itemsToPurchase == 0)
		{
			this.NotificationBadgeControl.GetComponent<BaseControl>().Activate(false);
		}
		else
		{
			this.NotificationBadgeControl.GetComponent<BaseControl>().Activate(true);
			this.NotificationBadgeControl.GetComponent<NotificationBadgeControl>().SetBadgeText(itemsToPurchase.ToString());
		}
	}
}
