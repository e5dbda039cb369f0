// Stand-in for the IronSource ads plug-in's IronSourcePlacement, so the game's code runs here.

/// <summary>A rewarded ad placement's reward. With no ads, none is ever handed out.</summary>
public class IronSourcePlacement
{
    private readonly string _rewardName;
    private readonly int _rewardAmount;

    internal IronSourcePlacement(string rewardName, int rewardAmount)
    {
        _rewardName = rewardName;
        _rewardAmount = rewardAmount;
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
