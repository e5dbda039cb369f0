/*
 * Holds a notification category value on a GameObject, editable in the inspector.
 */
using UnityEngine;

public class NotificationCategoryHelper : MonoBehaviour
{
	public NotificationPopup.ENotificationCategory NotificationCategory;
}
