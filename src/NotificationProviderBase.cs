/*
 * Notification provider whose scheduling and cancelling do nothing; it applies on platforms with
 * no override.
 */
using UnityEngine;

public class NotificationProviderBase
{
    public NotificationProviderBase()
    {
    }

    public virtual void ScheduleLocalNotification(int secondsFromNow, string title, string subtitle, int badgeCount, string sound, string launchImage)
    {
    }

    public virtual void CancelAllLocalNotifications()
    {
    }
}
