using System;

/// <summary>
/// A recorded battle as it goes to the server (postReplay) and comes back (getReplay), as JSON: the
/// fight history entry it belongs to and the packed replay bytes.
/// </summary>
[Serializable]
public class ReplayWebData
{
    public string fightHistoryId = string.Empty;
    public byte[] replay;

    public ReplayWebData()
    {
    }

    public ReplayWebData(string fightHistoryId, byte[] replay)
    {
        this.fightHistoryId = fightHistoryId;
        this.replay = replay;
    }
}
