// Stand-in for the game's API server (not a rebuild of it): an HttpListener that answers each path
// the client calls with the JSON document kept for that path in a data folder, signed with the
// X-TIMESTAMP / X-HASH_VALUE headers that the client's DratalorServerBase.ValidateResponse checks,
// and that prints each request's path and body.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Answers "a/b" with the document "a/b.json" of the first data folder that has it (any other
	/// existing file, such as a zip, is sent as it is). In a document, an object {"$file": "c/d"} is
	/// replaced by the document of path c/d, of a later data folder when c/d is that document itself
	/// (its other fields, if any, replace that document's fields, or patch a list by Id:
	/// {"$byId": {...}}), and the text "{base}" by the address the request came
	/// to. The answer to a form post starts from the request's own json_data (the client posts the
	/// structure it maps the answer into), and the document's fields replace its fields; there the
	/// text "{request:Name}" stands for the request's own field Name (null when it has none).
	/// An unknown path is answered with the error shape the client reads: {"Error":{...}}.
	/// </summary>
	public class StubServer
	{
		/// <summary>The key of the client's ValidateResponse (DratalorServerBase).</summary>
		public const string HashKey = "HASH_KEY_PLACEHOLDER";
		/// <summary>The salt of the client's request hash (UtilityServerHelper).</summary>
		public const string RequestSalt = "YOUR_SALT";
		public const int DefaultPort = 34000;

		/// <summary>The data folder shipped beside the program: the default user, past the tutorial.</summary>
		public static string DefaultDataDir => Path.Combine(AppContext.BaseDirectory, "data");
		/// <summary>Only the files of the tutorial user; use it in front of DefaultDataDir.</summary>
		public static string TutorialDataDir => Path.Combine(AppContext.BaseDirectory, "data-tutorial");
		/// <summary>Only the master data of enemies that beat the default deck; use it in front of DefaultDataDir.</summary>
		public static string LossDataDir => Path.Combine(AppContext.BaseDirectory, "data-loss");

		/// <summary>Each request as (path, body), the body being the decoded json_data of a form.</summary>
		public readonly ConcurrentQueue<KeyValuePair<string, string>> Requests = new ConcurrentQueue<KeyValuePair<string, string>>();
		public TextWriter Log = Console.Out;

		static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		HttpListener listener;
		string[] dataDirs;

		/// <summary>
		/// Listens on prefix (e.g. "http://127.0.0.1:34000/"; a 127.0.0.1 prefix is served under
		/// "localhost" too) and looks paths up in dataDirs, in order (default: DefaultDataDir).
		/// </summary>
		public void Start(string prefix, params string[] dataDirs)
		{
			this.dataDirs = dataDirs.Length > 0 ? dataDirs : new[] { DefaultDataDir };
			listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			if (prefix.Contains("127.0.0.1")) {
				listener.Prefixes.Add(prefix.Replace("127.0.0.1", "localhost"));
			}
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public void Stop()
		{
			if (listener != null) {
				listener.Close();
				listener = null;
			}
		}

		/// <summary>A prefix on a loopback port that is free now, for tests.</summary>
		public static string FreeLoopbackPrefix()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return "http://127.0.0.1:" + port + "/";
		}

		/// <summary>sha256 of "{timestamp}|{key}" in lowercase hex, as the client's Encryption class computes it.</summary>
		public static string Sign(string timestamp)
		{
			return Hex(SHA256.HashData(Encoding.UTF8.GetBytes(timestamp + "|" + HashKey)));
		}

		static string Hex(byte[] hash)
		{
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		void Serve()
		{
			var current = listener;
			while (current != null && current.IsListening) {
				HttpListenerContext context;
				try {
					context = current.GetContext();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			var response = context.Response;
			try {
				var request = context.Request;
				string path = request.Url.AbsolutePath.Trim('/');
				byte[] body;
				using (var memory = new MemoryStream()) {
					request.InputStream.CopyTo(memory);
					body = memory.ToArray();
				}
				string json = ReadBody(request, body);
				Requests.Enqueue(new KeyValuePair<string, string>(path, json));
				lock (Log) {
					Log.WriteLine("[GameServer] " + request.HttpMethod + " " + path + (json.Length > 0 ? " " + json : string.Empty));
				}
				byte[] answer;
				string file = Find(path);
				response.ContentType = "application/json; charset=utf-8";
				if (file == null) {
					answer = Encoding.UTF8.GetBytes(ErrorJson(404, "unknown path: " + path));
				} else if (file.EndsWith(".json", StringComparison.Ordinal)) {
					string baseUrl = request.Url.GetLeftPart(UriPartial.Authority) + "/";
					JsonNode document = Load(path, baseUrl, new HashSet<string>());
					if (!IsNewer(document, request.Headers)) {
						// The client already holds this master-data version: an answer with no Id
						// tells it to read its local copy.
						document = new JsonObject();
					}
					answer = Encoding.UTF8.GetBytes(MergeRequest(json, document).ToJsonString(Output));
				} else {
					answer = File.ReadAllBytes(file);
					response.ContentType = "application/octet-stream";
				}
				string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
				response.Headers["X-TIMESTAMP"] = timestamp;
				response.Headers["X-HASH_VALUE"] = Sign(timestamp);
				response.ContentLength64 = answer.Length;
				response.OutputStream.Write(answer, 0, answer.Length);
			} catch (Exception e) {
				lock (Log) {
					Log.WriteLine("[GameServer] error: " + e.Message);
				}
				response.StatusCode = 500;
			} finally {
				response.Close();
			}
		}

		static readonly string[,] VersionHeaders = {
			{ "__Version", "X-DataVersion" }, { "__VersionFirst", "X-FirstDataVersion" },
			{ "__VersionSecond", "X-SecondDataVersion" }, { "__VersionThird", "X-ThirdDataVersion" },
		};

		/// <summary>
		/// False for a versioned master-data document whose version the client says it holds
		/// already (the X-*DataVersion headers it sends); true for everything else.
		/// </summary>
		static bool IsNewer(JsonNode document, System.Collections.Specialized.NameValueCollection headers)
		{
			for (int i = 0; i < VersionHeaders.GetLength(0); i++) {
				int held;
				JsonNode version = (document as JsonObject)?[VersionHeaders[i, 0]];
				if (version != null && int.TryParse(headers[VersionHeaders[i, 1]], out held)) {
					return held < version.GetValue<int>();
				}
			}
			return true;
		}

		/// <summary>
		/// The json_data field of a form post, else the body as text. A request hash
		/// (X-App-Utc-Number) that does not match the body is reported in the log.
		/// </summary>
		string ReadBody(HttpListenerRequest request, byte[] body)
		{
			string utcTime = request.Headers["X-App-Utc-Time"];
			string utcNumber = request.Headers["X-App-Utc-Number"];
			if (utcTime != null && utcNumber != null) {
				byte[] signed = Encoding.UTF8.GetBytes(RequestSalt).Concat(body).Concat(Encoding.UTF8.GetBytes(utcTime)).ToArray();
				if (Hex(SHA256.HashData(signed)) != utcNumber) {
					lock (Log) {
						Log.WriteLine("[GameServer] request hash does not match the body");
					}
				}
			}
			string text = Encoding.UTF8.GetString(body);
			if (request.ContentType == null || !request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.Ordinal)) {
				return text;
			}
			foreach (string pair in text.Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "json_data") {
					return WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return text;
		}

		string Find(string path, ICollection<string> skip = null)
		{
			if (path.Length == 0 || path.Split('/').Contains("..")) {
				return null;
			}
			foreach (string dir in dataDirs) {
				foreach (string candidate in new[] { Path.Combine(dir, path + ".json"), Path.Combine(dir, path) }) {
					if (File.Exists(candidate) && (skip == null || !skip.Contains(candidate))) {
						return candidate;
					}
				}
			}
			return null;
		}

		JsonNode Load(string path, string baseUrl, HashSet<string> loading)
		{
			// A document that includes its own path includes the one of a later data folder.
			string file = Find(path, loading);
			if (file == null || !file.EndsWith(".json", StringComparison.Ordinal) || !loading.Add(file)) {
				throw new InvalidDataException("cannot include " + path);
			}
			JsonNode node = Expand(JsonNode.Parse(File.ReadAllText(file)), baseUrl, loading);
			loading.Remove(file);
			return node;
		}

		JsonNode Expand(JsonNode node, string baseUrl, HashSet<string> loading)
		{
			switch (node) {
			case JsonObject obj:
				if (obj["$file"] is JsonValue include) {
					JsonNode included = Load(include.GetValue<string>(), baseUrl, loading);
					if (included is JsonObject target) {
						foreach (var pair in obj) {
							if (pair.Key == "$file") {
							} else if (target[pair.Key] is JsonArray list && pair.Value is JsonObject patch && patch["$byId"] is JsonObject byId) {
								PatchById(list, (JsonObject)Expand(byId, baseUrl, loading));
							} else {
								target[pair.Key] = Expand(pair.Value, baseUrl, loading);
							}
						}
					}
					return included;
				}
				var copy = new JsonObject();
				foreach (var pair in obj) {
					copy[pair.Key] = Expand(pair.Value, baseUrl, loading);
				}
				return copy;
			case JsonArray array:
				var items = new JsonArray();
				foreach (JsonNode item in array) {
					items.Add(Expand(item, baseUrl, loading));
				}
				return items;
			case JsonValue value when value.TryGetValue(out string text) && text.Contains("{base}"):
				return JsonValue.Create(text.Replace("{base}", baseUrl));
			default:
				return node?.DeepClone();
			}
		}

		/// <summary>
		/// {"$byId": {id: fields}} in place of a list of objects with an Id: the entry of that Id
		/// takes the given fields (null removes it); an Id not in the list is appended.
		/// </summary>
		static void PatchById(JsonArray list, JsonObject byId)
		{
			foreach (var pair in byId) {
				JsonObject entry = list.OfType<JsonObject>().FirstOrDefault(e => e["Id"]?.ToString() == pair.Key);
				if (pair.Value == null) {
					list.Remove(entry);
					continue;
				}
				if (entry == null) {
					list.Add(entry = new JsonObject { ["Id"] = pair.Key });
				}
				foreach (var field in (JsonObject)pair.Value) {
					entry[field.Key] = field.Value?.DeepClone();
				}
			}
		}

		static JsonNode MergeRequest(string requestJson, JsonNode document)
		{
			if (!(document is JsonObject answer) || !requestJson.StartsWith("{", StringComparison.Ordinal)) {
				return document;
			}
			JsonObject merged;
			try {
				merged = JsonNode.Parse(requestJson) as JsonObject;
			} catch (Exception) {
				return document;
			}
			if (merged == null) {
				return document;
			}
			FillFromRequest(answer, merged);
			foreach (var pair in answer.ToList()) {
				answer.Remove(pair.Key);
				merged[pair.Key] = pair.Value;
			}
			return merged;
		}

		static void FillFromRequest(JsonNode node, JsonObject request)
		{
			var keys = node is JsonObject obj ? obj.Select(pair => pair.Key).ToList<object>()
				: node is JsonArray array ? Enumerable.Range(0, array.Count).Cast<object>().ToList() : new List<object>();
			foreach (object key in keys) {
				JsonNode child = key is string name ? node[name] : node[(int)key];
				if (child is JsonValue value && value.TryGetValue(out string text) && text.StartsWith("{request:", StringComparison.Ordinal) && text.EndsWith("}", StringComparison.Ordinal)) {
					JsonNode filled = request[text.Substring(9, text.Length - 10)]?.DeepClone();
					if (key is string field) node[field] = filled; else node[(int)key] = filled;
				} else {
					FillFromRequest(child, request);
				}
			}
		}

		static string ErrorJson(int code, string message)
		{
			return new JsonObject { ["Error"] = new JsonObject { ["ErrorCode"] = code, ["Message"] = message } }.ToJsonString(Output);
		}
	}

	public static class Program
	{
		/// <summary>GameServer [dataDir...] [--port N]: serves until stopped (Ctrl+C).</summary>
		public static int Main(string[] args)
		{
			int port = StubServer.DefaultPort;
			var dirs = new List<string>();
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--port" && i + 1 < args.Length) {
					port = int.Parse(args[++i]);
				} else {
					dirs.Add(Path.GetFullPath(args[i]));
				}
			}
			var server = new StubServer();
			string prefix = "http://127.0.0.1:" + port + "/";
			server.Start(prefix, dirs.ToArray());
			Console.WriteLine("[GameServer] listening on " + prefix + " and http://localhost:" + port + "/, data: "
				+ (dirs.Count > 0 ? string.Join(", ", dirs) : StubServer.DefaultDataDir));
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
