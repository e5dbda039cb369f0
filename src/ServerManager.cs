/*
 * Sends the game's server requests along two paths: a queue that Update drains one request at a
 * time, or an immediate coroutine per request tracked by its id. Both paths run
 * ServerRequest.ProceedRequest as a coroutine on Singleton.Instance. A network error with attempts
 * left is retried after three seconds. Any other outcome runs the request's error or complete
 * delegate. While the reinit flag is set, only the init and server-time routes get through, and
 * sending one of them clears the flag. StopServerManager sets the flag again. The nested
 * serializable classes turn action arguments into JSON bodies, and the class also resolves the
 * host's IP protocol and drives logout and reset.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ServerManager : BaseSingletonObject
{
    public enum IPprotocol
    {
        UNKNOWN = 0,
        IPV4,
        IPV6
    };

    /// <summary>
    /// Written by ResolveProtocolType and shared by all instances. It stays UNKNOWN when the DNS
    /// lookup throws or returns no IPv4 or IPv6 address.
    /// </summary>
    public static IPprotocol ProtocolType = IPprotocol.UNKNOWN;
    public delegate void OnLoginStatusChangedDelegate();
    public delegate void LowConnectionChange();
    /// <summary>
    /// Both events start with an empty handler, so they can be invoked directly without a null
    /// check even when nothing has subscribed.
    /// </summary>
    public event OnLoginStatusChangedDelegate OnUserLoginComplete = () => { };
    public event LowConnectionChange OnLowConnectionChange = () => { };

    static public bool workOffline_Profile = false;
    static public bool workOffline_Balconomy = false;

    public bool debugUpdateProfile = false;
    /// <summary>
    /// Queued requests run strictly one at a time. The head stays in the queue while it runs and is
    /// removed only by FreeRequest once it has a final outcome, so Update sees isBusy set and
    /// starts nothing else.
    /// </summary>
    Queue<ServerRequest> queue = new Queue<ServerRequest>();
    /// <summary>
    /// Maps a request id to the coroutine currently running that request. A retry replaces the
    /// entry, so StopServerManager always stops the latest attempt.
    /// </summary>
    Dictionary<int, Coroutine> asyncCoroutines = new Dictionary<int, Coroutine>();
    /// <summary>
    /// Pre-incremented in SendRequest, so after a reset to 0 the first request gets id 1.
    /// </summary>
    private int requestId = 0;
    /// <summary>
    /// Set by PeekRequest when the queue head starts and cleared by FreeRequest when it is
    /// dequeued.
    /// </summary>
    private bool isBusy = false;
    private Coroutine coroutine;
    /// <summary>
    /// Starts true, so the first requests that pass must be init or server time. StopServerManager
    /// sets it true again.
    /// </summary>
    private bool reinit = true;
    /// <summary>
    /// Default attempt count, given only to requests whose ConnectionAttempts is -1. It starts at 2
    /// and is raised in ProceedRequest. No code here sets it back to 2.
    /// </summary>
    private int generalConnectionAttempts = 2;

    /// <summary>
    /// Static, so every instance reads and writes the same id through the UserId property.
    /// </summary>
    protected static string userId = string.Empty;

    //============================================================
    // Nested classes - Serializable JSON class Requests
    [global::System.Serializable]
    public class CollectAchievementRequestData
    {
        public string achievementId = string.Empty;
        public int reward;
        public int step;

        public CollectAchievementRequestData()
        { }

        /// <summary>
        /// JsonUtility serializes the public fields, so field names become the JSON keys. For
        /// example, ("a", 5, 2) gives {"achievementId":"a","reward":5,"step":2}. Renaming a field
        /// in any of these classes changes the key the server receives.
        /// </summary>
        public static string GetRequestBody(string achievementId, int reward, int step)
        {
            CollectAchievementRequestData collectAchievementRequestData = new CollectAchievementRequestData()
            {
                achievementId = achievementId,
                reward = reward,
                step = step
            };
            return JsonUtility.ToJson(collectAchievementRequestData);
        }
    }

    [global::System.Serializable]
    public class FreeTutorialAmmoRequest
    {
        public string projectileId = string.Empty;
        public int amount;

        public FreeTutorialAmmoRequest()
        { }

        public static string GetRequestBody(string projectileId, int amount)
        {
            FreeTutorialAmmoRequest freeTutorialAmmoRequest = new FreeTutorialAmmoRequest()
            {
                projectileId = projectileId,
                amount = amount
            };
            return JsonUtility.ToJson(freeTutorialAmmoRequest);
        }

    }
    [global::System.Serializable]
    public class FinishBuildingImmediatelyRequestData
    {
        public string roomId = string.Empty;
        public int hardSpend;
        public double minutesToFinishConstruction;

        public FinishBuildingImmediatelyRequestData()
        { }

        public static string GetRequestBody(string roomId, int hardSpend, double minutesToFinishConstruction)
        {
            FinishBuildingImmediatelyRequestData finishBuildingImmediatelyRequestData = new FinishBuildingImmediatelyRequestData()
            {
                roomId = roomId,
                hardSpend = hardSpend,
                minutesToFinishConstruction = minutesToFinishConstruction

            };
            return JsonUtility.ToJson(finishBuildingImmediatelyRequestData);
        }
    }

    [global::System.Serializable]
    public class BoostProductionRequestData
    {
        public string roomId = string.Empty;
        public int hardSpend;

        public BoostProductionRequestData()
        { }

        public static string GetRequestBody(string roomId, int hardSpend)
        {
            BoostProductionRequestData boostProductionRequestData = new BoostProductionRequestData()
            {
                roomId = roomId,
                hardSpend = hardSpend
            };
            return JsonUtility.ToJson(boostProductionRequestData);
        }
    }

    [global::System.Serializable]
    public class FinishResearchProjectileImmediatelyRequestData
    {
        public int hardSpend;
        public double minutesToFinishResearch;

        public FinishResearchProjectileImmediatelyRequestData()
        { }

        public static string GetRequestBody(int hardSpend, double minutesToFinishResearch)
        {
            FinishResearchProjectileImmediatelyRequestData finishResearchProjectileImmediatelyRequestData = new FinishResearchProjectileImmediatelyRequestData()
            {
                hardSpend = hardSpend,
                minutesToFinishResearch = minutesToFinishResearch
            };
            return JsonUtility.ToJson(finishResearchProjectileImmediatelyRequestData);
        }
    }

    [global::System.Serializable]
    public class FinishAmmoProductionRequestData
    {
        public int hardSpend;
        public double secondsToFinishAmmoProduction;

        public FinishAmmoProductionRequestData()
        { }

        public static string GetRequestBody(int hardSpend, double secondsToFinishAmmoProduction)
        {
            FinishAmmoProductionRequestData finishAmmoProductionRequestData = new FinishAmmoProductionRequestData()
            {
                hardSpend = hardSpend,
                secondsToFinishAmmoProduction = secondsToFinishAmmoProduction
            };
            return JsonUtility.ToJson(finishAmmoProductionRequestData);
        }
    }

    [global::System.Serializable]
    public class ExchangeResourcesRequestData
    {
        public int hardSpend;
        public string resourceType = string.Empty;
        public int resourceQuantity;

        public ExchangeResourcesRequestData()
        { }

        public static string GetRequestBody(int hardSpend, string resourceType, int resourceQuantity)
        {
            ExchangeResourcesRequestData exchangeResourcesRequestData = new ExchangeResourcesRequestData()
            {
                hardSpend = hardSpend,
                resourceType = resourceType,
                resourceQuantity = resourceQuantity
            };
            return JsonUtility.ToJson(exchangeResourcesRequestData);
        }
    }

    [global::System.Serializable]
    public class BuyRoomRequestData
    {
        public string roomType = string.Empty;
        public string resourceType = string.Empty;
        public string clientBuilidingStartTimestamp = string.Empty;

        public int resourceQuantity;
        public float xPosition;
        public float yPosition;

        public BuyRoomRequestData()
        { }

        public static string GetRequestBody(string roomType, string resourceType, string clientBuilidingStartTimestamp, int resourceQuantity, Vector2 position)
        {
            // The Vector2 is split into two top-level float keys instead of a nested x/y object. A
            // position of (3.5, -1) is sent as xPosition 3.5 and yPosition -1.
            BuyRoomRequestData buyRoomRequestData = new BuyRoomRequestData()
            {
                roomType = roomType,
                resourceType = resourceType,
                clientBuilidingStartTimestamp = clientBuilidingStartTimestamp,
                resourceQuantity = resourceQuantity,
                xPosition = position.x,
                yPosition = position.y
            };
            return JsonUtility.ToJson(buyRoomRequestData);
        }
    }

    [global::System.Serializable]
    public class CancelBuildingRoomRequestData
    {
        public string roomId = string.Empty;

        public CancelBuildingRoomRequestData()
        { }

        public static string GetRequestBody(string roomId)
        {
            CancelBuildingRoomRequestData cancelBuildingRoomRequestData = new CancelBuildingRoomRequestData()
            {
                roomId = roomId
            };
            return JsonUtility.ToJson(cancelBuildingRoomRequestData);
        }
    }

    [global::System.Serializable]
    public class CollectResourceFromCollectorsRequestData
    {
        public string roomId = string.Empty;
        public string resourceType = string.Empty;
        public int resourceQuantity;
        public long collectTimestamp;

        public CollectResourceFromCollectorsRequestData()
        { }

        public static string GetRequestBody(string roomId, string resourceType, int resourceQuantity, long collectTimestamp)
        {
            CollectResourceFromCollectorsRequestData resourceRequestData = new CollectResourceFromCollectorsRequestData()
            {
                roomId = roomId,
                resourceType = resourceType,
                resourceQuantity = resourceQuantity,
                collectTimestamp = collectTimestamp
            };
            return JsonUtility.ToJson(resourceRequestData);
        }
    }

    [global::System.Serializable]
    public class UpgradeRoomRequestData
    {
        public string roomId = string.Empty;
        public string clientBuilidingStartTimestamp = string.Empty;

        public UpgradeRoomRequestData()
        { }

        public static string GetRequestBody(string roomId, string clientBuilidingStartTimestamp)
        {
            UpgradeRoomRequestData requestData = new UpgradeRoomRequestData()
            {
                roomId = roomId,
                clientBuilidingStartTimestamp = clientBuilidingStartTimestamp
            };
            return JsonUtility.ToJson(requestData);
        }
    }

    [global::System.Serializable]
    public class ProduceAmmoRequestData
    {
        public string projectileId = string.Empty;
        public string productionStartTimestamp = string.Empty;
        public int projectileAmount;

        public ProduceAmmoRequestData()
        { }

        public static string GetRequestBody(string projectileId, string productionStartTimestamp, int projectileAmount)
        {
            ProduceAmmoRequestData produceAmmoRequestData = new ProduceAmmoRequestData()
            {
                projectileId = projectileId,
                productionStartTimestamp = productionStartTimestamp,
                projectileAmount = projectileAmount,
            };
            return JsonUtility.ToJson(produceAmmoRequestData);
        }
    }

    [global::System.Serializable]
    public class ResearchProjectileRequestData
    {
        public string projectileId = string.Empty;

        public ResearchProjectileRequestData()
        { }

        public static string GetRequestBody(string projectileId)
        {
            ResearchProjectileRequestData resourceRequestData = new ResearchProjectileRequestData()
            {
                projectileId = projectileId
            };
            return JsonUtility.ToJson(resourceRequestData);
        }
    }

    [global::System.Serializable]
    public class CancelAmmoProductionRequestData
    {
        public string projectileId = string.Empty;
        public int indexInProductionQueue;
        public int projectileAmount;

        public CancelAmmoProductionRequestData()
        { }

        public static string GetRequestBody(string projectileId, int indexInProductionQueue, int projectileAmount)
        {
            CancelAmmoProductionRequestData cancelAmmoProductionRequestData = new CancelAmmoProductionRequestData()
            {
                projectileId = projectileId,
                indexInProductionQueue = indexInProductionQueue,
                projectileAmount = projectileAmount
            };
            return JsonUtility.ToJson(cancelAmmoProductionRequestData);
        }
    }

    [global::System.Serializable]
    public class DestroyFortificationRequestData
    {
        public string roomId = string.Empty;

        public DestroyFortificationRequestData()
        { }

        public static string GetRequestBody(string roomId)
        {
            DestroyFortificationRequestData destroyFortificationRequestData = new DestroyFortificationRequestData()
            {
                roomId = roomId
            };
            return JsonUtility.ToJson(destroyFortificationRequestData);
        }
    }

    [global::System.Serializable]
    public class UncoverCloudRequestData
    {
        public int id;
        public int goldPrice;

        public UncoverCloudRequestData()
        { }

        public static string GetRequestBody(int id, int goldPrice)
        {
            UncoverCloudRequestData uncoverCloudRequestData = new UncoverCloudRequestData()
            {
                id = id,
                goldPrice = goldPrice
            };
            return JsonUtility.ToJson(uncoverCloudRequestData);
        }
    }

    [global::System.Serializable]
    public class FinishBuildingRequestData
    {
        public string roomId = string.Empty;
        public FinishBuildingRequestData()
        { }

        public static string GetRequestBody(string roomId)
        {
            FinishBuildingRequestData finishBuildingRequestData = new FinishBuildingRequestData()
            {
                roomId = roomId
            };
            return JsonUtility.ToJson(finishBuildingRequestData);
        }
    }

    [global::System.Serializable]
    public class SetRoomPositionRequestData
    {
        public string roomId = string.Empty;
        public float xPosition;
        public float yPosition;
        public SetRoomPositionRequestData()
        { }

        public static string GetRequestBody(string roomId, Vector2 position)
        {
            SetRoomPositionRequestData setRoomPositionRequestData = new SetRoomPositionRequestData()
            {
                roomId = roomId,
                xPosition = position.x,
                yPosition = position.y
            };
            return JsonUtility.ToJson(setRoomPositionRequestData);
        }
    }

    [global::System.Serializable]
    public class FlipFortificationRequestData
    {
        public string roomId = string.Empty;
        public FlipFortificationRequestData()
        { }

        public static string GetRequestBody(string roomId)
        {
            FlipFortificationRequestData destroyFortificationRequestData = new FlipFortificationRequestData()
            {
                roomId = roomId
            };
            return JsonUtility.ToJson(destroyFortificationRequestData);
        }
    }

    [global::System.Serializable]
    public class FinishResearchProjectileRequestData
    {
        public FinishResearchProjectileRequestData()
        { }

        /// <summary>
        /// The class has no fields, so the body is always the empty JSON object "{}".
        /// </summary>
        public static string GetRequestBody()
        {
            FinishResearchProjectileRequestData finishResearchProjectileRequestData = new FinishResearchProjectileRequestData()
            {
            };
            return JsonUtility.ToJson(finishResearchProjectileRequestData);
        }
    }

    [global::System.Serializable]
    public class FinishProjectileRequestData
    {
        public string projectileId = string.Empty;
        public int projectileAmount;
        public bool isTutorialOn;

        public FinishProjectileRequestData()
        { }

        public static string GetRequestBody(string projectileId, int projectileAmount, bool isTutorialOn)
        {
            FinishProjectileRequestData finishProjectileRequestData = new FinishProjectileRequestData()
            {
                projectileId = projectileId,
                projectileAmount = projectileAmount,
                isTutorialOn = isTutorialOn
            };
            return JsonUtility.ToJson(finishProjectileRequestData);
        }
    }

    [global::System.Serializable]
    public class RemoveProjectileRequestData
    {
        public string projectileId = string.Empty;
        public int projectileAmount;

        public RemoveProjectileRequestData()
        { }

        public static string GetRequestBody(string projectileId, int projectileAmount)
        {
            RemoveProjectileRequestData removeProjectileRequestData = new RemoveProjectileRequestData()
            {
                projectileId = projectileId,
                projectileAmount = projectileAmount
            };
            return JsonUtility.ToJson(removeProjectileRequestData);
        }
    }

    [global::System.Serializable]
    public class ShowLootCartRequestData
    {
        public bool showed = false;
        public long seenTimestamp;


        public ShowLootCartRequestData()
        { }

        public static string GetRequestBody(bool showed, long seenTimestamp)
        {
            ShowLootCartRequestData showLootCartRequestData = new ShowLootCartRequestData()
            {
                showed = showed,
                seenTimestamp = seenTimestamp
            };
            return JsonUtility.ToJson(showLootCartRequestData);
        }
    }

    [global::System.Serializable]
    public class ReduceProductionTimeRequestData
    {
        public int reducedTime;

        public ReduceProductionTimeRequestData()
        { }

        /// <summary>
        /// The seconds value is sent under the key reducedTime, so the unit appears only in the
        /// parameter name.
        /// </summary>
        public static string GetRequestBody(int TimeToReduceInSeconds)
        {
            ReduceProductionTimeRequestData reduceProductionTimeRequestData = new ReduceProductionTimeRequestData()
            {
                reducedTime = TimeToReduceInSeconds
            };
            return JsonUtility.ToJson(reduceProductionTimeRequestData);
        }
    }

    [global::System.Serializable]
    public class TutorialProgressRequestData
    {
        public int tutorialState;

        public TutorialProgressRequestData()
        { }

        public static string GetRequestBody(int tutorialState)
        {
            TutorialProgressRequestData tutorialProgressRequestData = new TutorialProgressRequestData()
            {
                tutorialState = tutorialState
            };
            return JsonUtility.ToJson(tutorialProgressRequestData);
        }
    }

    [global::System.Serializable]
    public class StoryProgressRequestData
    {
        public string eventId = string.Empty;

        public StoryProgressRequestData()
        { }

        public static string GetRequestBody(string eventId)
        {
            StoryProgressRequestData storyProgressRequestData = new StoryProgressRequestData()
            {
                eventId = eventId
            };
            return JsonUtility.ToJson(storyProgressRequestData);
        }
    }


    [global::System.Serializable]
    public class GetStatisticsRequestData
    {
        public string userId = string.Empty;

        public GetStatisticsRequestData()
        { }

        public static string GetRequestBody(string userId)
        {
            GetStatisticsRequestData getStatisticsRequestData = new GetStatisticsRequestData()
            {
                userId = userId
            };
            return JsonUtility.ToJson(getStatisticsRequestData);
        }
    }


    [global::System.Serializable]
    public class LastNotificationVisibleRequestData
    {
        public long timestamp;

        public LastNotificationVisibleRequestData()
        { }

        public static string GetRequestBody(long timestamp)
        {
            LastNotificationVisibleRequestData lastNotificationVisibleRequestData = new LastNotificationVisibleRequestData()
            {
                timestamp = timestamp
            };
            return JsonUtility.ToJson(lastNotificationVisibleRequestData);
        }
    }
    //===============================================================

    public static bool IsThisAProductionServer()
    {
        // Has no condition and returns true on every call.
        return true;
    }

    /// <summary>
    /// Starts from UNKNOWN so a rerun does not keep an earlier result. Dns.GetHostEntry blocks the
    /// calling thread until the lookup finishes or fails.
    /// </summary>
    public static void ResolveProtocolType()
    {
        ProtocolType = IPprotocol.UNKNOWN;

        // When the OS has no IPv6 support, IPv4 is chosen without any DNS lookup.
        if (!Socket.OSSupportsIPv6)
        {
            ProtocolType = IPprotocol.IPV4;
            return;
        }

        string hostname = ServerSetup.Hostname;
        // Only the http and https scheme prefixes are removed before the host name goes to DNS.
        hostname = hostname.Replace("https://", string.Empty);
        hostname = hostname.Replace("http://", string.Empty);

        try
        {
            IPHostEntry host = Dns.GetHostEntry(hostname);

            // Any IPv6 address wins regardless of order, and IPv4 is taken only while nothing is
            // set yet. For example, [IPv4, IPv6] first sets IPV4 and then IPV6 overwrites it,
            // while [IPv6, IPv4] keeps IPV6.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    Debug.Log("TYPE: IPV6 => IP: " + ip.ToString());
                    ProtocolType = IPprotocol.IPV6;
                }

                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    Debug.Log("TYPE: IPV4 => IP: " + ip.ToString());
                    if (ProtocolType == IPprotocol.UNKNOWN)
                        ProtocolType = IPprotocol.IPV4;
                }
            }
        }
        catch (Exception e)
        {
            // A failed lookup is only logged. Because GetHostEntry throws before the loop,
            // ProtocolType is left as UNKNOWN.
            DebugUtils.Log(e.Message);
        }
    }

    /// <summary>
    /// Public entry point that invokes OnUserLoginComplete through the private helper.
    /// </summary>
    public void RaiseUserChangeEvent()
    {
        CallOnUserStatusChangedEvent();
    }

    private void CallOnUserStatusChangedEvent()
    {
        OnUserLoginComplete();
    }

    /// <summary>
    /// Cleared by StopServerManager along with the request state.
    /// </summary>
    string _userAccessToken = string.Empty;
    public string UserAccessToken
    {
        get { return _userAccessToken; }
        set { _userAccessToken = value; }
    }

    public string UserId { get { return userId; } set { userId = value; } }

    ~ServerManager()
    {
    }

    /// <summary>
    /// The protocol is resolved during init, after the base initialization has run.
    /// </summary>
    protected override void InitInternal()
    {
        base.InitInternal();

        ResolveProtocolType();
    }

    protected override void DeinitInternal()
    {
        // The handler is removed only while the singleton is still valid, since reaching
        // GuiManager goes through it.
        if (Singleton.IsValid)
        {
            Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= ResetApplication;
        }

        base.DeinitInternal();
    }

    public bool IsReinitSet()
    {
        return reinit;
    }

    /// <summary>
    /// Compares against full routes built without the debug prefix, so only the versioned init and
    /// getServerTime routes match. A debug route or any other form of the URL does not.
    /// </summary>
    public bool isInitRequest(string url)
    {
        if (url == ServerPath.GetPathRoute(ServerPath.PostInit) || url == ServerPath.GetPathRoute(ServerPath.GetServerTime))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Steps run in order: reinit filter, id assignment, default attempts, then queue or start.
    /// Setting mustQueueRequest to false bypasses the queue, so the request can run alongside the
    /// queued one.
    /// </summary>
    public void SendRequest(ServerRequest request, bool mustQueueRequest = true)
    {
        // Skipped requests are only logged, and neither of their delegates runs.
        if (reinit && !isInitRequest(request.Url))
        {
            Debug.Log("SKIPPED REQUEST REINIT: " + request.Url);
            return;
        }

        request.RequestId = ++requestId;
        // -1 marks an attempt count the caller left unset. It takes the current default, which is
        // 2 at first and 10 after a queued success with an empty queue.
        if (request.ConnectionAttempts == -1)
        {
            request.SetConnectionAttempts(generalConnectionAttempts);
        }

        if (mustQueueRequest)
        {
            queue.Enqueue(request);
        }
        else
        {
            // Dictionary.Add throws on a duplicate key. Ids are unique because requestId only
            // grows until StopServerManager clears the dictionary and resets it together.
            asyncCoroutines.Add(request.RequestId, Singleton.Instance.StartCoroutine(InstantRequest(request)));
        }

        // The flag clears once an init route is sent, not when it succeeds, so later requests pass
        // even if that init call fails.
        if (reinit && isInitRequest(request.Url))
        {
            reinit = false;
        }
    }


    /// <summary>
    /// Waits for the request's own coroutine and then reads its error to choose retry, error
    /// delegate or complete delegate.
    /// </summary>
    private IEnumerator InstantRequest(ServerRequest request)
    {
        yield return Singleton.Instance.StartCoroutine(request.ProceedRequest());
        ErrorDataJSON error = request.getError();
        if (error != null)
        {
            // DecrementAttempt is evaluated first, so an attempt is used up on every error,
            // including non-network ones. Those non-network errors still go straight to the error
            // delegate.
            if (request.DecrementAttempt() > 0 && error.GetGeneralType() == ErrorDataJSON.ErrorType.NETWORK_ERROR)
            {
                yield return new WaitForSeconds(3);
                // The new coroutine replaces this one under the same id, so StopServerManager
                // stops the retry rather than the finished attempt.
                asyncCoroutines[request.RequestId] = Singleton.Instance.StartCoroutine(InstantRequest(request));
                OnLowConnectionChange();
            }
            else
            {
                // The delegate runs before the entry is removed, so the id is still tracked while
                // the delegate runs.
                request.RunErrorDelegate();
                asyncCoroutines.Remove(request.RequestId);
            }
        }
        else
        {
            request.RunCompleteDelegate();
            asyncCoroutines.Remove(request.RequestId);
        }
    }

    /// <summary>
    /// Queued counterpart of InstantRequest. The head stays in the queue and isBusy stays set
    /// through retries, so every later queued request waits behind it.
    /// </summary>
    private IEnumerator ProceedRequest(ServerRequest request)
    {
        yield return Singleton.Instance.StartCoroutine(request.ProceedRequest());
        ErrorDataJSON error = request.getError();
        if (error != null)
        {
            if (request.DecrementAttempt() > 0 && error.GetGeneralType() == ErrorDataJSON.ErrorType.NETWORK_ERROR)
            {
                yield return new WaitForSeconds(3);
                coroutine = Singleton.Instance.StartCoroutine(ProceedRequest(request));
                OnLowConnectionChange(); //display low connection icon in low connection
            }
            else
            {
                // The request is dequeued before its delegate runs. A request the delegate queues
                // therefore lands behind the remaining ones, and the next request can start on the
                // following Update.
                FreeRequest();
                request.RunErrorDelegate();
            }
        }
        else
        {
            FreeRequest();
            request.RunCompleteDelegate();
            if (queue.Count == 0) //On successful network response and empty queue, revert connection attemptes to 10
            {
                generalConnectionAttempts = 10;
            }
        }
    }

    /// <summary>
    /// Starts at most one queued request per call, and only when none is running.
    /// </summary>
    public void Update()
    {
        if (queue.Count > 0 && !isBusy)
        {
            PeekRequest();
        }
    }

    /// <summary>
    /// Peek rather than Dequeue keeps the running request at the head until FreeRequest removes it.
    /// </summary>
    private void PeekRequest()
    {
        isBusy = true;
        ServerRequest peekRequest = queue.Peek();
        coroutine = Singleton.Instance.StartCoroutine(ProceedRequest(peekRequest));
    }

    /// <summary>
    /// Does nothing on an empty queue. Otherwise it removes the head and lets Update start the next
    /// request.
    /// </summary>
    private void FreeRequest()
    {
        if (queue.Count > 0)
        {
            Debug.Log("FREE REQUST " + queue.Peek().Url);
            queue.Dequeue();
            isBusy = false;
        }
    }

    /// <summary>
    /// reinit is set first, so any request sent from here on is skipped unless it is init or server
    /// time. Stopped requests never run their complete or error delegates.
    /// </summary>
    public void StopServerManager()
    {
        reinit = true;
        FreeRequest();
        queue.Clear();
        Usefull.Request.ClearStackedRequest();

        if (coroutine != null)
        {
            Singleton.Instance.StopCoroutine(coroutine);
        }

        // Stops the latest coroutine stored for every immediate request. The dictionary is cleared
        // only after the loop, because modifying it while iterating its keys would throw.
        foreach (int id in asyncCoroutines.Keys)
        {
            Singleton.Instance.StopCoroutine(asyncCoroutines[id]);
        }
        asyncCoroutines.Clear();

        // Resetting the counter is safe because the dictionary is empty by now, so reused ids
        // cannot collide.
        requestId = 0;
        _userAccessToken = string.Empty;
        Debug.Log("RESET SERVER MANAGER");
    }

    /// <summary>
    /// Stops all traffic, ends a running battle and replay recording, reverts the castle source to
    /// the profile, and shows a message whose answer resets the application.
    /// </summary>
    public void LogoutUser(string sMessageText)
    {
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= ResetApplication;
        // Removing before adding keeps ResetApplication subscribed only once, even if LogoutUser
        // runs repeatedly.
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += ResetApplication;

        Singleton.ServerManager.StopServerManager();

        if (Singleton.GameManager.IsBattleInProgress())
        {
            Singleton.GameManager.DisableGameManager();
            if (Singleton.ReplayManager.IsRecording)
                Singleton.ReplayManager.StopRecording();
        }

        Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

        // Texts are looked up by key. INACTIVITY_LOGOUT gets its own title, any other non-empty
        // key uses a generic title, and a null or empty key shows a sync-problem message instead.
        if (!string.IsNullOrEmpty(sMessageText))
        {
            if (sMessageText.Equals("INACTIVITY_LOGOUT"))
            {
                Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("ARE_YOU_THERE"), Singleton.TextManager.GetText(sMessageText));
            }
            else
            {
                Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_22"), Singleton.TextManager.GetText(sMessageText));
            }
        }
        else
        {
            Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("SERVER_SYNC_PROBLEM"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_12"));
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so a later popup answer does not reset again. bResult is ignored,
    /// so either answer resets.
    /// </summary>
    public void ResetApplication(bool bResult)
    {
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= ResetApplication;
        Singleton.ScenesManager.ResetApplication();
    }

    /// <summary>
    /// Unsubscribes itself, opens the platform store link, then resets the application whatever
    /// bResult is.
    /// </summary>
    public void SendUserToShopToUpdateApp(bool bResult)
    {
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= SendUserToShopToUpdateApp;
        Application.OpenURL(Singleton.DataViewer.PlatformShopLinks.GetPlatformShopLinkToApp());
        Singleton.ScenesManager.ResetApplication();
    }

}
