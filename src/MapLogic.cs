using System;

/// <summary>
/// Handles the server's map replies (refresh, find a new player): the reply carries the
/// player's map slots, which replace the profile's, then OnMapRefreshed tells the map scene.
/// </summary>
public static class MapLogic
{
    public static event Action OnMapRefreshed;

    public static void OnMapRefreshComplete(ServerRequest request)
    {
        PlayerJSONProfile reply = request.GetData<PlayerJSONProfile>();
        if (reply == null || reply.map == null)
        {
            return;
        }

        Singleton.DataManager.ProfileManager.JSONData.map = reply.map;

        if (OnMapRefreshed != null)
        {
            OnMapRefreshed();
        }
    }
}
