using System;

/// <summary>
/// One purchase as ShoppingMall handles it: what kind it is, its price and the resource the price is
/// paid in, and what it gives (Value in ResourceTypeOfValue). Rooms and projectiles are priced from the
/// balconomy; other prices are worked out by the caller. In-app products carry an InAppID and are paid
/// through the store.
/// </summary>
[Serializable]
public class PriceBonusData : PriceBonusDataBase
{
    public enum PBDType
    {
        PBD_GEMS,
        PBD_BUNDLE,
        PBD_ROOM,
        PBD_ROOM_UPGRADE,
        PBD_BOOST,
        PBD_PROJECTILE,
        PBD_RESEARCH,
        PBD_IMMEDIATE_FINISH_UPGRADE,
        PBD_IMMEDIATE_FINISH_PRODUCTION,
        PBD_IMMEDIATE_FINISH_RESEARCH,
        PBD_EXCHANGE_GEMS_TO_GOLD,
        PBD_EXCHANGE_GEMS_TO_MANA,
        PBD_CLOUD,
        PBD_SEARCH_PLAYER,
        PBD_ATTACK_RANDOM_PLAYER,
    }

    /// <summary>
    /// Not ResourceManager.ResourceType: OTHER stands for anything that is neither a resource nor gems
    /// (real money, or nothing given).
    /// </summary>
    public enum ResourceType
    {
        GOLD,
        MANA,
        RUBY,
        OTHER,
    }

    public PBDType PriceBonusDataType;
    public int Price;
    public ResourceType ResourceTypeOfPrice;
    public ResourceType ResourceTypeOfValue;
    /// <summary>
    /// Room upgrades keep the level here; for in-app products the store price is written here after a
    /// purchase.
    /// </summary>
    public string Desc = string.Empty;

    /// <summary>
    /// An in-app product from the balconomy. It is paid through the store, so the price type is OTHER.
    /// </summary>
    public PriceBonusData(PriceBonusDataBase inAppData, PBDType type, ResourceType valueType)
    {
        UID = inAppData.UID;
        Name = inAppData.Name;
        InAppID = inAppData.InAppID;
        Value = inAppData.Value;

        PriceBonusDataType = type;
        ResourceTypeOfPrice = ResourceType.OTHER;
        ResourceTypeOfValue = valueType;
    }

    /// <summary>
    /// A price in the given resource that gives no resource back, e.g. a random attack paid in gold.
    /// </summary>
    public PriceBonusData(PBDType type, int price, ResourceType priceType)
    {
        PriceBonusDataType = type;
        Price = price;
        ResourceTypeOfPrice = priceType;
        ResourceTypeOfValue = ResourceType.OTHER;
    }

    /// <summary>
    /// An exchange of gems for value units of gold or mana.
    /// </summary>
    public PriceBonusData(int price, string uid, int value, ResourceType valueType)
    {
        UID = uid;
        Price = price;
        Value = value;

        PriceBonusDataType = (valueType == ResourceType.MANA) ? PBDType.PBD_EXCHANGE_GEMS_TO_MANA : PBDType.PBD_EXCHANGE_GEMS_TO_GOLD;
        ResourceTypeOfPrice = ResourceType.RUBY;
        ResourceTypeOfValue = valueType;
    }

    /// <summary>
    /// A gem price worked out by the caller, e.g. finishing a construction, production or research at
    /// once. uid names what is finished.
    /// </summary>
    public PriceBonusData(int price, string uid, PBDType type)
    {
        UID = uid;
        Price = price;

        PriceBonusDataType = type;
        ResourceTypeOfPrice = ResourceType.RUBY;
        ResourceTypeOfValue = ResourceType.OTHER;
    }

    /// <summary>
    /// A map purchase for one cloud or slot id: clouds are paid in gold (as the map shows their price),
    /// a new opponent for a slot in gems.
    /// </summary>
    public PriceBonusData(int id, int price, PBDType type)
    {
        UID = id.ToString();
        Price = price;

        PriceBonusDataType = type;
        ResourceTypeOfPrice = (type == PBDType.PBD_CLOUD) ? ResourceType.GOLD : ResourceType.RUBY;
        ResourceTypeOfValue = ResourceType.OTHER;
    }

    /// <summary>
    /// A room bought (PBD_ROOM), upgraded to level (PBD_ROOM_UPGRADE) or boosted at level (PBD_BOOST),
    /// priced from the balconomy room level. A new builder costs gems by the number of builders, as
    /// the shop shows it; a boost costs the level's boostCost in gems.
    /// </summary>
    public PriceBonusData(DataManager.CastleDataManager.CastleData.RoomType roomType, PBDType type, int level)
    {
        string roomId = DataManager.CastleDataManager.GetRoomId(roomType);
        DataManager.BalconomyDataManager.RoomLevel roomLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(roomId, level);
        DataManager.BalconomyDataManager.RoomDefinition roomDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetRoomDefinition(roomId);

        UID = roomType.ToString();
        Desc = level.ToString();

        PriceBonusDataType = type;
        ResourceTypeOfValue = ResourceType.OTHER;

        switch (type)
        {
            case PBDType.PBD_BOOST:
                Price = roomLevel.boostCost;
                ResourceTypeOfPrice = ResourceType.RUBY;
                break;
            case PBDType.PBD_ROOM:
                Price = roomLevel.costValue;
                ResourceTypeOfPrice = GetResourceTypeOfCostCategory(roomDefinition.buyCostCategoryId);
                if (roomType == DataManager.CastleDataManager.CastleData.RoomType.BUILDER)
                {
                    Price = Singleton.DataManager.BalconomyManager.Viewer.GetBuilderGemsCostByCurrentBuilderCount(Singleton.DataManager.CastleManager.Viewer.GetBuildersCount());
                }
                break;
            default:
                Price = roomLevel.costValue;
                ResourceTypeOfPrice = GetResourceTypeOfCostCategory(roomDefinition.upgradeCostCategoryId);
                break;
        }
    }

    /// <summary>
    /// Producing projectile.Amount projectiles at their level (PBD_PROJECTILE), or researching the
    /// level projectile.Level (PBD_RESEARCH), priced from the balconomy projectile level.
    /// </summary>
    public PriceBonusData(ProjectileManager.BaseProjectileData projectile, PBDType type)
    {
        string projectileId = Singleton.ProjectileManager.GetRawProjectileID(projectile.ID);
        DataManager.BalconomyDataManager.ProjectileLevel projectileLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(projectileId, projectile.Level);
        DataManager.BalconomyDataManager.ProjectileDefinition projectileDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(projectileId);

        UID = projectileId;
        Desc = projectile.Level.ToString();

        PriceBonusDataType = type;
        ResourceTypeOfPrice = GetResourceTypeOfCostCategory(projectileDefinition.costCategoryId);
        ResourceTypeOfValue = ResourceType.OTHER;

        if (type == PBDType.PBD_RESEARCH)
        {
            Price = projectileLevel.researchCost;
        }
        else
        {
            Price = projectileLevel.costValue * projectile.Amount;
        }
    }

    /// <summary>
    /// Balconomy cost categories: "resourceGold", "resourceMana", "resourceRuby".
    /// </summary>
    private static ResourceType GetResourceTypeOfCostCategory(string costCategoryId)
    {
        switch (costCategoryId)
        {
            case "resourceGold":
                return ResourceType.GOLD;
            case "resourceMana":
                return ResourceType.MANA;
            case "resourceRuby":
                return ResourceType.RUBY;
            default:
                return ResourceType.OTHER;
        }
    }
}
