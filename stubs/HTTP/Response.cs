// Stand-in for the UnityHTTP library's Response, so the game's code runs here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HTTP
{
    /// <summary>
    /// A response read in full: the status code and the body, which is framed by Content-Length,
    /// by chunked transfer encoding, or by the server closing the connection.
    /// </summary>
    public class Response
    {
        public int status;

        private byte[] _body = new byte[0];

        public string Text
        {
            get { return Encoding.UTF8.GetString(_body); }
        }

        internal static Response Read(Stream stream, bool headRequest)
        {
            BufferedStream input = new BufferedStream(stream);
            Response response = new Response();
            Dictionary<string, string> headers;
            do
            {
                // An interim 1xx answer is skipped; the final answer follows it.
                string statusLine = ReadLine(input);
                if (statusLine == null)
                {
                    throw new IOException("Connection closed before a response");
                }
                string[] parts = statusLine.Split(new char[] { ' ' }, 3);
                if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal))
                {
                    throw new IOException("Bad status line: " + statusLine);
                }
                response.status = int.Parse(parts[1], CultureInfo.InvariantCulture);
                headers = ReadHeaders(input);
            }
            while (response.status >= 100 && response.status < 200);

            if (headRequest || response.status == 204 || response.status == 304)
            {
                return response;
            }

            string value;
            if (headers.TryGetValue("transfer-encoding", out value) && value.ToLowerInvariant().Contains("chunked"))
            {
                response._body = ReadChunked(input);
            }
            else if (headers.TryGetValue("content-length", out value))
            {
                response._body = ReadExactly(input, int.Parse(value.Trim(), CultureInfo.InvariantCulture));
            }
            else
            {
                MemoryStream rest = new MemoryStream();
                input.CopyTo(rest);
                response._body = rest.ToArray();
            }
            return response;
        }

        private static Dictionary<string, string> ReadHeaders(Stream input)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(input)))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                string earlier;
                headers[name] = headers.TryGetValue(name, out earlier) ? earlier + ", " + value : value;
            }
            return headers;
        }

        private static byte[] ReadChunked(Stream input)
        {
            MemoryStream body = new MemoryStream();
            while (true)
            {
                string sizeLine = ReadLine(input);
                if (sizeLine == null)
                {
                    throw new IOException("Connection closed inside a chunked body");
                }
                int extension = sizeLine.IndexOf(';');
                string sizeText = (extension >= 0 ? sizeLine.Substring(0, extension) : sizeLine).Trim();
                int size = int.Parse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    // Trailer fields, if any, end with an empty line.
                    ReadHeaders(input);
                    return body.ToArray();
                }
                byte[] chunk = ReadExactly(input, size);
                body.Write(chunk, 0, chunk.Length);
                ReadLine(input);
            }
        }

        private static byte[] ReadExactly(Stream input, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = input.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("Connection closed after " + read + " of " + count + " body bytes");
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// One line without its CRLF (or bare LF); null when the stream ends before any byte.
        /// </summary>
        private static string ReadLine(Stream input)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = input.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    break;
                }
                line.WriteByte((byte)b);
            }
            if (b == -1 && line.Length == 0)
            {
                return null;
            }
            byte[] raw = line.ToArray();
            int length = raw.Length > 0 && raw[raw.Length - 1] == '\r' ? raw.Length - 1 : raw.Length;
            return Encoding.ASCII.GetString(raw, 0, length);
        }
    }
}
