using Prilalio.Events;
using Prilalio.Json;
using System;
using System.Collections.Generic;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class EntityConversion : GameSparksEventHandler
    {
        public const string Powerup_EventName = "powerup";
        /// <summary>
        /// Queued event types that signal completion. They are declared here and not raised by this
        /// class.
        /// </summary>
        public const QueuedEventManager.QueuedEventType PowerupCompletionEventType = QueuedEventManager.QueuedEventType.Powerup_Completed;
        public const string Powerup_Param_Request = "request";
        public const string Evolve_EventName = "evolve";
        public const QueuedEventManager.QueuedEventType EvolveCompletionEventType = QueuedEventManager.QueuedEventType.Evolve_Completed;
        public const string Evolve_Param_Request = "request";

        /// <summary>
        /// Field names in the request JSON. The Raise methods below write the same literal keys
        /// into their event dictionaries.
        /// </summary>
        public class RequestParameters
        {
            public const string SubjectEntityId = "subjectEntityId";
            public const string ResourceEntityIds = "resourceEntityIds";
        }

        public class ResponseParameters
        {
            public const string XpGained = "xpGained";
            public const string Entities = "entities";
        }

        /// <summary>
        /// Starts the Powerup procedure for specific subject and resources
        /// </summary>
        public static void RaisePowerupEvent(string subjectEntityId, string[] resourceEntitiyIds)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The ids array is stored by reference, so the caller should not change it after
            // queuing.
            data["resourceEntityIds"] = resourceEntitiyIds;
            data["subjectEntityId"] = subjectEntityId;

            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Powerup, data);
        }

        /// <summary>
        /// Sends powerup request to server, which then decides if request is valid and responds the call.
        /// </summary>
        /// <param name="subjectId">Id of soon to be leveled entity</param>
        /// <param name="resourceEntitiyIds">Ids delivered as a payment for upgrade</param>
        public static void Powerup(string subjectId, string[] resourceEntitiyIds, Action<JSONObject> callback)
        {
            JSONObject data = new JSONObject();
            JSONObject array = new JSONObject(JSONObject.Type.ARRAY);

            foreach (string resourceId in resourceEntitiyIds)
            {
                // Each resource id is a bare JSON string, not an object.
                JSONObject resource = new JSONObject(JSONObject.Type.STRING);
                resource.str = resourceId;

                array.list.Add(resource);
            }

            data.AddField(RequestParameters.SubjectEntityId, subjectId);
            data.AddField(RequestParameters.ResourceEntityIds, array);

            StatelessEventCall(Powerup_EventName, Powerup_Param_Request, data, callback);
        }

        /// <summary>
        /// Starts the Evolve procedure for specific subject
        /// </summary>
        public static void RaiseEvolutionEvent(string subjectEntityId)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["subjectEntityId"] = subjectEntityId;

            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Evolve, data);
        }

        /// <summary>
        /// Sends Evolve request to server, which then decides if request is valid and responds the call.
        /// </summary>
        /// <param name="subjectId">Entity Id of the subject of evolution procedure</param>
        public static void Evolve(string subjectId, Action<JSONObject> callback)
        {
            JSONObject data = new JSONObject();
            data.AddField(RequestParameters.SubjectEntityId, subjectId);

            StatelessEventCall(Evolve_EventName, Evolve_Param_Request, data, callback);
        }
    }
}
