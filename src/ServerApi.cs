/*
 * Wraps the game-server endpoints the client calls, one static method per endpoint. Each method
 * builds a fresh ServerRequest, picks the route and HTTP verb, and adds the platform and auth
 * headers. It then adds query values or a body, registers the caller's callbacks and sends the
 * request. Most routes go through ServerPath.GetPathRoute and take the token from
 * Singleton.ServerManager.UserAccessToken, which is read when the method runs. No method returns
 * data; results come back only through the ServerRequestComplete and ServerRequestError delegates.
 * Three helpers at the end supply the x-plat value, the lang header value and an uppercase hex MD5
 * digest.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// The class keeps no fields of its own. Each method creates a local ServerRequest, configures it
/// and sends it, so the only inputs besides the arguments are ServerPath, ServerSetup,
/// Singleton.ServerManager and Singleton.TextManager.
/// </summary>
public static class ServerApi
{
	// server_setup.yml

	public static void GetServerHealthCheck(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// The health check goes to a raw path without GetPathRoute and sends no auth or platform
		// header. The completion and error callbacks are registered on the request.
		ServerRequest request = new ServerRequest(ServerPath.GetServerHealthCheck, "GET");
		// Both callbacks default to null and are handed to the request without a check here, so
		// how a missing handler is treated is up to ServerRequest.
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Sent with the parameterless Send, as are most of the plain GET reads below, rather than
		// Send(true) or InstantSend.
		request.Send();
	}

	// api.yml

	public static void GetServerTime(ServerRequestComplete onComplete = null)
	{
		// Authenticates with the static ServerSetup.ApiToken instead of the per-user token, so
		// this call reads nothing from ServerManager.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetServerTime), "GET");
		request.AddHeader("X-Createrria-Auth", ServerSetup.ApiToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.OnComplete(onComplete);
		// The method takes no ServerRequestError, so no OnError handler is registered and only a
		// successful result reaches the caller.
		request.Send();
	}

	/// <summary>
	/// The timestamp is an int supplied by the caller; this method does not check its range or unit
	/// before sending it.
	/// </summary>
	public static void GetFightHistory(int timestamp, ServerRequestComplete onComplete = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetFightHistory), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		// The timestamp travels as a query value under the name timestamp, not as part of the
		// path.
		request.AddParams("timestamp", timestamp);
		request.OnComplete(onComplete);
		request.Send();
	}
	/// <summary>
	/// Fetches another player's battle data by ID, using the same headers as the other
	/// authenticated GETs.
	/// </summary>
	public static void GetUserBattleData(string userID, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// The ID is glued onto the route with a slash before GetPathRoute sees it. For userID "42"
		// the argument is ServerPath.GetEnemyData + "/42". The ID is concatenated as is, so any
		// slash or reserved character inside it becomes part of the path.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetEnemyData + "/" + userID), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Uses InstantSend rather than Send; the same choice is made in GetUserData, GetReplay,
		// PostReplay and PostStartBattle.
		request.InstantSend();
	}

	/// <summary>
	/// Same shape as GetUserBattleData; only the base path differs, ServerPath.GetUserData instead
	/// of GetEnemyData.
	/// </summary>
	public static void GetUserData(string userID, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// As above, the raw userID becomes a path segment after a slash, with no escaping here.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetUserData + "/" + userID), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.InstantSend();
	}

	/// <summary>
	/// A GET that also attaches a payload value, which no other GET in this class does.
	/// </summary>
	public static void GetRefreshMap(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetRefreshMap), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		// sendTime is DateTime.Now, the device's local clock and time zone, not UTC, taken when
		// this line runs.
		request.AddPayload("sendTime", DateTime.Now);
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Sent with Send(true), unlike the other GET methods, which call Send() with no flag or
		// InstantSend.
		request.Send(true);
	}

	/// <summary>
	/// Looks up a stored replay by its ID.
	/// </summary>
	public static void GetReplay(string replayId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetReplay), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		// The replay ID goes in as the replayId query value rather than a path segment, unlike the
		// user lookups above.
		request.AddParams("replayId", replayId);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.InstantSend();
	}

	/// <summary>
	/// version defaults to an empty string.
	/// </summary>
	public static void GetBalconomy(string version = "", ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// GetPathRoute gets a second argument of true here, as for PostBalconomy, PostCastleChange
		// and the calls in the Debug section; every other route uses the one-argument form.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetBalconomy, true), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		// The version query value is added on every call, including when the caller leaves the
		// default.
		request.AddParams("version", version);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Parameterless authenticated GET; the response content is left entirely to the completion
	/// callback.
	/// </summary>
	public static void GetTopGlobalPlayers(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetTopGlobalPlayers), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
        request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Same template as GetTopGlobalPlayers with a different route.
	/// </summary>
	public static void GetLeagueList(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetLeagueList), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	// Compares if the user has finished the tutorial
	public static void GetTutorialCheck(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// Plain authenticated GET with no parameters; the answer arrives only through onComplete.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetTutorialCheck), "GET");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Takes a typed notification object instead of a prebuilt string and serializes it itself.
	/// </summary>
	public static void PostFightHistory(PostFightNotification notification, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFightHistory), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// JsonUtility.ToJson writes only the public and SerializeField fields of a serializable
		// type, so data kept in properties or dictionaries on PostFightNotification is not sent.
		request.Add(JsonUtility.ToJson(notification));
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Raw-body template used by most Post methods below: JSON content type, user token, caller's
	/// string as the body, and Send(true) or Send.
	/// </summary>
	public static void PostUncoverCloud(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostUncoverCloud), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		// The string is passed to Add unchanged, with no serialization or validation here, so the
		// caller must supply the JSON the endpoint expects.
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	/// <summary>
	/// Sends a single named field instead of a caller-built body.
	/// </summary>
	public static void PostDisplayName(string displayName, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostDisplayName), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// The two-argument Add places the value under the key display_name; the caller passes only
		// the name text.
		request.Add("display_name", displayName);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Requests a new opponent for a given location.
	/// </summary>
	public static void PostFindNewPlayer(int locationId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFindNewPlayer), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// locationId goes under the key locationId, the same key PostCollectReward uses.
		request.Add("locationId", locationId);
		// A sendTime payload from DateTime.Now (local time) is added alongside the field, as in
		// GetRefreshMap.
		request.AddPayload("sendTime", DateTime.Now);
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Sent with plain Send, unlike most later Post methods, which pass true.
		request.Send();
	}
	/// <summary>
	/// One of two overloads for the same route; the compiler picks between them by the static type
	/// of requestBody, Hashtable or string.
	/// </summary>
	public static void PostIAPVerify(Hashtable requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostIAPVerify), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// The Hashtable is added whole under the key receipt, not merged into the body as separate
		// fields.
		request.Add("receipt", requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	/// <summary>
	/// String overload: route, headers and the receipt key all match the Hashtable version; only
	/// the value type differs.
	/// </summary>
	public static void PostIAPVerify(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostIAPVerify), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// Here the receipt value is a string, so any receipt text already in JSON form is sent as
		// a string value under receipt rather than as a nested object.
		request.Add("receipt", requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	/// <summary>
	/// Writes to the same route family as GetBalconomy.
	/// </summary>
	public static void PostBalconomy(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// Uses the true flag on GetPathRoute, matching GetBalconomy, so both read and write go
		// through that form.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostBalconomy, true), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Like PostFightHistory, serializes a typed object rather than taking a string.
	/// </summary>
	public static void PostReplay(ReplayWebData replay, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostReplay), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		// JsonUtility rules apply: only serializable public or SerializeField fields of
		// ReplayWebData end up in the body.
		request.Add(JsonUtility.ToJson(replay));
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Sent with InstantSend, unlike the other Post methods except PostStartBattle.
		request.InstantSend();
	}

	/// <summary>
	/// Authenticates with ServerSetup.ApiToken, like GetServerTime, so it reads no user token from
	/// ServerManager.
	/// </summary>
	public static void PostInit(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostInit), "POST");
		request.AddHeader("x-plat", GetRuntimePlatform());
		// lang carries the two-letter code from GetISO6391LanguageCode, always one of the nine
		// codes it can return.
		request.AddHeader("lang", GetISO6391LanguageCode());
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("X-Createrria-Auth", ServerSetup.ApiToken);
		// Body is the caller's string, passed through unchanged.
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	
	/// <summary>
	/// Raw-body battle call; sent with InstantSend.
	/// </summary>
	public static void PostStartBattle(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostStartBattle), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		// InstantSend rather than Send(true), unlike the other fight reports that follow.
		request.InstantSend();
	}
	
	/// <summary>
	/// Raw-body fight report; caller supplies the JSON.
	/// </summary>
	public static void PostFightDealedDamage(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFightDealedDamage), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		// From here on most Post methods pass true to Send; the plain Send() calls are kept for
		// the reads, the IAP and Balconomy posts and the Debug calls.
		request.Send(true);
	}
	
	/// <summary>
	/// Same template as PostFightDealedDamage; only the route differs.
	/// </summary>
	public static void PostFightShootProjectile(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFightShootProjectile), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
    }
	
	/// <summary>
	/// Same raw-body fight template with Send(true).
	/// </summary>
	public static void PostFightStars(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFightStars), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
    }

    /// <summary>
    /// Same raw-body fight template; route PostFightStealResources.
    /// </summary>
    public static void PostFightStealResources(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFightStealResources), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body post for the end of a battle, following the same Send(true) path as the other fight
	/// reports.
	/// </summary>
	public static void PostEndBattle(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostEndBattle), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template with Send(true).
	/// </summary>
	public static void PostLootCartCollect(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostLootCartCollect), "POST");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("Content-Type", "application/json");
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Sends one named field instead of a caller-built body.
	/// </summary>
	public static void PostCastleChange(string definitionType, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// Route built with the true flag, as for the Balconomy calls.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCastleChange, true), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		// The only field is definitionType, under that exact key.
		request.Add("definitionType", definitionType);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

    /// <summary>
    /// Both the completion and error callbacks are registered on this request.
    /// </summary>
    public static void PostCollectReward(int iLocationId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCollectReward), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		// iLocationId is sent under the key locationId, as in PostFindNewPlayer, but here without
		// a sendTime payload.
		request.Add("locationId", iLocationId);
		request.OnComplete(onComplete);
		request.OnError(onError);
		// Send(true), unlike PostFindNewPlayer, which uses plain Send for the same key.
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; the same header order (content type, platform, auth) is repeated in the
	/// methods that follow.
	/// </summary>
	public static void PostFinishBuildingImmediately(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishBuildingImmediately), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template with Send(true).
	/// </summary>
	public static void PostBoostProduction(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostBoostProduction), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		// Caller's JSON is passed straight to Add with no serialization here.
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template with Send(true); the route is PostFinishResearchProjectileImmediately, a
	/// separate route from PostFinishResearchProjectile further down.
	/// </summary>
	public static void PostFinishResearchProjectileImmediately(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishResearchProjectileImmediately), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFinishAmmoProduction(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishAmmoProduction), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; the exchange details are entirely in the caller's string.
	/// </summary>
	public static void PostExchangeResources(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostExchangeResources), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostBuyRoom(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostBuyRoom), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostCancelBuildingRoom(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCancelBuildingRoom), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostCollectResourceFromCollectors(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCollectResourceFromCollectors), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostUpgradeRoom(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostUpgradeRoom), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostProduceAmmo(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostProduceAmmo), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostResearchProjectile(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostResearchProjectile), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostCancelAmmoProduction(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCancelAmmoProduction), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostDestroyFortification(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostDestroyFortification), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Separate route from PostFinishBuildingImmediately above, though the request is built the
	/// same way.
	/// </summary>
	public static void PostFinishBuilding(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishBuilding), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; position data must already be encoded by the caller.
	/// </summary>
	public static void PostSetRoomPosition(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostSetRoomPosition), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFlipFortification(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFlipFortification), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Separate route from PostFinishResearchProjectileImmediately and PostFinishProjectile, though
	/// all three are built alike.
	/// </summary>
	public static void PostFinishResearchProjectile(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishResearchProjectile), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFinishProjectile(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishProjectile), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostRemoveProjectile(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostRemoveProjectile), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostStoryProgress(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostStoryProgress), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostTutorialProgress(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostTutorialProgress), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// A POST despite the Get in its name, so the query details travel in the caller's JSON body
	/// rather than as query values.
	/// </summary>
	public static void PostGetStatistics(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostGetStatistics), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
        request.OnComplete(onComplete);
        request.OnError(onError);
        request.Send(true);
    }
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostLastNotificationVisible(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostLastNotificationVisible), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
    
    /// <summary>
    /// Raw-body template, same headers and Send(true).
    /// </summary>
    public static void PostShowLootCart(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null) {
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostShowLootCart), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
    }

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFinishAmmoCommercial(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null) {
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFinishAmmoCommercial), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
    }
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFreeGemsCommercial(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null) {
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFreeGemsCommercial), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
        request.Send(true);
    }

    /// <summary>
    /// Raw-body template; Send(true).
    /// </summary>
    public static void PostCollectAchievement(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostCollectAchievement), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostUserActivity(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostUserActivity), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostRefillResources(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostRefillResources), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Raw-body template; Send(true).
	/// </summary>
	public static void PostFreeTutorialAmmo(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostFreeTutorialAmmo), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	
	/// <summary>
	/// Sends one named field rather than a prebuilt body.
	/// </summary>
	public static void PostClanEmail(string email, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostClanEmail), "POST");
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		// The value is added under the key email with no format check here.
		request.Add("email", email);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}
	// Requests.yml
	public static void PutUserUpdate(string requestBody, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
    {
		// Uses PUT, and appends the fixed segment /me where GetUserData appends a caller-given ID.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PutUserUpdate + "/me"), "PUT");
		request.AddHeader("x-plat", GetRuntimePlatform());
		// Adds the same lang header as PostInit, so this is the other call whose request depends
		// on TextManager's loaded language.
		request.AddHeader("lang", GetISO6391LanguageCode());
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.Add(requestBody);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send(true);
	}

	public static void PostUserRateApp(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
        // Takes no data from the caller.
        ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostUserRateApp), "POST");
        request.AddHeader("Content-Type", "application/json");
        request.AddHeader("x-plat", GetRuntimePlatform());
        request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
        // The body is the literal empty JSON object {}, passed through Add like the caller-built
        // strings elsewhere.
        request.Add("{}");
        request.OnComplete(onComplete);
        request.OnError(onError);
        request.Send(true);
    }

	//  Debug.yml
	public static void GetDebugRemoveProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// The Debug calls share one shape: true flag on GetPathRoute, platform and user token
		// headers, no parameters and plain Send().
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetDebugRemoveProjectiles, true), "GET");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	
	/// <summary>
	/// Same debug GET shape with its own route.
	/// </summary>
	public static void GetDebugAddProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetDebugAddProjectiles, true), "GET");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	
	/// <summary>
	/// Same debug GET shape with its own route.
	/// </summary>
	public static void GetDebugUpgradeProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetDebugUpgradeProjectiles, true), "GET");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	
	/// <summary>
	/// Same debug GET shape with its own route.
	/// </summary>
	public static void GetDebugDowngradeProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetDebugDowngradeProjectiles, true), "GET");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Debug POST carrying one int.
	/// </summary>
	public static void PostDebugAddGems(int amount, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostDebugAddGems, true), "POST");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("Content-Type", "application/json");
		// amount is sent under the key amount without a range check here.
		request.Add("amount", amount);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	public static void PostDebugInAppPurchase(string inAppId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// Reuses the PostIAPVerify route, but with the true flag on GetPathRoute, and sends an
		// inAppId field instead of a receipt.
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.PostIAPVerify, true), "POST");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.AddHeader("Content-Type", "application/json");
		// inAppId is the only field; no receipt key is sent on this call.
		request.Add("inAppId", inAppId);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}
	
	public static void GetPrepareFightHistory(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
	{
		// Same shape as the Debug GETs: true flag, no parameters, plain Send().
		ServerRequest request = new ServerRequest(ServerPath.GetPathRoute(ServerPath.GetPrepareFightHistory, true), "GET");
		request.AddHeader("x-plat", GetRuntimePlatform());
		request.AddHeader("X-Createrria-Auth", Singleton.ServerManager.UserAccessToken);
		request.OnComplete(onComplete);
		request.OnError(onError);
		request.Send();
	}

	/// <summary>
	/// Returns the MD5 digest of input as 32 uppercase hex characters, since MD5 gives 16 bytes and
	/// each becomes two characters.
	/// </summary>
	public static string CalculateHash(string input)
	{
		StringBuilder hashString = new StringBuilder();
		// The using block disposes the MD5 instance even if hashing throws.
		using (MD5 md5Hash = MD5.Create())
		{
			// Convert input to MD5 hash and store inside result
			byte[] combinedString = Encoding.ASCII.GetBytes(input);
			byte[] hashBytes = md5Hash.ComputeHash(combinedString);

			// Convert the byte array to a string
			for (int i = 0; i < hashBytes.Length; i++)
			{
				// X2 pads each byte to two uppercase hex digits, so 10 becomes 0A and 255 becomes
				// FF; without padding the result would not be a fixed 32 characters.
				hashString.Append(hashBytes[i].ToString("X2"));
			}
		}
		return hashString.ToString();
	}

	/// <summary>
	/// Maps TextManager's loaded language to a two-letter ISO 639-1 code for the lang header.
	/// </summary>
	public static string GetISO6391LanguageCode()
	{
		// Reads the language at call time, so the header follows whatever language is loaded at
		// that moment.
		TextManager.ELockKitLanguages lang = Singleton.TextManager.LoadedLanguage;
		// SYSTEM_LANGUAGE, HASH and MAXLENGTH are folded into ENGLISH before the switch, so they
		// return en without reaching the log line below.
		if (lang == TextManager.ELockKitLanguages.SYSTEM_LANGUAGE)
		{
			lang = TextManager.ELockKitLanguages.ENGLISH;
		}
		if (lang == TextManager.ELockKitLanguages.HASH)
		{
			lang = TextManager.ELockKitLanguages.ENGLISH;
		}
		if (lang == TextManager.ELockKitLanguages.MAXLENGTH)
		{
			lang = TextManager.ELockKitLanguages.ENGLISH;
		}
		// Nine languages have explicit codes; for example GERMAN returns de and SWEDISH returns
		// sv.
		switch (lang)
		{
			case TextManager.ELockKitLanguages.DUTCH:
				return "nl";
			case TextManager.ELockKitLanguages.ENGLISH:
				return "en";
			case TextManager.ELockKitLanguages.FRENCH:
				return "fr";
			case TextManager.ELockKitLanguages.GERMAN:
				return "de";
			case TextManager.ELockKitLanguages.ITALIAN:
				return "it";
			case TextManager.ELockKitLanguages.POLISH:
				return "pl";
			case TextManager.ELockKitLanguages.PORTUGUESE:
				return "pt";
			case TextManager.ELockKitLanguages.SPANISH:
				return "es";
			case TextManager.ELockKitLanguages.SWEDISH:
				return "sv";
		}
		// Any enum value without a case is logged by name and then falls back to en, so the method
		// always returns one of the nine codes above.
		DebugUtils.Log("Unspecified language: " + lang);
		return "en";
	}
	/// <summary>
	/// Supplies the value for every x-plat header in this class.
	/// </summary>
	public static string GetRuntimePlatform()
    {
		// A fixed string that does not vary by device or runtime, so every request carries the
		// same platform tag.
		return "AGP";
    }
}
