using System;
using System.Globalization;

/// <summary>
/// The server's answer to getServerTime (JSON): the current UTC time as ISO 8601 text, e.g.
/// "2026-12-14T04:10:00Z".
/// </summary>
[Serializable]
public class ServerTimeData
{
    public string serverTime = string.Empty;

    /// <summary>
    /// serverTime as a UTC DateTime; text without a zone is taken as UTC.
    /// </summary>
    public DateTime ServerTimeUTC
    {
        get
        {
            return DateTime.Parse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
