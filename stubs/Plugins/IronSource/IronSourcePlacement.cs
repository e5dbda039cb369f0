// Stand-in for the IronSource ads plug-in's IronSourcePlacement, so the game's code runs here.

/// <summary>A rewarded ad placement, by its name, and the reward it hands out.</summary>
public class IronSourcePlacement
{
    private readonly string _placementName;
    private readonly string _rewardName;
    private readonly int _rewardAmount;

    internal IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        _placementName = placementName;
        _rewardName = rewardName;
        _rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return _placementName;
    }

    public string getRewardName()
    {
        return _rewardName;
    }

    public int getRewardAmount()
    {
        return _rewardAmount;
    }
}
