// Stand-in for the Unity engine: WWW (real HTTP through HttpClient, or a local file for file:// URLs),
// WWWForm (application/x-www-form-urlencoded) and Caching (an in-memory bundle cache by URL and version).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Progress is never partial here: it reads 0 until the background request finishes and 1
	/// after, where Unity reports the fraction downloaded so far.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly int cacheVersion = -1;
		volatile bool done;
		byte[] content;
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		AssetBundle bundle;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers)) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Begin(() => Fetch(url, postData, headers));
		}

		WWW(string url, int version)
		{
			this.url = url;
			cacheVersion = version;
			byte[] cached = Caching.Lookup(url, version);
			if (cached != null) { content = cached; done = true; return; }
			Begin(() => Fetch(url, null, null));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, version); }

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? errorText : null; } }
		public byte[] bytes { get { return done && content != null ? content : new byte[0]; } }
		public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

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
				if (!done || errorText != null) return null;
				string file = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : url;
				return bundle ?? (bundle = new AssetBundle(content ?? new byte[0], Path.GetFileName(file)));
			}
		}

		public void Dispose() { if (!done) cancel.Cancel(); }

		static Dictionary<string, string> ToDictionary(Hashtable table)
		{
			if (table == null) return null;
			var d = new Dictionary<string, string>();
			foreach (DictionaryEntry e in table) d[e.Key.ToString()] = e.Value == null ? "" : e.Value.ToString();
			return d;
		}

		void Begin(Func<Task> work)
		{
			Interlocked.Increment(ref EngineHost.wwwInFlight);
			Task.Run(async () =>
			{
				try { await work(); }
				catch (Exception e) { errorText = e is OperationCanceledException ? "aborted" : e.Message; }
				finally
				{
					if (errorText == null && cacheVersion >= 0) Caching.Store(url, cacheVersion, content);
					done = true;
					Interlocked.Decrement(ref EngineHost.wwwInFlight);
				}
			});
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			var uri = new Uri(url);
			if (uri.IsFile)
			{
				if (!File.Exists(uri.LocalPath)) { errorText = "Couldn't open file " + uri.LocalPath; return; }
				content = File.ReadAllBytes(uri.LocalPath);
				return;
			}
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (requestHeaders != null)
			{
				foreach (KeyValuePair<string, string> h in requestHeaders)
				{
					if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
			{
				content = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
				foreach (var h in response.Headers) received[h.Key] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers) received[h.Key] = string.Join(", ", h.Value);
				headers = received;
				if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
		}
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public byte[] data
		{
			get
			{
				var sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public static class Caching
	{
		static readonly Dictionary<string, KeyValuePair<int, byte[]>> cache = new Dictionary<string, KeyValuePair<int, byte[]>>();

		public static bool ready { get { return true; } }

		/// <summary>
		/// Stored but never read, so it sets no limit on the cache, unlike Unity's.
		/// </summary>
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

		public static bool MarkAsUsed(string url, int version) { return Lookup(url, version) != null; }

		public static bool CleanCache()
		{
			lock (cache) cache.Clear();
			return true;
		}

		internal static byte[] Lookup(string url, int version)
		{
			lock (cache) return cache.TryGetValue(url, out var e) && e.Key == version ? e.Value : null;
		}

		internal static void Store(string url, int version, byte[] data)
		{
			lock (cache) cache[url] = new KeyValuePair<int, byte[]>(version, data ?? new byte[0]);
		}
	}
}
