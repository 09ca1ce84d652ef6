// Plain stand-in for the GameSparks client SDK: GS, GSRequestData, GameSparksSettings, the platform interfaces and the connector component.
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		public static Action<bool> GameSparksAvailable;
		public static Action<string> GameSparksAuthenticated;

		public static bool Available { get; internal set; }
		public static bool Authenticated { get; internal set; }

		// Replies reach the caller on the main thread in a later frame, as the SDK's socket does.
		internal static void Deliver(Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
			{
				context.Post(_ => action(), null);
			}
			else
			{
				action();
			}
		}
	}

	public class GSRequestData
	{
		internal readonly JObject Json = new JObject();

		public GSRequestData AddString(string key, string value)
		{
			Json[key] = value;
			return this;
		}

		public GSRequestData AddJSONStringAsObject(string key, string json)
		{
			Json[key] = GameServer.ParseJson(json);
			return this;
		}
	}

	/// <summary>
	/// Plays the part of the SDK's component in the first scene: once started it reports the
	/// service available to whoever listens on GS.GameSparksAvailable (told again when the
	/// listener changes). SetAvailable lets the start or a test drop and restore the connection.
	/// </summary>
	public class GameSparksConnector : MonoBehaviour
	{
		static Action<bool> _told;

		void Start()
		{
			GS.Available = true;
			Tell();
		}

		void Update()
		{
			Tell();
		}

		public static void SetAvailable(bool available)
		{
			GS.Available = available;
			_told = null;
			Tell();
		}

		static void Tell()
		{
			Action<bool> listener = GS.GameSparksAvailable;
			if (listener != null && listener != _told)
			{
				_told = listener;
				listener(GS.Available);
			}
		}
	}
}

namespace GameSparks.Platforms
{
	public interface IGameSparksTimer
	{
	}

	public interface IGameSparksWebSocket
	{
	}
}

public class GameSparksSettings
{
	public static string EnvironmentKey = "local";
	public static bool PreviewBuild;
	public static GameSparksSettings Instance { get; } = new GameSparksSettings();

	public string apiKey = "local";

	public static string ApiKey
	{
		get { return Instance.apiKey; }
	}
}
