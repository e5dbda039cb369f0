/*
 * Hands out TCP connections, optionally wrapped in TLS, for a given scheme, host and port.
 * GetActiveConnection first looks in a shared list for an idle connection with a matching key that
 * still reports Connected and passes a peek-based liveness check. A match is taken out of the list
 * and returned. Otherwise any stale entry is dropped and a fresh socket is opened through the
 * ConnectAsync extension with a millisecond timeout. TLS streams accept the server only when
 * validation reports no policy errors, and ReturnConnection closes both the stream and the socket.
 */
namespace HTTP {
	public static class ConnectionPool {
		public static void ConnectAsync(this System.Net.Sockets.TcpClient client, string hostname, int port, int socketTimeout) {
			// The timeout is an int, so this branch is taken for zero or negative values, which
			// fall back to a blocking connect with no limit.
			if (socketTimeout <= UnityEngine.Mathf.Epsilon) {
				client.Connect(hostname, port);
				return ;
			}
			System.IAsyncResult result = client.BeginConnect(hostname, port, null, null);
			System.Threading.WaitHandle wait_handle = result.AsyncWaitHandle;
			try {
				// Waits up to socketTimeout milliseconds; for example, 5000 gives up after five
				// seconds and throws instead of calling EndConnect.
				if (!result.AsyncWaitHandle.WaitOne(socketTimeout, false)) {
					throw new System.TimeoutException("Socket Timeout: " + socketTimeout + "ms");
				}
				// EndConnect rethrows any error raised by the background connect, such as a
				// refused connection.
				client.EndConnect(result);
			} finally {
				wait_handle.Close();
			}
		}

