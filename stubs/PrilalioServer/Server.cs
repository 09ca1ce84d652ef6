// Plain stand-in for the maker's account, legal-document, profile and telemetry services: an HTTP listener on loopback keeping its data in memory, and in a file when the start names one.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrilalioServer
{
	// Replies use the SDK's envelope: {"result":"OK",...} on success, {"errorCode","errorMessage"} otherwise,
	// with the codes and messages the SDK's error table maps (SDK.cs OldErrorToNewErrorTransformer).
	public static class Server
	{
		// The salt the SDK appends before hashing a password for its "hawk" Authorization header.
		private const string PasswordSalt = "<PASSWORD_SALT>";
		private static readonly string[] DocumentTypes = { "privacy", "terms-of-use", "notice" };

		private class Account
		{
			public string Id;
			public string Email;
			public string PasswordHash;
			public HashSet<string> Viewed = new HashSet<string>();
			public Dictionary<string, string> Profiles = new Dictionary<string, string>();
		}

		private class Session
		{
			public string Token;
			public string Refresh;
			public string UserId;
			public string Trust;
		}

		private class Failure : Exception
		{
			public int Status;
			public string Code;
			public Failure(int status, string code, string message) : base(message)
			{
				this.Status = status;
				this.Code = code;
			}
		}

		private static readonly object gate = new object();
		private static HttpListener listener;
		private static string baseUrl;
		private static Dictionary<string, Account> accounts;
		private static Dictionary<string, string> shadows;
		private static HashSet<string> mergedShadows;
		private static Dictionary<string, string> emails;
		private static Dictionary<string, Session> sessions;
		private static Dictionary<string, Session> refreshes;
		private static Dictionary<string, string[]> mergeTasks;
		private static List<JObject> documents;
		private static string stateFile;

		// Starts listening on http://127.0.0.1:<port>/ (0 picks a free port); returns the base url. Accounts and
		// sessions are kept in stateFile when one is given (so a second start finds them), else in memory only.
		public static string Start(int port = 0, string stateFile = null)
		{
			lock (gate)
			{
				if (listener != null)
				{
					return baseUrl;
				}
				accounts = new Dictionary<string, Account>();
				shadows = new Dictionary<string, string>();
				mergedShadows = new HashSet<string>();
				emails = new Dictionary<string, string>();
				sessions = new Dictionary<string, Session>();
				refreshes = new Dictionary<string, Session>();
				mergeTasks = new Dictionary<string, string[]>();
				Server.stateFile = stateFile;
				if (stateFile != null && File.Exists(stateFile))
				{
					JArray saved = JArray.Parse(File.ReadAllText(stateFile));
					accounts = saved[0].ToObject<Dictionary<string, Account>>();
					shadows = saved[1].ToObject<Dictionary<string, string>>();
					mergedShadows = saved[2].ToObject<HashSet<string>>();
					emails = saved[3].ToObject<Dictionary<string, string>>();
					sessions = saved[4].ToObject<Dictionary<string, Session>>();
					refreshes = saved[5].ToObject<Dictionary<string, Session>>();
				}
				string file = Path.Combine(AppContext.BaseDirectory, "PrilalioServerData", "legal-documents.json");
				documents = ParseObject(File.ReadAllText(file))["documents"].Children<JObject>().ToList();
				for (int tries = 1; ; tries++)
				{
					int chosen = port != 0 ? port : FreePort();
					var candidate = new HttpListener();
					candidate.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
					try
					{
						candidate.Start();
					}
					catch (HttpListenerException) when (port == 0 && tries < 5)
					{
						candidate.Close();
						continue;
					}
					listener = candidate;
					baseUrl = "http://127.0.0.1:" + chosen;
					break;
				}
				HttpListener running = listener;
				Task.Run(() => Loop(running));
				Console.WriteLine("[prilalio-server] listening on " + baseUrl);
				return baseUrl;
			}
		}

		public static void Stop()
		{
			lock (gate)
			{
				if (listener == null)
				{
					return;
				}
				listener.Close();
				listener = null;
			}
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private static async Task Loop(HttpListener running)
		{
			while (running.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await running.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("[prilalio-server] " + e.GetType().Name + ": " + e.Message);
				}
			}
		}

		private static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			int status = 200;
			JObject reply;
			lock (gate)
			{
				try
				{
					reply = Route(request.HttpMethod, path, request.QueryString, request.Headers["Authorization"], body);
					reply["result"] = "OK";
					if (stateFile != null)
					{
						File.WriteAllText(stateFile, JsonConvert.SerializeObject(new object[] { accounts, shadows, mergedShadows, emails, sessions, refreshes }));
					}
				}
				catch (Failure failure)
				{
					status = failure.Status;
					reply = new JObject { ["errorCode"] = failure.Code, ["errorMessage"] = failure.Message };
				}
				catch (Exception e)
				{
					status = 500;
					reply = new JObject { ["errorCode"] = "internal-error", ["errorMessage"] = e.GetType().Name + ": " + e.Message };
				}
			}
			reply["requestId"] = NewId();
			byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static JObject Route(string method, string[] p, NameValueCollection query, string auth, string body)
		{
			if (p[0] == "accounts")
			{
				if (method == "POST" && p.Length == 1)
					return CreateEmailAccount(Body(body));
				if (method == "POST" && p.Length == 2 && p[1] == "shadow")
					return CreateShadowAccount(Body(body));
				if ((method == "PUT" || method == "GET") && p.Length == 3 && p[1] == "sessions")
					return Login(p[2], Auth(auth));
				if (method == "POST" && p.Length == 2 && p[1] == "merge")
					return Merge(SessionOf(Auth(auth)), Body(body));
				if (method == "GET" && p.Length == 4 && p[1] == "merge" && p[2] == "status")
					return MergeStatus(SessionOf(Auth(auth)), p[3]);
				if (method == "POST" && p.Length == 2 && (p[1] == "password-reset" || p[1] == "forgot-email"))
					return Mail(p[1], Body(body));
				if (method == "POST" && p.Length == 2 && p[1] == "credentials")
					return Upgrade(SessionOf(Auth(auth)), Body(body));
			}
			else if (p[0] == "legal" && p.Length >= 3 && p[1] == "documents")
			{
				if (method == "GET" && p.Length == 3 && p[2] == "list")
					return ListDocuments();
				if (method == "GET" && p.Length == 3 && p[2] == "viewed")
					return new JObject { ["viewed"] = new JArray(AccountOf(SessionOf(Auth(auth))).Viewed) };
				if (method == "PUT" && p.Length == 3 && p[2] == "viewed")
					return MarkViewed(SessionOf(Auth(auth)), query["title"]);
				if (method == "GET" && p.Length == 3)
					return new JObject { ["documents"] = new JArray(FindDocuments(p[2], null, query["language"])) };
				if (method == "GET" && p.Length == 4)
					return GetDocument(p[2], p[3], query["language"]);
			}
			else if (p[0] == "profiles" && p.Length == 1)
			{
				if (method == "POST")
					return CreateProfile(SessionOf(Auth(auth)), Body(body));
				if (method == "GET")
					return GetProfile(SessionOf(Auth(auth)), query["namespace"]);
			}
			else if (method == "POST" && p[0] != "" && p[0] != "legal" && p[0] != "profiles")
			{
				// Telemetry: POST {telemetry host}/{namespace}, under any prefix the telemetry host has.
				return Telemetry(Body(body));
			}
			throw new Failure(404, "not-found", "No route for " + method + " /" + string.Join("/", p));
		}

		private static JObject CreateShadowAccount(JObject body)
		{
			string key = ShadowKey(body["shadow"] as JObject);
			if (shadows.ContainsKey(key))
				throw new Failure(409, "account-exists", "Account already exists");
			mergedShadows.Remove(key);
			Account account = NewAccount();
			shadows[key] = account.Id;
			return new JObject { ["id"] = account.Id };
		}

		private static JObject CreateEmailAccount(JObject body)
		{
			string email = CheckEmailAndPassword(body);
			JObject details = body["details"] as JObject;
			var missing = new[] { "language", "country" }.Where(k => string.IsNullOrEmpty((string)details?[k])).ToArray();
			if (missing.Length > 0)
				throw new Failure(400, "missing-required-account-details-keys", "Missing required account details keys: " + string.Join(", ", missing));
			if (!Regex.IsMatch((string)details["language"], "^[a-z]{2}$"))
				throw new Failure(400, "invalid-language-code", "Invalid language code: " + details["language"]);
			Account account = NewAccount();
			SetEmailAndPassword(account, email, (string)body["password"]);
			return new JObject { ["id"] = account.Id };
		}

		// Upgrade: gives the signed-in shadow account an email and password.
		private static JObject Upgrade(Session session, JObject body)
		{
			Account account = AccountOf(session);
			if (account.Email != null)
				throw new Failure(400, "bad-input", "User already registered");
			SetEmailAndPassword(account, CheckEmailAndPassword(body), (string)body["password"]);
			return new JObject();
		}

		private static string CheckEmailAndPassword(JObject body)
		{
			string email = (string)body["email"];
			string password = (string)body["password"];
			if (string.IsNullOrEmpty(email))
				throw new Failure(400, "bad-input", "Missing email");
			if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				throw new Failure(400, "bad-input", "Email is not valid");
			if (string.IsNullOrEmpty(password))
				throw new Failure(400, "bad-input", "Missing password");
			if (password.Length < 8)
				throw new Failure(400, "bad-password-length", "Password must have at least 8 characters");
			if (emails.ContainsKey(email.ToLowerInvariant()))
				throw new Failure(409, "account-exists", "Account already exists");
			return email;
		}

		private static void SetEmailAndPassword(Account account, string email, string password)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password + PasswordSalt));
			account.Email = email;
			account.PasswordHash = Convert.ToHexString(hash).ToLowerInvariant();
			emails[email.ToLowerInvariant()] = account.Id;
		}

		// PUT or GET accounts/sessions/{namespace}: a new session for the credential in the Authorization header.
		private static JObject Login(string @namespace, JObject auth)
		{
			Account account;
			string trust;
			if (auth["shadow"] is JObject shadow)
			{
				string id;
				if (!shadows.TryGetValue(ShadowKey(shadow), out id))
					throw new Failure(401, "not-authorized", "Unauthorized");
				account = accounts[id];
				trust = "Shadow";
			}
			else if (auth["hawk"] is JObject hawk)
			{
				string email = (string)hawk["email"];
				string hash = (string)hawk["sha256(password+salt)"];
				string id;
				if (email == null || hash == null)
					throw new Failure(400, "bad-input", "missing field email or sha256(password+salt)");
				if (!emails.TryGetValue(email.ToLowerInvariant(), out id))
					throw new Failure(401, "not-authorized", "No existing account");
				account = accounts[id];
				if (account.PasswordHash != hash)
					throw new Failure(401, "not-authorized", "Unauthorized");
				trust = "Maximum";
			}
			else if (auth["renewal"] is JObject renewal)
			{
				Session old;
				string token = (string)renewal["token"];
				if (token == null || !refreshes.TryGetValue(token, out old))
					throw new Failure(401, "not-authorized", "Expired refresh token.");
				Revoke(old);
				account = AccountOf(old);
				trust = account.Email == null ? "Shadow" : "LimitedWrite";
			}
			else if (auth["session"] is JObject)
			{
				Session old = SessionOf(auth);
				Revoke(old);
				account = AccountOf(old);
				trust = old.Trust;
			}
			else
			{
				throw new Failure(400, "bad-input", "Invalid header");
			}
			var session = new Session { Token = NewId(), Refresh = NewId(), UserId = account.Id, Trust = trust };
			sessions[session.Token] = session;
			refreshes[session.Refresh] = session;
			return new JObject
			{
				["session"] = new JObject
				{
					["userid"] = account.Id,
					["namespace"] = @namespace,
					["token"] = session.Token,
					["timestamp"] = DateTime.UtcNow.ToString("o"),
					["trustLevel"] = new JObject { ["name"] = trust },
					["refresh_token"] = session.Refresh
				}
			};
		}

		// Merges the shadow account named in the body into the signed-in full account (the shadow
		// credential signs in no more); the task is done at once, "failed" when both hold a profile in one namespace.
		private static JObject Merge(Session session, JObject body)
		{
			Account target = AccountOf(session);
			if (target.Email == null)
				throw new Failure(403, "shadow-account-not-qualified", "A shadow account cannot take a merge");
			JObject shadow = body["shadow"] as JObject;
			string key = ShadowKey(shadow);
			string id;
			if (mergedShadows.Contains(key))
				throw new Failure(400, "bad-input", "Shadow account has already been merged with the full account.");
			if (!shadows.TryGetValue(key, out id))
				throw new Failure(401, "not-authorized", "found no account connected to device " + shadow["device_id"]);
			Account source = accounts[id];
			string status = "failed";
			if (!source.Profiles.Keys.Intersect(target.Profiles.Keys).Any())
			{
				status = "success";
				target.Viewed.UnionWith(source.Viewed);
				foreach (var profile in source.Profiles)
					target.Profiles[profile.Key] = profile.Value;
				source.Profiles.Clear();
				shadows.Remove(key);
				mergedShadows.Add(key);
			}
			string task = NewId();
			mergeTasks[task] = new[] { target.Id, status };
			return new JObject { ["task_id"] = task };
		}

		private static JObject MergeStatus(Session session, string task)
		{
			string[] entry;
			if (!mergeTasks.TryGetValue(task, out entry))
				throw new Failure(404, "not-found", "Merge-task-not-found");
			if (entry[0] != session.UserId)
				throw new Failure(403, "forbidden-task-query", "Forbidden task query");
			return new JObject { ["status"] = entry[1] };
		}

		// password-reset and forgot-email: nothing is mailed; the request is printed.
		private static JObject Mail(string kind, JObject body)
		{
			string email = (string)body["email"];
			if (string.IsNullOrEmpty(email))
				throw new Failure(400, "bad-input", "Missing email");
			if (!emails.ContainsKey(email.ToLowerInvariant()))
				throw new Failure(401, "not-authorized", "No existing account");
			Console.WriteLine("[prilalio-server] " + kind + " mail for " + email + " (template " + body["emailTemplate"] + ")");
			return new JObject();
		}

		private static JObject ListDocuments()
		{
			var list = documents.Select(d => new JObject { ["title"] = d["title"], ["type"] = d["type"] })
				.GroupBy(d => (string)d["type"] + "/" + (string)d["title"]).Select(g => g.First());
			return new JObject { ["documents"] = new JArray(list) };
		}

		private static JObject MarkViewed(Session session, string title)
		{
			if (string.IsNullOrEmpty(title))
				throw new Failure(400, "bad-input", "Missing required query parameters");
			if (!documents.Any(d => (string)d["title"] == title))
				throw new Failure(404, "not-found", "Could not find document");
			AccountOf(session).Viewed.Add(title);
			return new JObject();
		}

		private static JObject GetDocument(string type, string title, string language)
		{
			JObject document = FindDocuments(type, title, language).FirstOrDefault();
			if (document == null)
				throw new Failure(404, "not-found", "Could not find document");
			return new JObject { ["document"] = document };
		}

		// Documents of a type (and title), in the language asked for, else in English.
		private static List<JObject> FindDocuments(string type, string title, string language)
		{
			if (!DocumentTypes.Contains(type))
				throw new Failure(400, "bad-input", "Invalid name: " + type);
			if (string.IsNullOrEmpty(language))
				throw new Failure(400, "bad-input", "Missing required query parameters");
			if (!Regex.IsMatch(language, "^[a-z]{2}$"))
				throw new Failure(400, "bad-input", "Invalid language, must be ISO 639-1: " + language);
			var matching = documents.Where(d => (string)d["type"] == type && (title == null || (string)d["title"] == title)).ToList();
			var inLanguage = matching.Where(d => (string)d["language"] == language).ToList();
			return inLanguage.Count > 0 ? inLanguage : matching.Where(d => (string)d["language"] == "en").ToList();
		}

		private static JObject CreateProfile(Session session, JObject body)
		{
			string username = (string)body["username"];
			string @namespace = (string)body["namespace"];
			if (string.IsNullOrWhiteSpace(username) || username.Length > 32)
				throw new Failure(400, "bad-input", "Invalid name: " + username);
			if (string.IsNullOrEmpty(@namespace))
				throw new Failure(400, "bad-input", "missing field namespace");
			Account account = AccountOf(session);
			if (accounts.Values.Any(a => a != account && a.Profiles.TryGetValue(@namespace, out string name) && name == username))
				throw new Failure(409, "duplicate-entry", "Profile name already taken: " + username);
			account.Profiles[@namespace] = username;
			return new JObject();
		}

		private static JObject GetProfile(Session session, string @namespace)
		{
			string username;
			if (string.IsNullOrEmpty(@namespace))
				throw new Failure(400, "bad-input", "Missing required query parameters");
			if (!AccountOf(session).Profiles.TryGetValue(@namespace, out username))
				throw new Failure(404, "profile-does-not-exists", "profile username does not exist in table");
			return new JObject
			{
				["guid"] = session.UserId,
				["franchise"] = @namespace,
				["username"] = username,
				["isBanned"] = "false",
				["developer"] = "false"
			};
		}

		private static JObject Telemetry(JObject body)
		{
			if (!(body["data"] is JArray data))
				throw new Failure(400, "bad-input", "missing field data");
			foreach (JToken entry in data)
			{
				var pairs = (entry["key_values"] as JArray ?? new JArray()).Select(kv => " " + kv["Item1"] + "=" + kv["Item2"]);
				Console.WriteLine("[telemetry] " + entry["event"] + string.Concat(pairs));
			}
			return new JObject();
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		private static Account NewAccount()
		{
			var account = new Account { Id = NewId() };
			accounts[account.Id] = account;
			return account;
		}

		private static Account AccountOf(Session session)
		{
			return accounts[session.UserId];
		}

		private static void Revoke(Session session)
		{
			sessions.Remove(session.Token);
			refreshes.Remove(session.Refresh);
		}

		private static string ShadowKey(JObject shadow)
		{
			string[] parts = { (string)shadow?["namespace"], (string)shadow?["id_type"], (string)shadow?["device_id"] };
			if (parts.Any(string.IsNullOrEmpty))
				throw new Failure(400, "bad-input", "Missing part or whole of shadow credentials object in body");
			return string.Join("\n", parts);
		}

		private static JObject Auth(string header)
		{
			if (string.IsNullOrEmpty(header))
				throw new Failure(400, "bad-input", "Authorization header is not found");
			try
			{
				return ParseObject(header);
			}
			catch (JsonException)
			{
				throw new Failure(400, "bad-input", "Could not parse Authorization header => something wrong with session header");
			}
		}

		private static Session SessionOf(JObject auth)
		{
			string token = (string)auth.SelectToken("session.token");
			Session session;
			if (string.IsNullOrEmpty(token))
				throw new Failure(400, "bad-input", "Could not parse Authorization header => something wrong with session header");
			if (!sessions.TryGetValue(token, out session))
				throw new Failure(401, "not-authorized", "Unauthorized");
			return session;
		}

		private static JObject Body(string body)
		{
			try
			{
				return ParseObject(body);
			}
			catch (JsonException)
			{
				throw new Failure(400, "parse-failure", "Could not parse the request body as a JSON object");
			}
		}

		private static JObject ParseObject(string text)
		{
			using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
			{
				return JObject.Load(reader);
			}
		}
	}
}
