/*
 * Holds the route segments for the server API and builds full routes from them. GetPathRoute
 * prefixes a segment with "/" + ServerSetup.ApiVersion + "/" or, in debug mode, with "/debug/".
 * With ApiVersion "v1", PostInit becomes "/v1/init", and PostDebugAddGems with debug true becomes
 * "/debug/AddGems". ServerManager.isInitRequest compares request URLs against the routes built for
 * PostInit and GetServerTime. The fields are public static and not readonly, so any code can
 * reassign one, and that changes every route built from it afterwards.
 */
using UnityEngine;

public static class ServerPath
{
    public static string GetPathRoute(string path, bool debug = false)
    {
        // The parentheses make the conditional choose only the prefix. Without them, the debug
        // case would return "/debug/" without the path.
        return (debug ? "/debug/" : "/" + ServerSetup.ApiVersion + "/") + path;
    }
    //////////////////////// GET PARTS ////////////////////////
    // Service
    //////////////////////// GET PARTS ////////////////////////
    public static string RESTUser = "users";
    /// <summary>
    /// This segment and PostInit are the two routes allowed through while ServerManager's reinit
    /// flag is set, so renaming either changes which requests pass.
    /// </summary>
    public static string GetServerTime = "getServerTime";
    /// <summary>
    /// Unlike the other segments, this one already begins with a slash.
    /// </summary>
    public static string GetServerHealthCheck = "/_internal/server/health/k19wi180a9ed9rdl";
    public static string GetFightHistory = "getFightHistory";
    public static string GetReplay = "getReplay";
    public static string GetRefreshMap = "refreshMap";
    public static string GetUserData = "getUserData";
    public static string GetEnemyData = "getEnemyData";
    public static string GetTopGlobalPlayers = "getTopGlobalPlayers";
    public static string GetLeagueList = "getLeague";
    public static string GetTutorialCheck = "tutorialCheck";

    //////////////////////// POST PARTS ////////////////////////
    public static string PostFightHistory = "postFightHistory";
    public static string PostUserLogin = "auth";
    public static string PostFindNewPlayer = "findNewPlayer";
    public static string PostUncoverCloud = "uncoverCloud";
    public static string PostReplay = "postReplay";
    public static string PostInit = "init";

    public static string PostStartBattle = "postStartBattle";
    public static string PostFightDealedDamage = "postFightDealedDamage";
    public static string PostFightStars = "postFightStars";
    public static string PostFightShootProjectile = "postFightShootProjectile";
    public static string PostFightStealResources = "postFightStealResources";
    public static string PostEndBattle = "postEndBattle";

    public static string PostDisplayName = "postDisplayName";
    public static string PostLootCartCollect = "postLootCartCollect";

    public static string PutUserUpdate = "userUpdate";

    public static string PostCollectReward = "postCollectReward";

    /// <summary>
    /// Contains a slash, so the built route has an extra path level, for example "/v1/iap/verify".
    /// </summary>
    public static string PostIAPVerify = "iap/verify";

    /// <summary>
    /// The segments from here through PostShowLootCart start with a capital letter. The server
    /// matches whatever case is stored here.
    /// </summary>
    public static string PostFinishBuildingImmediately = "FinishBuildingImmediately";
    public static string PostBoostProduction = "BoostProduction";
    public static string PostFinishResearchProjectileImmediately = "FinishResearchProjectileImmediately";
    public static string PostFinishAmmoProduction = "FinishAmmoProduction";
    public static string PostExchangeResources = "ExchangeResources";
    public static string PostBuyRoom = "BuyRoom";
    public static string PostCancelBuildingRoom = "CancelBuildingRoom";
    public static string PostCollectResourceFromCollectors = "CollectResourceFromCollectors";
    public static string PostUpgradeRoom = "UpgradeRoom";
    public static string PostProduceAmmo = "ProduceAmmo";
    public static string PostResearchProjectile = "ResearchProjectile";
    public static string PostCancelAmmoProduction = "CancelAmmoProduction";
    public static string PostDestroyFortification = "DestroyFortification";
    public static string PostFinishBuilding = "FinishBuilding";
    public static string PostSetRoomPosition = "SetRoomPosition";
    public static string PostFlipFortification = "FlipFortification";
    public static string PostFinishResearchProjectile = "FinishResearchProjectile";
    public static string PostFinishProjectile = "FinishProjectile";
    public static string PostRemoveProjectile = "RemoveProjectile";
    public static string PostStoryProgress = "StoryProgress";
    public static string PostTutorialProgress = "TutorialProgress";
    public static string PostGetStatistics = "GetStatistics";
    public static string PostLastNotificationVisible = "LastNotificationVisible";
    public static string PostShowLootCart = "ShowLootCart";

    public static string PostFinishAmmoCommercial = "postFinishAmmoCommercial";
    public static string PostFreeGemsCommercial = "postFreeGemsCommercial";
    public static string PostCollectAchievement = "postCollectAchievement";
    public static string PostRefillResources = "postRefillResources";
    public static string PostUserActivity = "userActivity";
    public static string PostFreeTutorialAmmo = "postFreeTutorialAmmo";
    public static string PostClanEmail = "postClanEmail";
    public static string PostUserRateApp = "postUserRateApp";

    public static string GetBalconomy = "getBalconomy";
    public static string PostBalconomy = "postBalconomy";

    /// <summary>
    /// Has the same segment as PostDebugCastleChange, so the two routes differ only by the prefix
    /// GetPathRoute adds when debug is true.
    /// </summary>
    public static string PostCastleChange = "changeCastle";

    //////////////////////// DEBUG PATHS ////////////////////////
    public static string PostDebugCastleChange = "changeCastle";
    public static string GetDebugRemoveProjectiles = "RemoveProjectiles";
    public static string GetDebugAddProjectiles = "AddProjectiles";
    public static string GetDebugUpgradeProjectiles = "UpgradeProjectiles";
    public static string GetDebugDowngradeProjectiles = "DowngradeProjectiles";
    public static string PostDebugAddGems = "AddGems";

    /// <summary>
    /// A get route kept after the debug group; whether it gets the debug prefix depends only on the
    /// flag passed to GetPathRoute.
    /// </summary>
    public static string GetPrepareFightHistory = "prepareDefenceFightHistory";

}
