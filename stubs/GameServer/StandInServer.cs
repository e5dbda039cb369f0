// Stand-in for the game's server, so the game's code has a server to talk to here.
// An HttpListener on 127.0.0.1 that answers the routes of src/ServerPath.cs ("/v6/<route>" and
// "/debug/<route>") with the JSON shapes the client parses. It checks no token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Listens on http://127.0.0.1:port/ and hands each request to GameState.
    /// </summary>
    public class StandInServer
    {
        private HttpListener _listener;
        private Thread _thread;
        private readonly GameState _state;

        public StandInServer() : this(GameState.LoadFromDataFolder())
        {
        }

        public StandInServer(GameState state)
        {
            _state = state;
        }

        public GameState State { get { return _state; } }

        public int Port { get; private set; }

        /// <summary>
        /// What the game's hostname setting takes, e.g. "http://127.0.0.1:8095".
        /// </summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>
        /// Every request line handled so far ("GET /v6/getServerTime"), for the start's output.
        /// </summary>
        public event Action<string> OnRequest = delegate { };

        /// <summary>
        /// Listens on the given port; 0 takes a free one (Port then tells which).
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer stand-in" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private void Serve()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException || e is InvalidOperationException)
                    {
                        // The server was stopped while it answered: the connection is gone.
                    }
                });
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            OnRequest(request.HttpMethod + " " + request.Url.PathAndQuery);

            GameState.Reply reply;
            try
            {
                reply = Route(request.HttpMethod, request.Url.AbsolutePath, ParseQuery(request.Url.Query), body);
            }
            catch (Exception e)
            {
                reply = GameState.Error(500, "UNEXPECTED_SERVER_ERROR", e.Message, request.Url.AbsolutePath);
            }

            byte[] bytes = reply.Body == null ? new byte[0] : Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// "/v6/getUserData/random" gives route "getUserData" and argument "random"; "/debug/AddGems"
        /// gives the debug route "AddGems".
        /// </summary>
        public GameState.Reply Route(string method, string path, Dictionary<string, string> query, string body)
        {
            if (path.StartsWith("/_internal/server/health/"))
            {
                return GameState.Ok();
            }

            string[] parts = path.Trim('/').Split('/');
            bool debug = parts.Length > 0 && parts[0] == "debug";
            bool versioned = parts.Length > 0 && parts[0] == "v6";
            if (!debug && !versioned || parts.Length < 2)
            {
                return GameState.Error(404, "URI_NOT_FOUND", "Unknown route", path);
            }

            string route = parts[1];
            string argument = parts.Length > 2 ? string.Join("/", parts, 2, parts.Length - 2) : string.Empty;
            JsonObject json = ParseBody(body);
            lock (_state)
            {
                return debug ? _state.HandleDebug(method, route, json, path) : _state.Handle(method, route, argument, query, json, path);
            }
        }

        private static JsonObject ParseBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return new JsonObject();
            }
            try
            {
                return JsonNode.Parse(body) as JsonObject ?? new JsonObject();
            }
            catch (System.Text.Json.JsonException)
            {
                return new JsonObject();
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                result[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return result;
        }
    }
}
