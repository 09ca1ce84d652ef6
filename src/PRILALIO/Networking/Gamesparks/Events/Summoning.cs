/*
 * Asks the server to open a scroll by sending the scroll id in a JSON object under the request
 * attribute of an openScroll log event, then hands the parsed response to the callback.
 */
using Prilalio.Json;
using System;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class Summoning : GameSparksEventHandler
    {
        public const string OpenScroll_EventName = "openScroll";
        public const string OpenScroll_Param_Request = "request";

        /// <summary>
        /// Sends request to open a scroll to server
        /// </summary>
        public static void OpenScroll(string scrollId, Action<JSONObject> callback)
        {
            JSONObject data = new JSONObject();
            data.AddField("scrollId", scrollId);

            StatelessEventCall(Summoning.OpenScroll_EventName, OpenScroll_Param_Request, data, callback);
        }

    }
}
