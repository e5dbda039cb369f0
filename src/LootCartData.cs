using System;

/// <summary>
/// Body of the loot cart collect request (JSON): how many castles fill the cart and what was taken.
/// </summary>
[Serializable]
public class LootCartData
{
    public int defeatedCastles;
    public int goldCollected;
    public int manaCollected;
}
