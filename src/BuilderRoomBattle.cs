/*
 * Battle room whose destruction, after the base DESTROYED event, advances the achivManpower
 * achievement by one.
 */
using UnityEngine;
using static DataManager;

public class BuilderRoomBattle : BaseRoomBattle
{
    protected override void TerminateRoomInternal()
    {
        base.TerminateRoomInternal();
        Singleton.AppAchievementManager.IncrementAchievementProgres(AppAchievementManager.Achievements.achivManpower, 1);
    }
}
