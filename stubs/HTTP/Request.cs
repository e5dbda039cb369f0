// Stand-in for the UnityHTTP library's Request, so the game's code runs here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace HTTP
{
    /// <summary>
    /// An HTTP/1.1 request. Send writes it over a connection taken from ConnectionPool, reads the
    /// whole response into response and gives the connection back. A failure is kept in
    /// exception; isDone turns true when either is set.
    /// </summary>
    public class Request
    {
        // Connect, read and write limits in milliseconds, so a silent server ends as an exception.
        private const int SocketTimeout = 30000;

        public byte[] bytes;
        public Response response;
        public Exception exception;

        private readonly string _method;
        private readonly Uri _uri;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private volatile bool _isDone;

        public Request(string method, string uri)
        {
            _method = method;
            _uri = new Uri(uri);
        }

        public bool isDone
        {
            get { return _isDone; }
        }

        /// <summary>
        /// Headers are sent in the order added; a name added twice is sent twice.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// With inBackground the exchange runs on its own thread and the caller polls isDone;
        /// otherwise it is done when Send returns.
        /// </summary>
        public void Send(bool inBackground)
        {
            _isDone = false;
            exception = null;
            response = null;
            if (inBackground)
            {
                Thread thread = new Thread(Exchange);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                Exchange();
            }
        }

        private void Exchange()
        {
            try
            {
                bool useSsl = string.Equals(_uri.Scheme, "https", StringComparison.OrdinalIgnoreCase);
                ActiveConnection connection = ConnectionPool.GetActiveConnection(_uri.Host, _uri.Port, useSsl, SocketTimeout);
                try
                {
                    connection.client.ReceiveTimeout = SocketTimeout;
                    connection.client.SendTimeout = SocketTimeout;
                    WriteRequest(connection.stream);
                    response = Response.Read(connection.stream, _method == "HEAD");
                }
                finally
                {
                    ConnectionPool.ReturnConnection(connection);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                _isDone = true;
            }
        }

        private void WriteRequest(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            head.Append(_method).Append(' ').Append(_uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            head.Append("Host: ").Append(_uri.IsDefaultPort ? _uri.Host : _uri.Host + ":" + _uri.Port).Append("\r\n");
            bool hasLength = false;
            bool hasConnection = false;
            foreach (KeyValuePair<string, string> header in _headers)
            {
                hasLength |= string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase);
                hasConnection |= string.Equals(header.Key, "Connection", StringComparison.OrdinalIgnoreCase);
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            if (bytes != null && !hasLength)
            {
                head.Append("Content-Length: ").Append(bytes.Length).Append("\r\n");
            }
            // ConnectionPool.ReturnConnection closes the connection after each exchange.
            if (!hasConnection)
            {
                head.Append("Connection: close\r\n");
            }
            head.Append("\r\n");

            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            if (bytes != null)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            stream.Flush();
        }
    }
}
