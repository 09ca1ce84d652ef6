// Plain stand-in for the GameSparks client SDK: the requests the game sends and their responses, answered by the in-process GameServer.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Requests
{
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse, new()
	{
		public JObject JSONData { get; } = new JObject();

		protected GSTypedRequest(string type)
		{
			JSONData["@class"] = "." + type;
		}

		protected TRequest Set(string key, JToken value)
		{
			JSONData[key] = value;
			return (TRequest)this;
		}

		/// <summary>
		/// The server answers at once; the reply (and, after a sign-in, GS.GameSparksAuthenticated)
		/// reaches the caller on the main thread later.
		/// </summary>
		public void Send(Action<TResponse> callback)
		{
			// This stub answers the request inside Send through the in-process GameServer, with no
			// network, unlike the GameSparks SDK, which sends it to the GameSparks service. Only
			// the callback (and the sign-in event) is put off to a later main-thread frame.
			JObject reply = GameServer.Handle((JObject)JSONData.DeepClone());
			TResponse response = new TResponse();
			response.Read(reply);
			string userId = response.HasErrors ? null : (string)reply["userId"];
			GS.Deliver(() =>
			{
				if (userId != null && reply["authToken"] != null)
				{
					GS.Authenticated = true;
					GS.GameSparksAuthenticated?.Invoke(userId);
				}
				callback?.Invoke(response);
			});
		}
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest() : base("AuthenticationRequest") { }
		public AuthenticationRequest SetUserName(string userName) { return Set("userName", userName); }
		public AuthenticationRequest SetPassword(string password) { return Set("password", password); }
		public AuthenticationRequest SetScriptData(GSRequestData data) { return Set("scriptData", data.Json.DeepClone()); }
	}

	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest() : base("RegistrationRequest") { }
		public RegistrationRequest SetUserName(string userName) { return Set("userName", userName); }
		public RegistrationRequest SetPassword(string password) { return Set("password", password); }
		public RegistrationRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
		public RegistrationRequest SetScriptData(GSRequestData data) { return Set("scriptData", data.Json.DeepClone()); }
	}

	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest") { }
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest") { }
		public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }
		public LogEventRequest SetEventAttribute(string key, string value) { return Set(key, value); }
		public LogEventRequest SetEventAttribute(string key, long value) { return Set(key, value); }
		public LogEventRequest SetEventAttribute(string key, GSRequestData value) { return Set(key, value.Json.DeepClone()); }
	}
}

namespace GameSparks.Api.Responses
{
	public class GSTypedResponse
	{
		protected JObject Reply;

		public string JSONString { get; private set; }
		public bool HasErrors { get; private set; }

		internal void Read(JObject reply)
		{
			Reply = reply;
			JSONString = reply.ToString(Formatting.None);
			HasErrors = reply["error"] != null;
		}
	}

	public class AuthenticationResponse : GSTypedResponse
	{
		public string UserId { get { return (string)Reply["userId"]; } }
	}

	public class RegistrationResponse : GSTypedResponse
	{
		public string UserId { get { return (string)Reply["userId"]; } }
	}

	public class LogEventResponse : GSTypedResponse
	{
	}
}
