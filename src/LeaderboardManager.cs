/*
 * Caches two server leaderboards, the global top players and the player's league, and hands them
 * to listeners through events. A Get call reuses the cached list unless it is missing, older than
 * TIME_TO_REFRESH_DATA seconds, or the viewer's trophy count has changed since the last request.
 * In those cases it starts one request, and the callback stores the list and raises the event.
 * Update must run every frame for the age counters to advance.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardManager : BaseSingletonObject
{
    public delegate void OnTopGlobalLeaderboardRefreshed(List<LeaderboardList.LeaderboardPlayer> leaderboardList);
    public event OnTopGlobalLeaderboardRefreshed OnTopGlobalLeaderboardRefreshedEvent = delegate { };

    public delegate void OnLeagueLeaderboardRefreshed(List<LeaderboardList.LeaderboardPlayer> leaderboardList);
    public event OnLeagueLeaderboardRefreshed OnLeagueLeaderboardRefreshedEvent = delegate { };

    private List<LeaderboardList.LeaderboardPlayer> _topGlobalLeaderboard;
    private List<LeaderboardList.LeaderboardPlayer> _leagueLeaderboard;

    private float _fTimeToRefreshLeague;
    private float _fTimeToRefreshTopGlobal;
    /// <summary>
    /// Age limit in seconds, measured with Time.deltaTime.
    /// </summary>
    public const float TIME_TO_REFRESH_DATA = 300.0f;

    private int _iLastPlayerTrophiesLeague;
    private int _iLastPlayerTrophiesTopGlobal;

    private bool _bGetTopGlobalPlayersInProgress;
    private bool _bGetLeagueInProgress;

    public LeaderboardManager()
    {
    }
    ~LeaderboardManager()
    {
    }
    protected override void InitInternal()
    {
        base.InitInternal();

        _fTimeToRefreshLeague = 0.0f;
        _fTimeToRefreshTopGlobal = 0.0f;

        _iLastPlayerTrophiesLeague = 0;
        _iLastPlayerTrophiesTopGlobal = 0;

        _bGetTopGlobalPlayersInProgress = false;
        _bGetLeagueInProgress = false;
    }
    protected override void DeinitInternal()
    {
        base.DeinitInternal();
    }

    public void Update()
    {
        // Time.deltaTime is scaled time, so the cache does not age while the time scale is 0.
        _fTimeToRefreshLeague += Time.deltaTime;
        _fTimeToRefreshTopGlobal += Time.deltaTime;
    }

    //Get the top players globaly
    public void GetTopGlobalLeaderboard()
    {
        // Example: the last request saw 1200 trophies and the viewer now has 1250, so the list is
        // fetched again even if it is only 10 seconds old.
        if (_topGlobalLeaderboard == null ||
            _fTimeToRefreshTopGlobal > TIME_TO_REFRESH_DATA ||
            _iLastPlayerTrophiesTopGlobal != Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies())
        {
            // While a request is pending, further calls that need a refresh do nothing, and only
            // the pending callback raises the event.
            if (!_bGetTopGlobalPlayersInProgress)
            {
                // The trophy count and age are recorded when the request starts, not when it
                // completes.
                _iLastPlayerTrophiesTopGlobal = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                _fTimeToRefreshTopGlobal = 0.0f;
                _bGetTopGlobalPlayersInProgress = true;

                Usefull.Request.GetTopGlobalPlayers(OnGetTopGlobalPlayersComplete, null);
            }
        }
        else
        {
            OnTopGlobalLeaderboardRefreshedEvent(_topGlobalLeaderboard);
        }
    }
    private void OnGetTopGlobalPlayersComplete(ServerRequest request)
    {
        LeaderboardList list = request.GetData<LeaderboardList>();
        // The whole cached list is replaced by the server's list.
        _topGlobalLeaderboard = list.leaderboard;
        _bGetTopGlobalPlayersInProgress = false;

        OnTopGlobalLeaderboardRefreshedEvent(_topGlobalLeaderboard);
    }



    //Get the top players from my leagu
    public void GetLeagueLeaderboard()
    {
        if (_leagueLeaderboard == null
            || _fTimeToRefreshLeague > TIME_TO_REFRESH_DATA
            || _iLastPlayerTrophiesLeague != Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies())
        {
            if (!_bGetLeagueInProgress)
            {
                _iLastPlayerTrophiesLeague = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                _fTimeToRefreshLeague = 0.0f;
                _bGetLeagueInProgress = true;

                Usefull.Request.GetLeagueList(OnGetLeagueListComplete, null);
            }
        }
        else
        {
            OnLeagueLeaderboardRefreshedEvent(_leagueLeaderboard);
        }
    }
    private void OnGetLeagueListComplete(ServerRequest request)
    {

        LeaderboardList list = request.GetData<LeaderboardList>();
        _leagueLeaderboard = list.leaderboard;
        _bGetLeagueInProgress = false;

        OnLeagueLeaderboardRefreshedEvent(_leagueLeaderboard);
    }

    /// <summary>
    /// iPlayerID is used as a position in the cached list; an out-of-range value returns null.
    /// </summary>
    public LeaderboardList.LeaderboardPlayer GetLeaderboarPlayerFromTopGlobal(int iPlayerID)
    {
        if (iPlayerID >= 0 && iPlayerID < _topGlobalLeaderboard.Count )
        {
            return _topGlobalLeaderboard[iPlayerID];
        }
        return null;
    }

    public LeaderboardList.LeaderboardPlayer GetLeaderboarPlayerFromMyLeague(int iPlayerID)
    {
        if (iPlayerID >= 0 && iPlayerID < _leagueLeaderboard.Count)
        {
            return _leagueLeaderboard[iPlayerID];
        }
        return null;
    }
}
