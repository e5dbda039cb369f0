using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the player's fight history as the notification list shows it: the server's fights
/// (ListOfFightNotifications) turned into one entry each, from the player's side, split into attacks
/// and defences, newest first. Every getFightHistory answer replaces both lists.
/// </summary>
public static class FightNotificationLogic
{
    /// <summary>
    /// One fight as a notification row shows it; the player fields describe the opponent.
    /// </summary>
    public class SingleNotification
    {
        public NotificationPopup.ENotificationCategory NotificationType;
        public NotificationPopup.EResult ResultType;
        public string NotificationId = string.Empty;
        public string PlayerID = string.Empty;
        public string PlayerName = string.Empty;
        public string PlayerClan = string.Empty;
        public int PlayerTrophies;
        public int Gold;
        public int Mana;
        /// <summary>
        /// Trophies the player got or lost in this fight.
        /// </summary>
        public int TrophiesGet;
        public DateTime Timestamp;
        public int StarCount;
        public int Percentage;
        /// <summary>
        /// Replay id for getReplay; empty when no replay was stored.
        /// </summary>
        public string Replay = string.Empty;
        public bool IsRevengeAlreadyDone;
        public List<PlayerJSONProfile.CastleData.AmmoStoredData> UsedProjectiles = new List<PlayerJSONProfile.CastleData.AmmoStoredData>();
    }

    /// <summary>
    /// There is no clan data in the fight history, so every row shows the same placeholder as the
    /// other made-up enemy data.
    /// </summary>
    private const string NO_CLAN = "No clan";

    private static List<SingleNotification> _attackNotifications = new List<SingleNotification>();
    private static List<SingleNotification> _defenceNotifications = new List<SingleNotification>();

    /// <summary>
    /// The list for one tab; empty until the first fight history arrives.
    /// </summary>
    public static List<SingleNotification> GetList(NotificationPopup.ENotificationCategory category)
    {
        if (category == NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK)
        {
            return _attackNotifications;
        }

        return _defenceNotifications;
    }

    /// <summary>
    /// Rebuilds both lists from the answer, lights the new notification marker when a fight is newer
    /// than the last time the list was opened, and refreshes the notification popup if it is open.
    /// </summary>
    public static void OnGetFightHistoryComplete(ServerRequest request)
    {
        ListOfFightNotifications history = request.GetData<ListOfFightNotifications>();

        List<SingleNotification> attacks = new List<SingleNotification>();
        List<SingleNotification> defences = new List<SingleNotification>();

        if (history != null && history.fights != null)
        {
            foreach (FightNotification fight in history.fights)
            {
                SingleNotification notification = CreateNotification(fight);
                if (notification.NotificationType == NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK)
                {
                    attacks.Add(notification);
                }
                else
                {
                    defences.Add(notification);
                }
            }
        }

        _attackNotifications = attacks.OrderByDescending(x => x.Timestamp).ToList();
        _defenceNotifications = defences.OrderByDescending(x => x.Timestamp).ToList();

        DateTime lastVisible = Singleton.DataManager.ProfileManager.Viewer.GetLastNotificationVisible();
        if (_attackNotifications.Exists(x => x.Timestamp > lastVisible) || _defenceNotifications.Exists(x => x.Timestamp > lastVisible))
        {
            NewNotificationIndicatorControl.bNewNotification = true;
        }

        // The popup is loaded on first use, so it may not exist yet.
        NotificationPopup notificationPopup = (Singleton.GuiManager.Popups != null) ? Singleton.GuiManager.Popups.NotificationPopup : null;
        if (notificationPopup != null && notificationPopup.IsShowOrShowInProgress())
        {
            notificationPopup.RefreshActiveTab();
        }
    }

    private static SingleNotification CreateNotification(FightNotification fight)
    {
        bool isAttack = fight.IsAttack();
        FightNotification.PlayerInfo opponent = isAttack ? fight.defender : fight.attacker;

        SingleNotification notification = new SingleNotification();
        notification.NotificationType = isAttack ? NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK : NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE;
        notification.ResultType = fight.IsBattleWin() ? NotificationPopup.EResult.WIN : NotificationPopup.EResult.LOSS;
        notification.NotificationId = fight._id;
        notification.PlayerID = opponent.userId;
        notification.PlayerName = opponent.username;
        notification.PlayerClan = NO_CLAN;
        notification.PlayerTrophies = isAttack ? fight.defenderTrophies : fight.attackerTrophies;
        notification.TrophiesGet = isAttack ? fight.attackerEarn : fight.defenderEarn;
        if (fight.resourcesList != null)
        {
            notification.Gold = fight.GetResources(ResourceManager.ResourceType.GOLD.ToString());
            notification.Mana = fight.GetResources(ResourceManager.ResourceType.MANA.ToString());
        }
        notification.Timestamp = Usefull.Time.GetUTCTimeFromNixTimestamp(fight.timestamp);
        notification.StarCount = fight.stars;
        notification.Percentage = fight.percent;
        notification.Replay = fight.replay;
        notification.IsRevengeAlreadyDone = !fight.CanRevenge();
        if (fight.ammoList != null)
        {
            notification.UsedProjectiles = fight.ammoList;
        }
        return notification;
    }
}
