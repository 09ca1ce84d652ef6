// Plain in-process stand-in for the game's GameSparks server: accounts, player data kept in memory and in a file, config/language/content from data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	/// <summary>
	/// Answers the client's requests (JSON in the GameSparks wire shape) from its stored data.
	/// Store: {"accounts":{userName:{userId,password}},"players":{userId:playerData}}, saved to
	/// persistentDataPath/gamesparks-server.json after each change.
	/// </summary>
	public static partial class GameServer
	{
		/// <summary>Folder of config.json, language.json, content.json and player.json.</summary>
		public static string DataFolder = Path.Combine(AppContext.BaseDirectory, "GameSparksData");

		/// <summary>When set, new players start without tutorial progress, so touch starts the intro combat tutorial.</summary>
		public static bool NewPlayersPlayIntro;

		static JObject _store;
		static JArray _content;
		static string _sessionUserId;
		static readonly Random _random = new Random();

		class Refusal : Exception
		{
			public Refusal(string message) : base(message) { }
		}

		static string StorePath => Path.Combine(UnityEngine.Application.persistentDataPath, "gamesparks-server.json");

		static JObject Store
		{
			get
			{
				if (_store == null)
				{
					_store = File.Exists(StorePath) ? (JObject)ParseJson(File.ReadAllText(StorePath))
						: new JObject { ["accounts"] = new JObject(), ["players"] = new JObject() };
				}
				return _store;
			}
		}

		static JObject Players => (JObject)Store["players"];

		/// <summary>
		/// Forgets the session, the cached data files and the players held in memory; with
		/// deleteFile the saved players too (else they are read again, as on a new start).
		/// </summary>
		public static void Reset(bool deleteFile = true)
		{
			_store = null;
			_content = null;
			_sessionUserId = null;
			GS.Available = false;
			GS.Authenticated = false;
			if (deleteFile && File.Exists(StorePath))
			{
				File.Delete(StorePath);
			}
		}

		/// <summary>Stored player data of a user id (null when unknown); a live object, for inspection.</summary>
		public static JObject GetPlayer(string userId) => Players[userId] as JObject;

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
			File.WriteAllText(StorePath, Store.ToString(Formatting.None));
		}

		internal static JToken ParseJson(string text)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
			{
				return JToken.ReadFrom(reader);
			}
		}

		static JToken ReadData(string file) => ParseJson(File.ReadAllText(Path.Combine(DataFolder, file)));

		/// <summary>Entry point: one request in, one reply out.</summary>
		public static JObject Handle(JObject request)
		{
			try
			{
				switch ((string)request["@class"])
				{
					case ".RegistrationRequest":
						return SignIn(request, ".RegistrationResponse", (string)request["userName"], true);
					case ".AuthenticationRequest":
						return SignIn(request, ".AuthenticationResponse", (string)request["userName"], false);
					case ".DeviceAuthenticationRequest":
						return SignIn(request, ".AuthenticationResponse", "device:" + (string)request["deviceId"], true);
					case ".LogEventRequest":
						return LogEvent(request);
				}
				return Error("@class", "UNKNOWN");
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("GameServer: " + e);
				return Error("error", e.Message);
			}
		}

		static JObject Error(string key, string value) => new JObject { ["error"] = new JObject { [key] = value } };

		// Registration (and device sign-in) creates the account when new; registering a known
		// name with its password signs in to it. An unknown user or a wrong password is refused
		// with scriptData.error "UNRECOGNISED", which the client takes as an invalid account.
		static JObject SignIn(JObject request, string responseClass, string userName, bool create)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return Error("userName", "REQUIRED");
			}
			string password = (string)request["password"] ?? string.Empty;
			JObject accounts = (JObject)Store["accounts"];
			JObject account = accounts[userName] as JObject;
			bool created = false;
			if (account == null || GetPlayer((string)account["userId"]) == null)
			{
				if (!create)
				{
					return Unrecognised();
				}
				string userId = NewId();
				account = new JObject { ["userId"] = userId, ["password"] = password };
				accounts[userName] = account;
				string displayName = (string)request["displayName"];
				Players[userId] = NewPlayer(userId, string.IsNullOrEmpty(displayName) ? userName : displayName);
				created = true;
			}
			else if ((string)account["password"] != password)
			{
				return create ? Error("USERNAME", "TAKEN") : Unrecognised();
			}
			_sessionUserId = (string)account["userId"];
			JObject player = GetPlayer(_sessionUserId);
			player["lastLoginTimestamp"] = Now().ToString();
			Save();
			return new JObject
			{
				["@class"] = responseClass,
				["authToken"] = NewId(),
				["displayName"] = player["displayName"],
				["newPlayer"] = created,
				["userId"] = _sessionUserId,
				["scriptData"] = new JObject { ["playerData"] = player.DeepClone() }
			};
		}

		static JObject Unrecognised()
		{
			JObject refused = Error("DETAILS", "UNRECOGNISED");
			refused["scriptData"] = new JObject { ["error"] = "UNRECOGNISED" };
			return refused;
		}

		// Event handlers work on a copy of the player that is stored only when they succeed; a
		// refusal (or a fault) answers success false with its message.
		static JObject LogEvent(JObject request)
		{
			string eventKey = (string)request["eventKey"];
			JObject player = _sessionUserId == null ? null : GetPlayer(_sessionUserId);
			if (player == null)
			{
				return Error("authentication", "NOTAUTHORIZED");
			}
			JObject work = (JObject)player.DeepClone();
			JObject data = request["request"]?["data"] as JObject ?? new JObject();
			JObject scriptData;
			try
			{
				switch (eventKey)
				{
					case "syncConfig": scriptData = SyncConfig(request); break;
					case "syncLanguage": scriptData = SyncLanguage(request); break;
					case "syncContent": scriptData = SyncContent(request); break;
					case "getServerTime": scriptData = Ok(new JObject { ["time"] = Now().ToString() }); break;
					case "battleInit": scriptData = BattleInit(work, data); break;
					case "battleDeploy": scriptData = BattleDeploy(work, request["deployment"]?["data"] as JObject ?? new JObject()); break;
					case "battleResult": scriptData = BattleResult(work, request["result"]?["data"] as JObject ?? new JObject()); break;
					case "openScroll": scriptData = OpenScroll(work, data); break;
					case "powerup": scriptData = Powerup(work, data); break;
					case "evolve": scriptData = Evolve(work, data); break;
					case "progressTutorial": scriptData = ProgressTutorial(work, data); break;
					case "invokeCheat": scriptData = InvokeCheat(work, data); break;
					default: return Error("eventKey", "INVALID");
				}
			}
			catch (Refusal refusal)
			{
				scriptData = Fail(refusal.Message);
				work = player;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(string.Format("GameServer {0}: {1}", eventKey, e));
				scriptData = Fail(e.Message);
				work = player;
			}
			if (work != player)
			{
				Players[_sessionUserId] = work;
				Save();
			}
			return new JObject { ["@class"] = ".LogEventResponse", ["scriptData"] = scriptData };
		}

		static JObject Ok(JObject responseData) => new JObject { ["success"] = true, ["responseData"] = responseData };

		static JObject Fail(string message) => new JObject { ["success"] = false, ["message"] = message };

		// Config: sent whole when the client's version differs, else {}.
		static JObject SyncConfig(JObject request)
		{
			JObject config = (JObject)ReadData("config.json");
			bool current = (int?)request["clientVersion"] == (int?)config["version"];
			return new JObject { ["config"] = current ? new JObject() : config };
		}

		// Language: sent whole unless the client has the same language at the same version.
		static JObject SyncLanguage(JObject request)
		{
			JObject language = (JObject)ReadData("language.json");
			JToken client = request["clientVersion"]?["data"];
			bool current = client != null && (string)client["language"] == (string)language["language"]
				&& (int?)client["version"] == (int?)language["version"];
			return new JObject { ["language"] = current ? new JObject() : language };
		}

		// Content: every data type whose version the client lacks or holds at another version.
		static JObject SyncContent(JObject request)
		{
			JToken client = request["clientVersions"]?["data"] as JObject ?? new JObject();
			JArray changed = new JArray();
			foreach (JObject entry in Content.Children<JObject>())
			{
				if ((int?)client[(string)entry["dataType"]] != (int?)entry["version"])
				{
					changed.Add(entry.DeepClone());
				}
			}
			return new JObject { ["content"] = changed };
		}

		static JArray Content => _content ?? (_content = (JArray)ReadData("content.json"));

		static IEnumerable<JObject> Records(string dataType) => Content.Children<JObject>()
			.Where(e => (string)e["dataType"] == dataType).SelectMany(e => e["data"].Children<JObject>());

		static JObject Record(string dataType, string key) => Records(dataType).FirstOrDefault(r => (string)r["key"] == key);

		static JObject Find(JToken list, string field, string value) => list?.Children<JObject>().FirstOrDefault(e => (string)e[field] == value);

		static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		static string NewId() => Guid.NewGuid().ToString("N");

		static T Pick<T>(IList<T> list) => list[_random.Next(list.Count)];

		// Fields each entry of a player list must carry (the client drops an entry missing one).
		static readonly (string list, string field, object value)[] Defaults =
		{
			("resources", "amount", 0), ("entities", "xp", 0), ("entities", "subgrade", 0),
			("entities", "level", 1), ("entities", "consumed", false), ("scrolls", "used", 0), ("scrolls", "summonedId", null),
			("worldProgression", "unlocked", false), ("worldProgression", "lastStartedLevel", ""),
			("campaignProgression", "unlocked", false), ("campaignProgression", "lastStartedWorld", ""), ("tutorialProgression", "Step", 0)
		};

		static readonly string[] Lists = { "resources", "entities", "levelProgression", "worldProgression", "campaignProgression",
			"tutorialProgression", "scrolls", "lastLevelSetup", "lastLevelDeployment", "uiTestFlags", "localizationOverrides" };

		// A new player: the template with fresh ids and timestamps and every field of every entry.
		static JObject NewPlayer(string userId, string displayName)
		{
			JObject player = (JObject)ReadData("player.json");
			player["playerId"] = userId;
			player["displayName"] = displayName;
			player["lastLoginTimestamp"] = Now().ToString();
			if (NewPlayersPlayIntro)
			{
				player["tutorialProgression"] = new JArray();
			}
			Fill(player, "levelInProgress", string.Empty);
			foreach (string list in Lists.Where(l => !(player[l] is JArray)))
			{
				player[list] = new JArray();
			}
			foreach (JObject entity in player["entities"].Children<JObject>())
			{
				entity["id"] = NewId();
				Fill(entity, "grade", InitGrade((string)entity["key"]));
			}
			foreach (JObject scroll in player["scrolls"].Children<JObject>())
			{
				scroll["id"] = NewId();
			}
			foreach (JObject resource in player["resources"].Children<JObject>())
			{
				resource["lastRegenString"] = Now().ToString();
			}
			foreach ((string list, string field, object value) in Defaults)
			{
				foreach (JObject entry in player[list].Children<JObject>())
				{
					Fill(entry, field, value == null ? null : JToken.FromObject(value));
				}
			}
			foreach (JObject level in player["levelProgression"].Children<JObject>())
			{
				FillLevel(level);
			}
			return player;
		}

		static void Fill(JObject entry, string field, JToken value)
		{
			if (entry[field] == null)
			{
				entry[field] = value ?? JValue.CreateNull();
			}
		}

		static void FillLevel(JObject level)
		{
			Fill(level, "state", 0);
			Fill(level, "won", false);
			Fill(level, "lastDeploymentPositions", new JArray());
			Fill(level, "lastEntities", new JArray());
			Fill(level, "drops", new JArray());
		}
	}
}
