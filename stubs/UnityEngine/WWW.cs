// Stand-in for the Unity engine (not the engine itself): WWW. A plain path or a file:// URL reads the file (a folder
// is read as an asset bundle, see AssetBundle). An http(s) URL goes out over HTTP, but only to this machine:
// WWW.hostOverrides maps a host name to a local address, and any other host fails, uncontacted, the way a dead
// network does ("Couldn't resolve host ..."). Requests complete in the constructor, so that runs repeat exactly;
// yielding a WWW waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// Host-side setting: host name (or host:port) to the base address that stands for it on this machine,
		/// e.g. hostOverrides["www.example.com"] = "http://127.0.0.1:5000". The request's path and query are kept.
		/// </summary>
		public static readonly Dictionary<string, string> hostOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(10) })
		{
			Timeout = TimeSpan.FromSeconds(60)
		};

		readonly string m_Url;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		string m_Folder;
		AssetBundle m_AssetBundle;
		bool m_AssetBundleRead;

		public WWW(string url)
		{
			m_Url = url;
			Fetch();
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return m_Error; } }
		public ThreadPriority threadPriority { get; set; }

		public override bool keepWaiting { get { return !isDone; } }

		public string text { get { return TextAsset.Decode(m_Bytes); } }

		// Each read makes a new texture, as Unity's does.
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(m_Bytes);
				return tex;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(m_Bytes); }

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_AssetBundleRead)
				{
					m_AssetBundleRead = true;
					if (m_Folder != null) m_AssetBundle = AssetBundle.FromFolder(m_Folder);
					else if (m_Error == null) m_AssetBundle = AssetBundle.LoadFromMemory(m_Bytes);
				}
				return m_AssetBundle;
			}
		}

		public void Dispose() { }

		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			WWW www = new WWW(url);
			if (www.m_Error == null) Caching.Record(url, hash);
			return www;
		}

		void Fetch()
		{
			string url = m_Url ?? "";
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				FetchHttp(url);
			else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				ReadFile(Uri.UnescapeDataString(url.Substring("file://".Length)));
			else if (url.Contains("://"))
				m_Error = "Unsupported protocol";
			else
				ReadFile(url);
		}

		void ReadFile(string path)
		{
			if (Directory.Exists(path))
			{
				m_Folder = path;
				return;
			}
			try
			{
				m_Bytes = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				m_Error = "Couldn't open file " + path;
			}
		}

		void FetchHttp(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				m_Error = "<url> malformed";
				return;
			}
			string target;
			if (hostOverrides.TryGetValue(uri.Authority, out target) || hostOverrides.TryGetValue(uri.Host, out target))
			{
				if (!Uri.TryCreate(target.TrimEnd('/') + uri.PathAndQuery, UriKind.Absolute, out uri))
				{
					m_Error = "<url> malformed";
					return;
				}
			}
			// Nothing leaves this machine.
			if (!uri.IsLoopback)
			{
				m_Error = "Couldn't resolve host '" + uri.Host + "'";
				return;
			}
			try
			{
				using (HttpResponseMessage response = s_Client.Send(new HttpRequestMessage(HttpMethod.Get, uri)))
				{
					MemoryStream body = new MemoryStream();
					using (Stream s = response.Content.ReadAsStream()) s.CopyTo(body);
					m_Bytes = body.ToArray();
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (HttpRequestException e)
			{
				SocketException socket = e.InnerException as SocketException;
				if (socket != null && socket.SocketErrorCode == SocketError.HostNotFound) m_Error = "Couldn't resolve host '" + uri.Host + "'";
				else if (socket != null) m_Error = "Couldn't connect to host";
				else m_Error = e.Message;
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				m_Error = "Timeout was reached";
			}
		}

		// Unity's form encoding: a space becomes '+', and bytes outside printable ASCII or among these become %xx (lower case).
		const string k_Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || k_Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
			List<byte> bytes = new List<byte>();
			byte[] encoded = e.GetBytes(s);
			for (int i = 0; i < encoded.Length; i++)
			{
				byte b = encoded[i];
				int hi, lo;
				if (b == '+') bytes.Add((byte)' ');
				else if (b == '%' && i + 2 < encoded.Length && (hi = Hex(encoded[i + 1])) >= 0 && (lo = Hex(encoded[i + 2])) >= 0)
				{
					bytes.Add((byte)(hi * 16 + lo));
					i += 2;
				}
				else bytes.Add(b);
			}
			return e.GetString(bytes.ToArray());
		}

		static int Hex(byte c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}
	}
}
