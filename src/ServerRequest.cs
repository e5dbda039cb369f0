/*
 * Builds one HTTP call to the game server, runs it as a coroutine and passes the outcome to
 * callbacks or to app-wide error handling. Callers configure a request by chaining Add, AddParams,
 * AddHeader, OnComplete and OnError, then call Send or InstantSend, which hand the object to
 * Singleton.ServerManager. ProceedRequest picks the URL scheme, appends the query string and
 * serializes a JSON body for POST and PUT. It then waits for the response and stores any error.
 * After that coroutine finishes, getError, GetData, RunCompleteDelegate and RunErrorDelegate read
 * the request and error fields it left behind.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

public delegate void ServerRequestComplete(ServerRequest request);
public delegate void ServerRequestError(ErrorDataJSON error);

public class ServerRequest
{
    /// <summary>
    /// Both events start with an empty delegate, so invoking them with no subscribers does nothing
    /// instead of throwing.
    /// </summary>
    private event ServerRequestComplete onComplete = delegate { };
    private event ServerRequestError onError = delegate { };
    
    private bool useSsl;
    private ErrorDataJSON error;
    /// <summary>
    /// A new request object is built on each ProceedRequest. GetData reads this object's response,
    /// so it is only usable after that coroutine has finished.
    /// </summary>
    private HTTP.Request request;
    private int requestId;
    private string urlPath;
    private string requestMethod = "GET";

    /// <summary>
    /// GetPostRequestData turns these keyed fields into the JSON body. stringFields holds at most
    /// one raw JSON object, and its members are placed in front of these fields.
    /// </summary>
    private Hashtable fields = new Hashtable();
    private string stringFields = string.Empty;
    /// <summary>
    /// This data is only stored for callers to read back; nothing in the send path serializes it.
    /// </summary>
    private Dictionary<string, object> _payload = new Dictionary<string, object>();

    private static ServerRequestComplete sharedCompleteCallback;
    private static ServerRequestError sharedErrorCallback;
    /// <summary>
    /// Starts at -1 and changes only through SetConnectionAttempts and DecrementAttempt.
    /// </summary>
    private int connectionAttempts = -1;
    
    private Dictionary<string, string> _headers = new Dictionary<string, string>();
    private Dictionary<string, string> _parameters = new Dictionary<string, string>();
    
    public ServerRequest(string url, string httpMethod = "GET")
    {
        urlPath = url;
        requestMethod = httpMethod;

        // useSsl decides which scheme ProceedRequest forces onto the hostname.
        if (ServerSetup.IsThisAProductionServer() == true)
        {
            useSsl = true;
        }
        else
        {
            useSsl = false;
        }
    }
    
    public int RequestId
    {
        get { return requestId; }
        set { requestId = value; }
    }

    public string Url
    {
        get { return urlPath; }
    }

    public int ConnectionAttempts
    {
        get { return connectionAttempts; }
    }

    public Dictionary<string, string> Headers
    {
        get { return _headers; }
    }
    
    public Dictionary<string, string> parameters
    {
        get { return _parameters; }
    }
    
    public void AddPayload(string key, object ob)
    {
        // Dictionary.Add throws ArgumentException if the key was already added.
        _payload.Add(key, ob);
    }

    public object GetPayload(string key)
    {
        // Reading a key that was never added throws KeyNotFoundException.
        return _payload[key];
    }

    #region adding parameters functions
    public ServerRequest Add(string key, object value)
    {
        // Hashtable.Add throws ArgumentException on a key already present, so each field can be
        // set only once.
        fields.Add(key, value);
        return this;
    }
    
    public ServerRequest Add(Hashtable data)
    {
        // Each key is cast to string, so a non-string key in data throws InvalidCastException.
        foreach (string key in data.Keys)
        {
            fields.Add(key, data[key]);
        }
        return this;
    }

    public ServerRequest Add(string jsonString)
    {
        // Only one raw JSON string may be added per request; a second non-empty call throws.
        if (string.IsNullOrEmpty(stringFields))
        {
            stringFields = jsonString;
        }
        else
        {
            throw new Exception("Request already had json string data !");
        }
        
        return this;
    }

    // this method is for adding query parameters to uri as '?A=b' where A is key and b is value given in method AddParams
    public ServerRequest AddParams(string key, object value)
    {
        // A null value throws NullReferenceException here. Values stay as text until ProceedParams
        // joins them onto urlPath.
        parameters.Add(key, value.ToString());
        return this;
    }
    #endregion
    
    // this doesn't overwrite delegate, instead it adds to delegate, so it can be called many times
    // - so be carreful when you call it, as it can be called many times
    public ServerRequest OnComplete(ServerRequestComplete completeCb)
    {
        if (completeCb != null)
        {
            onComplete += completeCb;
        }
        return this;
    }

    // this doesn't overwrite delegate, instead it adds to delegate, so it can be called many times
    // - so be carreful when you call it, as it can be called many times
    public ServerRequest OnError(ServerRequestError errorCb)
    {
        if (errorCb != null)
        {
            onError += errorCb;
        }
        return this;
    }

    public ServerRequest AddHeader(string name, string value)
    {
        // A null or empty name or value is skipped silently. A repeated name throws from
        // Dictionary.Add.
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
        {
            return this;
        }
        _headers.Add(name, value);
        return this;
    }

    public ServerRequest SetConnectionAttempts(int repeatTimes)
    {
        connectionAttempts = repeatTimes;
        return this;
    }

    public int DecrementAttempt()
    {
        // Returns the new count. For example, after SetConnectionAttempts(3) the first call
        // returns 2.
        connectionAttempts--;
        return connectionAttempts;
    }
    
    public void InstantSend() 
    {
        // Without an access token, only init requests go out. Any other request is dropped here
        // and no callback runs.
        if (!Singleton.ServerManager.isInitRequest(Url) && Singleton.ServerManager.UserAccessToken == string.Empty)
        {
            return;
        }
        // Applies the same guard as Send but passes false for mustQueueRequest.
        Send(false);
    }

    public void Send(bool mustQueueRequest = true)
    {
        if (!Singleton.ServerManager.isInitRequest(Url) && Singleton.ServerManager.UserAccessToken == string.Empty)
        {
            return;
        }
        Singleton.ServerManager.SendRequest(this, mustQueueRequest);
    }

    private void ProceedHeaders()
    {
        foreach (string key in _headers.Keys)
        { 
            // Runs after ProceedRequest has added the ApplicationVersion header.
            request.AddHeader(key, _headers[key]);
        }
    }

    private void ProceedParams()
    {
        if (parameters.Count > 0)
        {
            // The query is written into urlPath itself, so Url includes it afterwards. Clearing
            // parameters at the end stops a repeated call from appending it a second time.
            urlPath += "?";
            // This flag is false only for the first pair, so '&' goes before every later pair:
            // {a:1, b:2} gives "?a=1&b=2".
            bool afterFirstPair = false;
            foreach (string key in parameters.Keys)
            {
                if (afterFirstPair == true)
                {
                    urlPath += "&";
                }
                afterFirstPair = true;

                urlPath = urlPath + key + "=" + parameters[key];
            }
            
            parameters.Clear();
        }
    }

    // builds json string from fields and stringField
    private byte[] GetPostRequestData()
    {
        // Example: fields {n:3, ok:true, s:"a\"b"} give "n":3,"ok":true,"s":"a\"b" in Hashtable
        // enumeration order, and the whole body is then wrapped in braces.
        string newPostData = string.Empty;
        foreach (string key in fields.Keys)
        {
            if (fields[key] is string)
            {
                // Quotes and backslashes inside string values are escaped for the JSON body.
                newPostData = newPostData + "\"" + key + "\":" + "\"" + ((string)fields[key]).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",";
                continue;
            }
            
            if (fields[key] is Hashtable)
            {
                // this is hashtable
                newPostData = newPostData + "\"" + key + "\":{";
                Hashtable localHash = (Hashtable)fields[key];
                foreach (string localKey in localHash.Keys)
                {
                    newPostData = newPostData + "\"" + localKey + "\":" + "\"" + localHash[localKey] + "\",";
                }
                // Removes the comma after the last inner pair before the nested object is closed.
                newPostData = newPostData.Substring(0, newPostData.Length - 1);
                newPostData = newPostData + "},";
                continue;
            }

            // Non-string values are written with the invariant culture and no quotes, so numbers come
            // out as JSON numbers and bools come out as true/false.
            newPostData = newPostData + "\"" + key + "\":" + (fields[key] is bool ? ((bool)fields[key] ? "true" : "false") : Convert.ToString(fields[key], CultureInfo.InvariantCulture)) + ",";
        } // foreach

        if (!string.IsNullOrEmpty(newPostData))
        {
            // Removes the trailing comma that every field entry leaves behind.
            newPostData = newPostData.Substring(0, newPostData.Length - 1);
        }

        // The raw JSON string loses its outer braces, and its members go before the field members,
        // with a comma between only when fields produced text. For example, "{\"x\":1}" plus field
        // n=3 gives {"x":1,"n":3}. A string of two characters or fewer, such as "{}", contributes
        // nothing.
        if (stringFields.Length > 2)
        {
            string subJsonString = stringFields.Substring(1, stringFields.Length - 2);
            newPostData = (newPostData.Length > 0 ? "," : string.Empty) + newPostData;
            newPostData = subJsonString + newPostData;
        }

        newPostData = "{" + newPostData + "}";
        return Encoding.UTF8.GetBytes(newPostData);
    }
    
    /// <summary>
    /// Coroutine that runs one attempt. A null error after it finishes means no exception occurred
    /// and the status was below 400.
    /// </summary>
    public IEnumerator ProceedRequest()
    {
        string uri = ServerSetup.Hostname;
        error = null;

        if (!useSsl && uri.Contains("https://"))
        {
            uri = uri.Replace("https://", "http://");
        }
        else if (useSsl && uri.Contains("http://"))
        {
            uri = uri.Replace("http://", "https://");
        }

        UnityEngine.Debug.Log("-= SERVER =-" + uri + urlPath);

        // Must run before the request is built, because the final URI is read from urlPath.
        ProceedParams();

        request = new HTTP.Request(requestMethod, uri + urlPath);
        // Only POST and PUT send a body; GET and every other method send none.
        if (requestMethod == "POST" || requestMethod == "PUT")
        {
            request.bytes = GetPostRequestData();
        }

        request.AddHeader("ApplicationVersion", ServerSetup.ApplicationVersion);

        ProceedHeaders();

        request.Send(true);

        // Checks isDone once per frame end, so the coroutine yields until the request reports
        // done.
        while (request.isDone == false)
        {
            yield return new WaitForEndOfFrame();
        }

        // A transport exception becomes a connection error carrying its message. A status of 400
        // or above is read from the body.
        if (request.exception != null)
        {
            error = ErrorDataJSON.CreateConnectionError(request.exception.Message);
        }
        else if (request.response.status >= 400)
        {
            try
            {
                // An empty body becomes "NO SERVER RESPONSE". The catch turns a body that
                // JsonUtility rejects with ArgumentException into a connection error.
                if (request.response.Text != string.Empty)
                {
                    error = JsonUtility.FromJson<ErrorDataJSON>(request.response.Text);
                }
                else
                {
                    error = ErrorDataJSON.CreateConnectionError("NO SERVER RESPONSE");
                }
            }
            catch (ArgumentException ex)
            {
                error = ErrorDataJSON.CreateConnectionError(ex.Message);
            }
        }
    }

    public ErrorDataJSON getError()
    {
        return error;
    }

    public void RunCompleteDelegate()
    {
        if (onComplete != null)
        {
            onComplete(this);
        }
    }

    public T GetData<T>()
    {
        // Parses the whole response text as T, so call it only after ProceedRequest has finished.
        return JsonUtility.FromJson<T>(request.response.Text);
    }
    
    public void RunErrorDelegate()
    {
        // error is used straight away, so call this only when getError returns non-null.
        UnityEngine.Debug.Log(error.GetErrorInfo());

        // Network, unexpected-server, maintenance, gateway and service errors, and UNAUTHORIZED
        // outside init, stop the server manager, show a popup and return without calling onError.
        // RESET_REQUIRED logs out and returns. Every other case, including UNAUTHORIZED on the
        // init route, reaches onError.
        switch (error.GetGeneralType())
        {
        case ErrorDataJSON.ErrorType.NETWORK_ERROR:
        case ErrorDataJSON.ErrorType.UNEXPECTED_SERVER_ERROR:
            {
                Singleton.ServerManager.StopServerManager();
                // Removing before adding keeps exactly one ResetApplication subscription across
                // repeated errors.
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= Singleton.ServerManager.ResetApplication;
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += Singleton.ServerManager.ResetApplication;

                // A running battle is stopped, along with any replay recording, before the castle
                // source is switched back to the profile.
                if (Singleton.GameManager.IsBattleInProgress())
                {
                    Singleton.GameManager.DisableGameManager();
                    if (Singleton.ReplayManager.IsRecording)
                    {
                        Singleton.ReplayManager.StopRecording();
                    }
                }

                Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

                Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_21"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_11"));
                return;
            }
        case ErrorDataJSON.ErrorType.UPDATE_REQUIRED:
            {
                Singleton.ServerManager.StopServerManager();
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += Singleton.ServerManager.SendUserToShopToUpdateApp;

                Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_23"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_13"));
                return;
            }
        case ErrorDataJSON.ErrorType.RESET_REQUIRED:
            {
                Singleton.ServerManager.LogoutUser(error.error.data.lockit);
                return;
            }
        case ErrorDataJSON.ErrorType.MAINTENANCE_MODE:
        case ErrorDataJSON.ErrorType.BAD_GATEWAY:
        case ErrorDataJSON.ErrorType.SERVICE_UNAVAILABLE:
            {
                Singleton.ServerManager.StopServerManager();
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= Singleton.ServerManager.ResetApplication;
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += Singleton.ServerManager.ResetApplication;

                if (Singleton.GameManager.IsBattleInProgress())
                {
                    Singleton.GameManager.DisableGameManager();
                    if (Singleton.ReplayManager.IsRecording)
                    {
                        Singleton.ReplayManager.StopRecording();
                    }
                }

                Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

                // With data.hours = 3, the message is the localized text followed by "3" and the
                // localized hour suffix. Missing data or zero hours show the generic text.
                if (error.error.data != null && error.error.data.hours > 0)
                {
                    string msg = Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_15") + error.error.data.hours + Singleton.TextManager.GetText("SHORT_HOUR");
                    Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_20"), msg);
                }
                else
                {
                    Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_20"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_10"));
                }
            }
            return;

        case ErrorDataJSON.ErrorType.UNAUTHORIZED:
            {
                // A failed authorization on the init route itself skips the reset popup and goes
                // to onError.
                if (Url != ServerPath.GetPathRoute(ServerPath.PostInit, false))
                {
                    Singleton.ServerManager.StopServerManager();
                    Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= Singleton.ServerManager.ResetApplication;
                    Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += Singleton.ServerManager.ResetApplication;

                    if (Singleton.GameManager.IsBattleInProgress())
                    {
                        Singleton.GameManager.DisableGameManager();
                        if (Singleton.ReplayManager.IsRecording)
                        {
                            Singleton.ReplayManager.StopRecording();
                        }
                    }

                    Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

                    Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_31"), Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_16"));
                    return;
                }
                break;
            }
        }

        if (onError != null)
        {
            onError(error);
        }
    }
}