		public const string _sApiCreaterriaComBase64Certification = "-----BEGIN CERTIFICATE-----\r\nMIIElTCCA32gAwIBAgIQBdvNBznY7qeIn5KmpoO+ZjANBgkqhkiG9w0BAQsFADBG\r\nMQswCQYDVQQGEwJVUzEPMA0GA1UEChMGQW1hem9uMRUwEwYDVQQLEwxTZXJ2ZXIg\r\nQ0EgMUIxDzANBgNVBAMTBkFtYXpvbjAeFw0xNzAzMjAwMDAwMDBaFw0xODA0MjAx\r\nMjAwMDBaMCcxJTAjBgNVBAMTHGNhc3RsZS1hcGkuY2FzdGxlcmV2ZW5nZS5jb20w\r\nggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCpZWA8Vxclj2eqVDYqOAgp\r\nG97pSWG6/gDTZaStSrQxoXJ+DppmPVKeKT/6J5brGmS7ig63WDkrziId9vNAnUoL\r\ni++1FvCOgAAnWOLZNFmTYJ7yNF8h96uW/oCrA/DSiMi76h/C2sRVo5SwB0LXtlAV\r\nMtDLO45RD77kAf7/u5YJlOTj3O6Qg7Wm28AlaBv1xQZeFVyJAMAPWVd9KX7yksoN\r\nSZVkRZN3eoZos8hfbx8WS0GRZmvn9Rj3uz/k4omx8X/Q+mc2svCHQMcb072YuxDn\r\nATpXmBJCYb6eAzlOWBa2AOUuqdT2TqeQPs1r2ItPBT6eZ5R8tVPSyaIe26U9PtCt\r\nAgMBAAGjggGcMIIBmDAfBgNVHSMEGDAWgBRZpGYGUqB7lZI8o5QHJ5Z0W/k90DAd\r\nBgNVHQ4EFgQUGUfYEBxKXC+n79Ujzo6pUv+EHMswUAYDVR0RBEkwR4IcY2FzdGxl\r\nLWFwaS5jYXN0bGVyZXZlbmdlLmNvbYIncHJvZHVjdGlvbi5jYXN0bGUtYXBpLmNh\r\nc3RsZXJldmVuZ2UuY29tMA4GA1UdDwEB/wQEAwIFoDAdBgNVHSUEFjAUBggrBgEF\r\nBQcDAQYIKwYBBQUHAwIwOwYDVR0fBDQwMjAwoC6gLIYqaHR0cDovL2NybC5zY2Ex\r\nYi5hbWF6b250cnVzdC5jb20vc2NhMWIuY3JsMBMGA1UdIAQMMAowCAYGZ4EMAQIB\r\nMHUGCCsGAQUFBwEBBGkwZzAtBggrBgEFBQcwAYYhaHR0cDovL29jc3Auc2NhMWIu\r\nYW1hem9udHJ1c3QuY29tMDYGCCsGAQUFBzAChipodHRwOi8vY3J0LnNjYTFiLmFt\r\nYXpvbnRydXN0LmNvbS9zY2ExYi5jcnQwDAYDVR0TAQH/BAIwADANBgkqhkiG9w0B\r\nAQsFAAOCAQEABU2e41zbxcMZKQ5tV5y6jFHkSMtLWReOtv+vYyzBhfuVF/vRI1te\r\n5bjxbUwbhhbyMg1iM48AUiI7opkuue1p5DfXQtTHbo11pgwPoUkYJgY/GiZYuMLz\r\nDmcP4vIbZNzLaYfQ1hSybAmR09lFac0bFehjq3YUdPtxcEc2QeI8fDG7TDZIWVgU\r\nsl3GwDCf4NVTPWNKxQfnyyXNis1i7yRGyQ8ouzmPrVrLgkwfFVP1wYstJ4Q3sXvS\r\n9oPLiQPaYdYC78czuUX8rwhfpaq/FmCkNKGj3q+Ey/fv+m3P1f+UzaG1AQcflkyw\r\nXXwLaxaW9ymyy2GbP/ibCZ9ILCS/O74g+Q==\r\n-----END CERTIFICATE-----";
		/// <summary>
		/// Certificate object built from the ASCII bytes of a PEM string literal.
		/// </summary>
		public static System.Security.Cryptography.X509Certificates.X509Certificate _sApiCreaterriaComCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate(System.Text.Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\r\nMIIElTCCA32gAwIBAgIQBdvNBznY7qeIn5KmpoO+ZjANBgkqhkiG9w0BAQsFADBG\r\nMQswCQYDVQQGEwJVUzEPMA0GA1UEChMGQW1hem9uMRUwEwYDVQQLEwxTZXJ2ZXIg\r\nQ0EgMUIxDzANBgNVBAMTBkFtYXpvbjAeFw0xNzAzMjAwMDAwMDBaFw0xODA0MjAx\r\nMjAwMDBaMCcxJTAjBgNVBAMTHGNhc3RsZS1hcGkuY2FzdGxlcmV2ZW5nZS5jb20w\r\nggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCpZWA8Vxclj2eqVDYqOAgp\r\nG97pSWG6/gDTZaStSrQxoXJ+DppmPVKeKT/6J5brGmS7ig63WDkrziId9vNAnUoL\r\ni++1FvCOgAAnWOLZNFmTYJ7yNF8h96uW/oCrA/DSiMi76h/C2sRVo5SwB0LXtlAV\r\nMtDLO45RD77kAf7/u5YJlOTj3O6Qg7Wm28AlaBv1xQZeFVyJAMAPWVd9KX7yksoN\r\nSZVkRZN3eoZos8hfbx8WS0GRZmvn9Rj3uz/k4omx8X/Q+mc2svCHQMcb072YuxDn\r\nATpXmBJCYb6eAzlOWBa2AOUuqdT2TqeQPs1r2ItPBT6eZ5R8tVPSyaIe26U9PtCt\r\nAgMBAAGjggGcMIIBmDAfBgNVHSMEGDAWgBRZpGYGUqB7lZI8o5QHJ5Z0W/k90DAd\r\nBgNVHQ4EFgQUGUfYEBxKXC+n79Ujzo6pUv+EHMswUAYDVR0RBEkwR4IcY2FzdGxl\r\nLWFwaS5jYXN0bGVyZXZlbmdlLmNvbYIncHJvZHVjdGlvbi5jYXN0bGUtYXBpLmNh\r\nc3RsZXJldmVuZ2UuY29tMA4GA1UdDwEB/wQEAwIFoDAdBgNVHSUEFjAUBggrBgEF\r\nBQcDAQYIKwYBBQUHAwIwOwYDVR0fBDQwMjAwoC6gLIYqaHR0cDovL2NybC5zY2Ex\r\nYi5hbWF6b250cnVzdC5jb20vc2NhMWIuY3JsMBMGA1UdIAQMMAowCAYGZ4EMAQIB\r\nMHUGCCsGAQUFBwEBBGkwZzAtBggrBgEFBQcwAYYhaHR0cDovL29jc3Auc2NhMWIu\r\nYW1hem9udHJ1c3QuY29tMDYGCCsGAQUFBzAChipodHRwOi8vY3J0LnNjYTFiLmFt\r\nYXpvbnRydXN0LmNvbS9zY2ExYi5jcnQwDAYDVR0TAQH/BAIwADANBgkqhkiG9w0B\r\nAQsFAAOCAQEABU2e41zbxcMZKQ5tV5y6jFHkSMtLWReOtv+vYyzBhfuVF/vRI1te\r\n5bjxbUwbhhbyMg1iM48AUiI7opkuue1p5DfXQtTHbo11pgwPoUkYJgY/GiZYuMLz\r\nDmcP4vIbZNzLaYfQ1hSybAmR09lFac0bFehjq3YUdPtxcEc2QeI8fDG7TDZIWVgU\r\nsl3GwDCf4NVTPWNKxQfnyyXNis1i7yRGyQ8ouzmPrVrLgkwfFVP1wYstJ4Q3sXvS\r\n9oPLiQPaYdYC78czuUX8rwhfpaq/FmCkNKGj3q+Ey/fv+m3P1f+UzaG1AQcflkyw\r\nXXwLaxaW9ymyy2GbP/ibCZ9ILCS/O74g+Q==\r\n-----END CERTIFICATE-----"));
		public static ActiveConnection GetActiveConnection(string host, int port, bool useSsl, int socketTimeout) {
			string key = string.Format("{0}://{1}:{2}", (useSsl ? "https" : "http"), host, port);
			ActiveConnection connection = null;
			// Short-circuiting keeps this safe: when FindConnection fails, connection stays null
			// and the later checks are skipped.
			if (!FindConnection(key, out connection) || !connection.client.Connected || !VerifyConnection(connection.client)) {
				if (connection != null) {
					// A found but dead entry is removed so it cannot be handed out again.
					pool.Remove(connection);
					connection = null;
				}
				try {
					connection = new ActiveConnection();
					if (ServerManager.ProtocolType == ServerManager.IPprotocol.IPV6) {
						connection.client = new System.Net.Sockets.TcpClient(System.Net.Sockets.AddressFamily.InterNetworkV6);
					}
					else {
						connection.client = new System.Net.Sockets.TcpClient();
					}
					connection.key = key;
					connection.client.ConnectAsync(host, port, socketTimeout);
					if (useSsl) {
						// Passing false for leaveInnerStreamOpen means closing the SslStream also
						// closes the underlying network stream.
						connection.stream = new System.Net.Security.SslStream(connection.client.GetStream(), false, new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate));
						System.Net.Security.SslStream sslStream = (System.Net.Security.SslStream)connection.stream;
						// The host name is the target name that the server certificate is checked
						// against during the handshake.
						sslStream.AuthenticateAsClient(host);
					}
					else {
						connection.stream = connection.client.GetStream();
					}
				}
				catch (System.Exception ex) {
					DebugUtils.Log(ex);
					if (connection != null) {
						if (connection.stream != null) {
							connection.stream.Close();
						}
						if (connection.client != null) {
							connection.client.Close();
						}
					}
					connection = null;
					throw ;
				}
			}
			else {
				// A healthy pooled connection is taken out of the list, so only one caller holds
				// it at a time.
				pool.Remove(connection);
			}
			// Throws if no connection ended up assigned.
			if (connection == null) {
				throw new System.Exception("Conenction client is null");
			}
			return connection;
		}

