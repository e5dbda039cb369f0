using System;

/// <summary>
/// One in-app product as the balconomy lists it (gem packs and bundles): the store product id, the
/// shop label and the number of gems it gives. PriceBonusData builds on it.
/// </summary>
[Serializable]
public class PriceBonusDataBase
{
    public string UID = string.Empty;
    public string Name = string.Empty;
    /// <summary>
    /// Store product id; empty for anything not bought with real money.
    /// </summary>
    public string InAppID = string.Empty;
    public int Value;
}
