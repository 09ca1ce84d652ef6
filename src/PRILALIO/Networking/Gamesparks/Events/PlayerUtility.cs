/*
 * Sends a display-name change as a requestNameChange log event, passing the name as a plain string
 * attribute rather than a wrapped JSON object; the parsed response goes to the callback.
 */
using Prilalio.Json;
using System;
using System.Collections.Generic;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class PlayerUtility : GameSparksEventHandler
    {
        public const string RequestNameChange_EventName = "requestNameChange";
        public const string RequestNameChange_Param_Name = "name";

        /// <summary>
        /// Sends request for display name change to the server.
        /// </summary>
        public static void RequestNameChange(string name, Action<JSONObject> callback)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add(RequestNameChange_Param_Name, name);

            StatelessEventCall(RequestNameChange_EventName, param, callback);
        }
    }
}
