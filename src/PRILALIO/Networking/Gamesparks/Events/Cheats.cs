using Prilalio.Json;
using System;
using System.Collections.Generic;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class Cheats : GameSparksEventHandler
    {
        public const string RequestCheat_EventName = "invokeCheat";
        public const string RequestCheat_Param_Request = "request";

        /// <summary>
        /// This function invokes a cheat of the specific kind.  The callback doesn't actually give back results.  It returns function success or fail, and then one of the individual
        /// input validation failure case.
        /// </summary>
        public static void InvokeCheat(CheatTypes type, Action<JSONObject> callback, List<string> args = null)
        {
            JSONObject data = new JSONObject();
            // The cheat type is sent as the enum's integer value, so reordering CheatTypes changes
            // what the server receives.
            data.AddField("cheatType", (int)type);

            // A null args list leaves the "args" field out. An empty list sends an empty array.
            if (args != null)
            {
                JSONObject arguments = new JSONObject(JSONObject.Type.ARRAY);

                foreach (string arg in args)
                {
                    JSONObject argument = JSONObject.CreateStringObject(arg);
                    arguments.list.Add(argument);
                }

                data.AddField("args", arguments);
            }

            StatelessEventCall(RequestCheat_EventName, RequestCheat_Param_Request, data, callback);
        }
    }
}
