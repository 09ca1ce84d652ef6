/*
 * Declares shared SDK enums for log levels, platforms, backend environments and host types, along
 * with the Logger callback. TrustLevel converts between trust level names and its Level enum in
 * both directions through one static lookup table.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO.Compression;
using TinyJson;
using System.Collections.Concurrent;

namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// Levels rise with severity, and L9_None is set to 999 so it ranks above every other
        /// level.
        /// </summary>
        public enum LogLevel
        {
            L0_Info,
            L1_Debug,
            L2_Warning,
            L3_Error,
            L4_Fatal,
            L9_None = 999
        };
        public delegate void Logger(String msg, LogLevel logLevel);

        public enum Platform
        {
            Windows,
            Linux,
            MacOS,
            iPhoneOS_Handheld,
            iPhoneOS_Tablet,
            Android_Handheld,
            Android_Tablet,
            Others_Handheld,
            Others_Tablet,
            Playstation,
            Xbox,
            Switch
        }

        public enum BackendEnvironment
        {
            Local,
            Sandbox,
            Staging,
            Live
        };
        private enum HostType { Default, Telemetry, Feed }

        public static class TrustLevel
        {
            public enum Level
            {
                Undefined = -1, Shadow = 1, Refresh = 3, ThirdParty = 5, Full = 9
            }
            private static Dictionary<string, Level> levelKVs;

            /// <summary>
            /// Uses an exact, case-sensitive key lookup; a null or unknown name gives Undefined.
            /// Keys are the table names, so "LimitedWrite" gives Refresh and "Maximum" gives Full,
            /// while "Refresh" gives Undefined.
            /// </summary>
            public static Level GetTrustLevel(string level)
            {
                if (level == null)
                    return Level.Undefined;
                if (levelKVs.ContainsKey(level))
                    return levelKVs[level];
                return Level.Undefined;
            }
            /// <summary>
            /// Reverse lookup that returns the first key whose value matches, so Full gives
            /// "Maximum". For a value with no entry, it returns the key mapped to Undefined, which
            /// is "Undefined".
            /// </summary>
            public static String GetTrustLevel(Level level)
            {
                var toReturn = "Undefined";
                foreach (var item in levelKVs)
                {
                    if (level == item.Value)
                        return item.Key;
                    if (item.Value == Level.Undefined)
                        toReturn = item.Key;
                }
                return toReturn;
            }
            /// <summary>
            /// The static constructor runs before TrustLevel is first used, so levelKVs is filled
            /// before either lookup reads it.
            /// </summary>
            static TrustLevel()
            {
                Dictionary<string, Level> dictionary = new Dictionary<string, Level>();
                dictionary.Add("Undefined", Level.Undefined);
                dictionary.Add("Shadow", Level.Shadow);
                dictionary.Add("LimitedWrite", Level.Refresh);
                dictionary.Add("ThirdParty", Level.ThirdParty);
                dictionary.Add("Maximum", Level.Full);
                TrustLevel.levelKVs = dictionary;
            }
        }
    }
}
