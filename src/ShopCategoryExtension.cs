/*
 * Holds a shop category value on a GameObject, editable in the inspector.
 */
using UnityEngine;

public class ShopCategoryExtension : MonoBehaviour
{
	public ShopPopup.EShopCategory shopCategory;
}
