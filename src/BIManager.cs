/*
 * Records analytics events and paid shop transactions, writing each as one line of text to the
 * Unity log. Callers choose an event by passing a value of one of the nested enums to the generic
 * LogEvent. LogEvent uses the enum's type name as the event group and the value's name as the
 * event, then appends key=value pairs from its params array. Purchase records go through the
 * single TransactionTracker instance instead.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// Analytics of the game: each event is one value of a nested *_BAEVENT / ASK_* enum, logged with
/// its key/value pairs. Events go to the log only; no analytics service is called.
/// </summary>
public class BIManager : BaseSingletonObject
{
    /// <summary>
    /// The three AMMO_*_BAEVENT enums list the same ten ammo kinds in the same order, so each
    /// position has the same underlying value in all three.
    /// </summary>
    public enum AMMO_PRODUCED_BAEVENT
    {
        AMMO_PRODUCED_BIG,
        AMMO_PRODUCED_BOOMERANG,
        AMMO_PRODUCED_CARPET,
        AMMO_PRODUCED_CHAIN,
        AMMO_PRODUCED_CLUSTER,
        AMMO_PRODUCED_DELAY_CLUSTER,
        AMMO_PRODUCED_FAST,
        AMMO_PRODUCED_FIRE,
        AMMO_PRODUCED_ROCKET,
        AMMO_PRODUCED_SPONGE
    }

    public enum AMMO_UPGRADE_BAEVENT
    {
        AMMO_UPGRADE_BIG,
        AMMO_UPGRADE_BOOMERANG,
        AMMO_UPGRADE_CARPET,
        AMMO_UPGRADE_CHAIN,
        AMMO_UPGRADE_CLUSTER,
        AMMO_UPGRADE_DELAY_CLUSTER,
        AMMO_UPGRADE_FAST,
        AMMO_UPGRADE_FIRE,
        AMMO_UPGRADE_ROCKET,
        AMMO_UPGRADE_SPONGE
    }

    public enum AMMO_USED_BAEVENT
    {
        AMMO_USED_BIG,
        AMMO_USED_BOOMERANG,
        AMMO_USED_CARPET,
        AMMO_USED_CHAIN,
        AMMO_USED_CLUSTER,
        AMMO_USED_DELAY_CLUSTER,
        AMMO_USED_FAST,
        AMMO_USED_FIRE,
        AMMO_USED_ROCKET,
        AMMO_USED_SPONGE
    }

    /// <summary>
    /// ASK_USER_IF_ENJOYING_CASTLE and ASK_USER_TO_RATE_US share the value names ANSWER_YES and
    /// ANSWER_NO; in the log they differ only by the type name LogEvent writes before the value.
    /// </summary>
    public enum ASK_USER_IF_ENJOYING_CASTLE
    {
        ANSWER_YES,
        ANSWER_NO
    }

    public enum ASK_USER_TO_RATE_US
    {
        ANSWER_YES,
        ANSWER_NO
    }

    public enum BAD_CONNECTION_BAEVENT
    {
        BAD_CONNECTION_OCCURED
    }

    public enum ERROR_STATE_BAEVENT
    {
        TWO_SCENES_LOADED_AT_THE_SAME_TIME
    }

    /// <summary>
    /// Values are logged by name, not by number, so reordering them leaves log lines unchanged but
    /// renaming one changes them.
    /// </summary>
    public enum GAME_LAUNCH_FLOW_BAEVENT
    {
        GAME_START,
        LOADING_FINISHED,
        TUTORIAL_STARTED,
        TUTORIAL_USERNAME_SHOW,
        TUTORIAL_USERNAME_ENTERED,
        TUTORIAL_USERNAME_REJECTED,
        TUTORIAL_USERNAME_ACCEPTED,
        TUTORIAL_ROOM_START,
        TUTORIAL_ROOM_PLACED,
        TUTORIAL_ROOM_FINISH_NOW,
        TUTORIAL_ROOM_2_START,
        TUTORIAL_ROOM_2_PLACED,
        TUTORIAL_AMMO_FORGE,
        TUTORIAL_AMMO_FINISH_NOW,
        TUTORIAL_AMMO_DONE,
        TUTORIAL_MAP,
        TUTORIAL_GRAYSON_SHOW,
        TUTORIAL_SHOT,
        TUTORIAL_FINISH_BATTLE,
        TUTORIAL_CASTLE_AFTER_BATTLE
    }

    public enum POPUP_OPENED_BAEVENT
    {
        ACHIEVEMENTS,
        AMMO_STORAGE,
        ARMORY,
        BATTLE_SUMMARY,
        CANTOR,
        CATAPULT_WORKSHOP,
        CLANS,
        DEBUG,
        DEFENCE_RAPORT,
        FIND_USER,
        FREE_GEMS_VIDEO,
        INFO,
        LABORATORY,
        LEAGUE_INFO,
        MAP_SLOT_CONTEXT,
        MESSAGE,
        MY_LEAGUE,
        NOTIFICATION,
        OPTIONS,
        PROFILE,
        PROMOTED_LEADERBOARDS,
        SHOP,
        TOP_PLAYERS,
        UPGRADE,
        USERNAME
    }

    public enum RECEIPT_VALIDATION_BAEVENT
    {
        RECEIPT_ERROR,
        RECEIPT_NOT_VALID,
        RECEIPT_NOT_VALID_LOCAL,
        RECEIPT_TRANSCATION_ERROR,
        RECEIPT_VALIDATION_ERROR
    }

    public enum RESOURCE_COLLECT_BAEVENT
    {
        ATTACK_LOOT,
        LOOT_CART,
        MAP_GEMS,
        VIDEO_AD_FREE_GEMS
    }

    /// <summary>
    /// Names reach the log exactly as declared here, so anything reading the log must match these
    /// names.
    /// </summary>
    public enum ROOM_UPGRADE_BAEVENT
    {
        UPGRADE_ACADEMY_OF_MAGIC,
        UPGRADE_ALCHEMICAL_WORKSHOP,
        UPGRADE_AMMO_STORAGE,
        UPGRADE_ARCHER,
        UPGRADE_ARMORY,
        UPGRADE_BASE_ROOM,
        UPGRADE_BUILDER,
        UPGRADE_CANNON,
        UPGRADE_CATAPULT_WORKSHOP,
        UPGRADE_DEFENCE_FIELD_SPEED,
        UPGRADE_EMPTY_ROOM,
        UPGRADE_EXPLORER,
        UPGRADE_FORTIFICATIONS_BIGTOWER,
        UPGRADE_FORTIFICATIONS_BRIDGE_LEFT,
        UPGRADE_FORTIFICATIONS_BRIDGE_RIGHT,
        UPGRADE_FORTIFICATIONS_COPING,
        UPGRADE_FORTIFICATIONS_ROOF,
        UPGRADE_FORTIFICATIONS_ROOF1,
        UPGRADE_FORTIFICATIONS_ROOFTOP_LEFT,
        UPGRADE_FORTIFICATIONS_ROOFTOP_RIGHT,
        UPGRADE_FORTIFICATIONS_ROOM_LEFT,
        UPGRADE_FORTIFICATIONS_ROOM_RIGHT,
        UPGRADE_FORTIFICATIONS_TOWER_LEFT,
        UPGRADE_FORTIFICATIONS_TOWER_RIGHT,
        UPGRADE_FORTIFICATIONS_WALL_LEFT,
        UPGRADE_FORTIFICATIONS_WALL_RIGHT,
        UPGRADE_LABORATORY,
        UPGRADE_MANA_POTION_STORAGE,
        UPGRADE_SHOOTING_ANTI_ALTILERY,
        UPGRADE_SHOOTING_HOMING_MISSILE,
        UPGRADE_SHOOTING_LASER_RAY,
        UPGRADE_TAX_COLLECTOR,
        UPGRADE_THRONE,
        UPGRADE_TREASURY_VAULT
    }

    public enum SCENE_ENTER_BAEVENT
    {
        MAP_SCENE
    }

    public enum THRONE_ROOM_LEVEL_REACHED_BAEVENT
    {
        THRONE_ROOM_UPGRADE
    }

    public enum TRANSACTION_BAEVENT
    {
        AMMO_PRODUCTION,
        AMMO_RESEARCH,
        BOOST_AMMO_PRODUCTION_FOR_AD_WATCH,
        CLOUD_REVEAL,
        INSTANT_FINISH_PRODUCTION,
        INSTANT_FINISH_RESEARCH,
        INSTANT_FINISH_UPGRADE,
        PRODUCTION_BOOST,
        RANDOM_PLAYER_ATTACK,
        ROOM_UPGRADE,
        SEARCH_PLAYER,
        SHOP_ITEM_EXCHANGE,
        SHOP_ITEM_INAPP,
        SHOP_ITEM_INAPP_BUNDLE,
        SHOP_ITEM_ROOM
    }

    public enum USER_ATTACK_BAEVENT
    {
        ATTACK_FROM_MAP,
        ATTACK_FROM_RANDOM,
        ATTACK_FROM_REVENGE,
        ATTACK_FROM_SCOUT
    }

    public enum USER_ATTACK_MASTER_BAEVENT
    {
        ATTACK
    }

    public enum USER_ATTACK_RESULT_BAEVENT
    {
        ATTACK_WON,
        ATTACK_LOST
    }

    /// <summary>
    /// Traces the shop's paid transactions: what was bought, for how much of which resource, and the
    /// real-money revenue (0 for purchases paid in game currency).
    /// </summary>
    public class ShoppingTransactionTracker
    {
        /// <summary>
        /// A null pbd returns without logging. Otherwise the line joins the price data's type, UID,
        /// price with its resource type, value with its resource type, and the revenue argument,
        /// each written through its own ToString.
        /// </summary>
        public void ShoppingMallTraceTransaction(PriceBonusData pbd, float revenue)
        {
            if (pbd == null)
            {
                return;
            }

            Debug.Log("BI transaction: " + pbd.PriceBonusDataType + " UID=" + pbd.UID
                      + " PRICE=" + pbd.Price + " " + pbd.ResourceTypeOfPrice
                      + " VALUE=" + pbd.Value + " " + pbd.ResourceTypeOfValue
                      + " REVENUE=" + revenue);
        }
    }

    public ShoppingTransactionTracker TransactionTracker
    {
        get { return _transactionTracker; }
    }
    /// <summary>
    /// Created along with the manager, so every caller of TransactionTracker gets this one instance
    /// for the manager's lifetime.
    /// </summary>
    private ShoppingTransactionTracker _transactionTracker = new ShoppingTransactionTracker();

    /// <summary>
    /// Logs the event by its enum type and value, followed by its key/value pairs. An odd last
    /// argument is logged as a key with an empty value.
    /// </summary>
    public void LogEvent<TEvent>(TEvent ev, params string[] keyValues)
    {
        StringBuilder line = new StringBuilder("BI event: ");
        // For a nested enum, typeof(TEvent).Name is its own name without BIManager, and appending
        // ev writes the value's name, or its number if the value is undeclared. For example,
        // LogEvent(USER_ATTACK_RESULT_BAEVENT.ATTACK_WON, "level", "3") logs BI event:
        // USER_ATTACK_RESULT_BAEVENT.ATTACK_WON level=3.
        line.Append(typeof(TEvent).Name).Append('.').Append(ev);

        // Steps two items at a time over key/value pairs; with arguments a, 1, b the loop runs for
        // i = 0 and i = 2 and writes a=1 b=.
        for (int i = 0; i < keyValues.Length; i += 2)
        {
            string value = (i + 1 < keyValues.Length) ? keyValues[i + 1] : string.Empty;
            line.Append(' ').Append(keyValues[i]).Append('=').Append(value);
        }

        // The whole event goes out in one Debug.Log call, so it appears as a single log entry.
        Debug.Log(line.ToString());
    }
}
