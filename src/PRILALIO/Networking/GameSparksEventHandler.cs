using GameSparks.Api.Requests;
using Prilalio.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Prilalio.Networking
{
    public abstract class GameSparksEventHandler
    {
        /// <summary>
        /// A const, so any code that depends on it is fixed when compiled.
        /// </summary>
        public const bool DEBUG_GAMESPARKS_EVENTS = false;

        static Regex unicodeRegex = GameConstants.Regexes.UnicodeReplacement;

        /// <summary>
        /// Method to send a simple event to GameSparks that has no return value.
        /// </summary>
        public static void StatelessEventCall(string eventShortcode, string parameterKey, JSONObject parameterValue, Action<JSONObject> callback)
        {
            LogEventRequest logRequest = new LogEventRequest();
            logRequest.SetEventKey(eventShortcode); // Must match the ShortCode in the Event Code Editor (CASE SENSITIVE)

            GameSparks.Core.GSRequestData gsRequestValue = new GameSparks.Core.GSRequestData(); // Used to pass multiple params in one call            
            // The payload always arrives on the server as {parameterKey: {"data": <json>}}.
            gsRequestValue.AddJSONStringAsObject("data", parameterValue.ToString());

            logRequest.SetEventAttribute(parameterKey, gsRequestValue);

            SendEventRequest(logRequest, callback);
        }

        public static void StatelessEventCall(string eventShortcode, Dictionary<string, string> parameters, Action<JSONObject> callback)
        {            
            LogEventRequest logRequest = new LogEventRequest();
            logRequest.SetEventKey(eventShortcode); // Must match the ShortCode in the Event Code Editor (CASE SENSITIVE)

            foreach (KeyValuePair<string, string> entry in parameters)
            {
                logRequest.SetEventAttribute(entry.Key, entry.Value);
            }

            SendEventRequest(logRequest, callback);
        }

        public static void StatelessEventCall(string eventShortcode, string parameterKey, int parameterValue, Action<JSONObject> callback)
        {
            LogEventRequest logRequest = new LogEventRequest();
            logRequest.SetEventKey(eventShortcode); // Must match the ShortCode in the Event Code Editor (CASE SENSITIVE)
            logRequest.SetEventAttribute(parameterKey, parameterValue); // Can be string, int, double, or GSData (capital GS data ~ means object with property bag)

            SendEventRequest(logRequest, callback);
        }

        public static void StatelessEventCall(string eventShortcode, Action<JSONObject> callback)
        {
            LogEventRequest logRequest = new LogEventRequest();
            logRequest.SetEventKey(eventShortcode); // Must match the ShortCode in the Event Code Editor (CASE SENSITIVE)

            SendEventRequest(logRequest, callback);
        }

        /// <summary>
        /// Submits a GameSparks event request.
        /// </summary>
        public static void SendEventRequest(LogEventRequest req, Action<JSONObject> callback)
        {
            // The callback gets the raw response JSON for both success and error responses. A null
            // callback throws inside the response handler.
            req.Send((response) => {
                string data = response.JSONString;
                JSONObject json = new JSONObject(data);
                callback(json);
            });
        }

        /// <summary>
        /// This method unescapes any chars which are presented to us as unicodes.  The client has no means to unescape these and see the actual ascii.
        /// Note:  This is no longer necessary, the regression that would break our JSON layer was fixed.
        /// </summary>
        public static void UnicodeReplace(ref string value)
        {
            // Replaces each match with the character whose code is the hex number in the "Value"
            // group. Example: "0041" becomes 'A'.
            value = unicodeRegex.Replace(value, m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
        }
    }
}
