/*
 * Wraps three server sync requests, each sent as a GameSparks log event with one attribute, with
 * the parsed JSON response passed to the callback. Config sends its version as an int, while
 * content and language send a JSON object.
 */
using Prilalio.Json;
using System;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class ConfigAndContent : GameSparksEventHandler
    {
        public const string SyncConfig_EventName = "syncConfig";
        public const string SyncContent_EventName = "syncContent";
        public const string SyncLanguage_EventName = "syncLanguage";

        public const string SyncConfig_Param_VersionKey = "clientVersion";
        /// <summary>
        /// Content uses the plural key clientVersions, unlike the other two events.
        /// </summary>
        public const string SyncContent_Param_VersionKey = "clientVersions";
        public const string SyncLanguage_Param_VersionKey = "clientVersion";

        /// <summary>
        /// Syncronizes client's config with server.
        /// </summary>
        public static void SyncConfig(int version, Action<JSONObject> callback)
        {
            // The int overload sets the attribute directly, with no JSON wrapping.
            StatelessEventCall(SyncConfig_EventName, SyncConfig_Param_VersionKey, version, callback);
        }

        /// <summary>
        /// Syncronizes client content level with server.
        /// </summary>
        public static void SyncContent(JSONObject versions, Action<JSONObject> callback)
        {
            // The JSON overload nests the object under a data field inside the attribute.
            StatelessEventCall(SyncContent_EventName, SyncContent_Param_VersionKey, versions, callback);
        }

        /// <summary>
        /// Syncronizes client's language data with server.
        /// </summary>
        public static void SyncLanguage(JSONObject languageVersion, Action<JSONObject> callback)
        {
            StatelessEventCall(SyncLanguage_EventName, SyncLanguage_Param_VersionKey, languageVersion, callback);
        }
    }
}