		private static bool VerifyConnection(System.Net.Sockets.TcpClient tcpClient) {
			// Poll with a zero wait returns true at once when data is waiting or the peer has
			// closed the socket.
			if (tcpClient.Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead)) {
				byte[] buff = new byte[1];
				// Peeking leaves any waiting byte in the socket buffer for the next real read;
				// zero bytes read means the peer closed the connection.
				if (tcpClient.Client.Receive(buff, System.Net.Sockets.SocketFlags.Peek) == 0) {
					return false;
				}
				return true;
			}
			// Nothing readable means the socket is idle, so it is treated as alive.
			return true;
		}

		public static void ReturnConnection(ActiveConnection conn) {
			// Closes both the stream and the socket rather than putting the connection back into
			// the list.
			conn.stream.Close();
			conn.client.Close();
		}

		/// <summary>
		/// Destroy all connection.
		/// </summary>
		public static void DestroyPool() {
			// The loop and Clear run under the same lock on the list.
			lock (pool) {
				foreach (ActiveConnection connection in pool) {
					connection.stream.Close();
				}
				pool.Clear();
			}
		}

		public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
			// Accepts the server only when the chain and the name match raise no errors at all.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		private static bool FindConnection(string key, out ActiveConnection connection) {
			// A linear scan that returns the first entry whose key matches exactly.
			foreach (ActiveConnection conn in pool) {
				if (conn.key == key) {
					connection = conn;
					return true;
				}
			}
			connection = null;
			return false;
		}

		public static bool IsIPV6Checked = false;
		public static bool UseIPV6 = false;
		/// <summary>
		/// Idle connections keyed by scheme, host and port; GetActiveConnection removes an entry
		/// whenever it hands one out or finds it dead.
		/// </summary>
		private static System.Collections.Generic.List<ActiveConnection> pool = new System.Collections.Generic.List<ActiveConnection>();
	} // end class ConnectionPool
}
