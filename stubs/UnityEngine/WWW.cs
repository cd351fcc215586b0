// Stand-in for UnityEngine.WWW: GET/POST over HttpClient and file:// read in the background; a coroutine can yield it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		volatile float m_Progress;
		byte[] m_Bytes;
		string m_Error;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		AssetBundle m_AssetBundle;
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			m_Url = url;
			if( cacheFile != null && File.Exists(cacheFile) )
			{
				m_Bytes = File.ReadAllBytes(cacheFile);
				m_Progress = 1f;
				m_Done = true;
				return;
			}
			Task.Run(() => Run(postData, headers, cacheFile));
		}

		async Task Run(byte[] postData, Dictionary<string, string> headers, string cacheFile)
		{
			try
			{
				if( m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) )
				{
					string path = Uri.UnescapeDataString(m_Url.Substring(7));
					if( File.Exists(path) ) m_Bytes = File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
					// LoadFromCacheOrDownload keeps a local file in the cache too.
					if( m_Bytes != null && cacheFile != null )
					{
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, m_Bytes);
					}
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_Url);
				if( postData != null )
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if( headers != null )
				{
					foreach( var kv in headers )
					{
						if( req.Content != null && kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) )
						{
							req.Content.Headers.Remove(kv.Key);
							req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
						}
						else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
					}
				}
				using( HttpResponseMessage res = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token) )
				{
					Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					h["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
					foreach( var kv in res.Headers ) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					foreach( var kv in res.Content.Headers ) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					m_ResponseHeaders = h;
					long total = res.Content.Headers.ContentLength ?? 0;
					MemoryStream ms = new MemoryStream();
					using( Stream s = await res.Content.ReadAsStreamAsync(m_Cancel.Token) )
					{
						byte[] buf = new byte[65536];
						int n;
						while( (n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0 )
						{
							ms.Write(buf, 0, n);
							if( total > 0 ) m_Progress = Math.Min(0.99f, ms.Length / (float)total);
						}
					}
					m_Bytes = ms.ToArray();
					if( !res.IsSuccessStatusCode ) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
					else if( cacheFile != null )
					{
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, m_Bytes);
					}
				}
			}
			catch( OperationCanceledException )
			{
				m_Error = "Aborted";
			}
			catch( Exception e )
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				m_Progress = 1f;
				m_Done = true;
			}
		}

		public override bool keepWaiting { get { return !m_Done; } }

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : m_Progress; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if( m_AssetBundle == null && m_Done && m_Error == null ) m_AssetBundle = AssetBundle.LoadFromMemory(bytes);
				return m_AssetBundle;
			}
		}

		public Texture2D texture
		{
			get
			{
				if( m_Texture == null && m_Done )
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.LoadImage(bytes);
				}
				return m_Texture;
			}
		}

		public void Dispose()
		{
			if( !m_Done ) m_Cancel.Cancel();
		}

		// ---- cache ----

		internal static string CacheFile(string url, int version)
		{
			byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(url));
			return Path.Combine(Caching.CacheFolder, Convert.ToHexString(h) + "_" + version);
		}

		/// <summary>From the cache folder if this url and version were downloaded before, else downloaded and kept.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, null, null, CacheFile(url, version)); }
		/// <summary>
		/// Unlike Unity, which compares a non-zero CRC against the downloaded contents and gives an
		/// error on a mismatch, this stub ignores crc and behaves exactly like the two-argument
		/// overload.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return LoadFromCacheOrDownload(url, version); }

		// ---- escaping ----

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
		/// <summary>
		/// Unlike Unity, which decodes with the given encoding, this stub ignores e and decodes as
		/// UTF-8, the same as the one-argument overload.
		/// </summary>
		public static string UnEscapeURL(string s, Encoding e) { return WebUtility.UrlDecode(s); }
	}
}
