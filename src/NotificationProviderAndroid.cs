/*
 * Schedules Android local notifications through the Prime31 Etcetera plugin and remembers the
 * returned ids so that all of them can be cancelled later, including after a restart. The
 * constructor reloads ids from a cache file of raw 32-bit integers. SaveNotificationIds rewrites
 * that file from the in-memory list, and newly scheduled ids survive only once it is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

using Prime31;

public class NotificationProviderAndroid : NotificationProviderBase
{
    private List<int> _notificationIds;

    public NotificationProviderAndroid()
    {
        _notificationIds = new List<int>();
        LoadLastNotificationIds();
    }

    public override void ScheduleLocalNotification( int secondsFromNow, string title, string subtitle, int badgeCount, string sound, string launchImage )
    {
        base.ScheduleLocalNotification(secondsFromNow, title, subtitle, badgeCount, sound, launchImage);

        // Only the delay, title and subtitle reach the plugin; the badge count, sound and launch
        // image are ignored here.
        AndroidNotificationConfiguration config = new AndroidNotificationConfiguration((long)secondsFromNow, title, subtitle, string.Empty);
        int notificationId = EtceteraAndroid.scheduleNotification(config);

        _notificationIds.Add(notificationId);
    }

    public override void CancelAllLocalNotifications()
    {
        base.CancelAllLocalNotifications();

        foreach (int notificationId in _notificationIds)
        {
            EtceteraAndroid.cancelNotification(notificationId);
        }

        // The cache file still lists the cancelled ids until SaveNotificationIds runs.
        _notificationIds.Clear();
    }

    private void LoadLastNotificationIds()
    {
        string path = DataManager.PathData.NotificationCachePath + "notificationCache.dat";

        if (File.Exists(path))
        {
            try
            {
                BinaryReader reader = new BinaryReader(File.OpenRead(path));

                // Reads four-byte integers until the end of the file. A trailing partial chunk
                // throws, which is caught and logged, and the ids read before it are kept.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    _notificationIds.Add(reader.ReadInt32());
                }

                reader.Close();
            }
            catch (Exception ex)
            {
                DebugUtils.Log(ex);
            }
        }
    }

    public void SaveNotificationIds()
    {
        string path = DataManager.PathData.NotificationCachePath + "notificationCache.dat";

        if (File.Exists(path))
        {
            // If File.Create then fails, no cache file is left, and the next load starts with an
            // empty list.
            File.Delete(path);
        }

        try
        {
            BinaryWriter writer = new BinaryWriter(File.Create(path));
            foreach (int notificationId in _notificationIds)
            {
                writer.Write(notificationId);
            }

            writer.Close();
        }
        catch (Exception ex)
        {
            DebugUtils.Log(ex);
        }
    }
}
