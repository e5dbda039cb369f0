// Stand-in for the UnityHTTP library's ActiveConnection, so the game's code runs here.
using System.IO;
using System.Net.Sockets;

namespace HTTP
{
    /// <summary>
    /// One open connection handed out by ConnectionPool: the socket, the stream a request talks
    /// over (plain or SSL) and the pool key (scheme, host and port).
    /// </summary>
    public class ActiveConnection
    {
        public string key;
        public TcpClient client;
        public Stream stream;
    }
}
