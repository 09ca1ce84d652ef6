/*
 * Builds JSON requests for two account calls and passes each to the inherited StartWebRequest,
 * which sends it through Client and later queues an event of the given type. Both calls nest the
 * device id, id type and namespace under a "shadow" key. Registration sends this as a POST body,
 * while the session call passes it as the Authorization header.
 */
using Prilalio.Events;
using Prilalio.Json;
using System.Collections.Generic;
using UnityEngine;
namespace Prilalio.Networking
{
    public class PopsWebRequestHandler : WebRequestHandler
    {
        public const string PopsNamespace = "goldengirls";
        public const string AccountIdtype = "generated";
        public PopsWebRequestHandler() : base() { }
        public void CreateShadowAccount(string deviceId)
        {
            JSONObject shadowAcocuntData = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject accountData = new JSONObject(JSONObject.Type.OBJECT);
            accountData.AddField("device_id", deviceId);
            accountData.AddField("id_type", AccountIdtype);
            accountData.AddField("namespace", PopsNamespace);
            shadowAcocuntData.AddField("shadow", accountData);
            // The device id is stored under "DeviceId" in the event arguments, so PopsRegistration
            // listeners can read it back alongside the result.
            StartWebRequest(new WebRequestState(QueuedEventManager.QueuedEventType.PopsRegistration, "DeviceId", deviceId, Client.RaiseRequest(WebRequestVerbs.POST, "accounts/shadow", shadowAcocuntData), shadowAcocuntData));
        }
        public void GetPopsToken(PopsAccount account)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            JSONObject account_d = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject shadow_d = new JSONObject(JSONObject.Type.OBJECT);
            shadow_d.AddField("device_id", account.DeviceId);
            shadow_d.AddField("id_type", AccountIdtype);
            shadow_d.AddField("namespace", PopsNamespace);
            account_d.AddField("shadow", shadow_d);
            headers.Add("Authorization", account_d.ToString());
            // RaiseRequest writes a body only for POST, so this PUT carries the JSON in the
            // header. The object is still kept as RequestData for verbose logging.
            StartWebRequest(new WebRequestState(QueuedEventManager.QueuedEventType.PopsStartSession, "Account", account, Client.RaiseRequest("accounts/sessions/goldengirls", string.Empty, WebRequestVerbs.PUT, null, headers, account_d), account_d));
        }
    }
}
