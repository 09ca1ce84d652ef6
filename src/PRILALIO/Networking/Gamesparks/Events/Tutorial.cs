/*
 * Reports tutorial progress as a progressTutorial log event whose request attribute carries a JSON
 * object holding the tutorial key and step.
 */
using Prilalio.Json;
using System;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class Tutorial : GameSparksEventHandler
    {
        public const string Tutorial_EventName = "progressTutorial";
        public const string Tutorial_Param_Request = "request";

        public class RequestParameters
        {
            public const string Key = "key";
            public const string Step = "step";
        }

        /// <summary>
        /// Sends tutorial request to server.
        /// </summary>
        /// <param name="tutorialKey">Tutorials key in string.</param>
        /// <param name="tutorialStep">Step to progress</param>
        public static void ProgressTutorial(string tutorialKey, int tutorialStep, Action<JSONObject> callback)
        {            
            JSONObject data = new JSONObject();
            // For key "intro" and step 3 the object is {"key":"intro","step":3}, which the base
            // class nests under a data field before sending.
            data.AddField(RequestParameters.Key, tutorialKey);
            data.AddField(RequestParameters.Step, tutorialStep);

            StatelessEventCall(Tutorial_EventName, Tutorial_Param_Request, data, callback);
        }
    }
}
