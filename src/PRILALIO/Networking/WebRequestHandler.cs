/*
 * Sends prepared WebRequest objects asynchronously and turns each reply into a queued event.
 * StartWebRequest begins the request, with FinishWebRequest as the callback and a WebRequestState
 * as the state. FinishWebRequest parses the reply body as JSON and gives the state to the client's
 * response queue. It then adds "success" and "message" to the state's event arguments and queues
 * them under the state's event type. WebRequestState carries the request, payload, timing and
 * event data between the two calls, and WebServerEndpoint holds the server settings a client
 * builds URLs from.
 */
using Prilalio.Events;
using Prilalio.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
namespace Prilalio.Networking
{
    public abstract class WebRequestHandler
    {
        /// <summary>
        /// Must be assigned before StartWebRequest runs, because it supplies the verbose flag, the
        /// current server for log lines and the response queue.
        /// </summary>
        public WebRequestClient Client;
        protected WebRequestHandler()
        {
            
        }

        public void StartWebRequest(WebRequestState state)
        {
            // FinishWebRequest handles the response when the operation completes, and the state
            // object comes back to it as AsyncState.
            state.Request.BeginGetResponse(new AsyncCallback(FinishWebRequest), state);
            if (Client.VerboseDebugging)
            {
                Log(String.Format("Making web request to: {0}", Client.CurrentServer.ToString()));
                if (state.RequestData != null)
                {
                    Log(String.Format("Request Payload {0}", state.RequestData.ToString()));
                }
                DateTime unixEpoch = new DateTime(1970, 1, 1);
                TimeSpan timeSinceEpoch = DateTime.Now - unixEpoch;
                // Set only under VerboseDebugging; otherwise RequestTimestamp keeps its default of
                // 0.
                state.RequestTimestamp = timeSinceEpoch.TotalMilliseconds;
            }
        }
        public void FinishWebRequest(IAsyncResult result)
        {
            Boolean success = true;
            string message = "ok";
            WebRequestState state = (WebRequestState)result.AsyncState;
            DateTime unixEpoch = new DateTime(1970, 1, 1);
            TimeSpan timeSinceEpoch = DateTime.Now - unixEpoch;
            // Milliseconds since 1970, measured from local time rather than UTC.
            state.ResponseTimestamp = timeSinceEpoch.TotalMilliseconds;
            try
            {
                // EndGetResponse throws both for failed connections and, as a WebException, for
                // error HTTP statuses, so both kinds of failure end up in the catch block.
                using (WebResponse response = state.Request.EndGetResponse(result))
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string output = reader.ReadToEnd();
                        // The "response" key exists only on success, so listeners must check
                        // "success" before reading it.
                        state.EventArgs["response"] = new JSONObject(output);
                        Client.ResponseQueue.EnqueueResponse(state);
                        Log(String.Format("Queued web response from: {0}", Client.CurrentServer.ToString()));
                        Log(String.Format("Response in {1}ms Payload {0}", state.EventArgs["response"].ToString(), state.ResponseTime));
                    }
                }
            }
            catch (Exception e)
            {
                Log(String.Format("Exception from: {0}", Client.CurrentServer.ToString()));
                Debug.LogException(e);
                success = false;
                message = e.Message;
            }
            // Both paths reach this point, so every queued event carries "success" and "message",
            // where the message is either "ok" or the exception text.
            state.EventArgs["success"] = success;
            state.EventArgs["message"] = message;
            QueuedEventManager.QueueEvent(state.EventType, state.EventArgs);
        }
        private void Log(string message)
        {
            Debug.Log(message);
        }

    }

    public class WebResponseQueue {
        private Queue<WebRequestState> _requests = new Queue<WebRequestState> ();
        public WebResponseQueue () {
        }
        public void EnqueueResponse (WebRequestState state) {
            _requests.Enqueue (state);
        }
    }
    public class WebRequestState
    {
        public WebRequest Request;
        public JSONObject RequestData;
        public JSONObject ResponseData;
        public double RequestTimestamp;
        public double ResponseTimestamp;
        /// <summary>
        /// Gives the difference in milliseconds between the two timestamps, e.g. 1500.0 - 1200.0 =
        /// 300.
        /// </summary>
        public double ResponseTime
        {
            get { return ResponseTimestamp - RequestTimestamp; }
        }
        public QueuedEventManager.QueuedEventType EventType;
        public Dictionary<string, object> EventArgs;
        /// <summary>
        /// Keeps the caller's dictionary itself, so FinishWebRequest adds its keys to that same
        /// object.
        /// </summary>
        public WebRequestState(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> eventArgs, WebRequest req, JSONObject payload)
        {
            Request = req;
            RequestData = payload;
            EventType = eventType;
            EventArgs = eventArgs;
        }

        /// <summary>
        /// Seeds the event arguments with a single key/value pair, which is how the shadow-account
        /// calls use it.
        /// </summary>
        public WebRequestState(QueuedEventManager.QueuedEventType eventType, string eventKey, object eventValue, WebRequest req, JSONObject payload)
        {
            Request = req;
            RequestData = payload;
            EventType = eventType;
            EventArgs = new Dictionary<string, object>();
            EventArgs.Add(eventKey, eventValue);
        }

        /// <summary>
        /// Stores the value under the fixed key "data".
        /// </summary>
        public WebRequestState(QueuedEventManager.QueuedEventType eventType, object eventData, WebRequest req, JSONObject payload)
        {
            Request = req;
            RequestData = payload;
            EventType = eventType;
            EventArgs = new Dictionary<string, object>();
            EventArgs.Add("data", eventData);
        }

        /// <summary>
        /// Starts with empty event arguments, so only the keys FinishWebRequest adds will be
        /// present.
        /// </summary>
        public WebRequestState(QueuedEventManager.QueuedEventType eventType, WebRequest req, JSONObject payload)
        {
            Request = req;
            RequestData = payload;
            EventType = eventType;
            EventArgs = new Dictionary<string, object>();
        }
    }

    [Serializable]
    public class WebServerEndpoint {
        public const string DEFAULT_PORT = "80";
        public string Protocol = String.Empty;
        public string Url = String.Empty;
        public string Port = DEFAULT_PORT;
        public bool IsHttps = false;
        public WebServerEndpointTypes WebServerType;
        public WebServerEndpoint (string protocol, string port, string url) {
            Protocol = protocol;
            Port = port;
            Url = url;
        }
        /// <summary>
        /// Returns null for any type other than the two handled cases.
        /// </summary>
        public static WebServerEndpoint GetEnpointConfigByType (WebServerEndpointTypes type) {
            WebServerEndpoint endpoint = null;
            switch(type)
            {
                case WebServerEndpointTypes.Paradox_Ops:
                    endpoint = new WebServerEndpoint("https", "443", "api.pops-service.example/sandbox");
                    endpoint.IsHttps = true;
                    endpoint.WebServerType = WebServerEndpointTypes.Paradox_Ops;
                    break;
                case WebServerEndpointTypes.Paradox_Telemetry:
                    endpoint = new WebServerEndpoint("https", "443", "opstm.pops-service.example/v2/sandbox/");
                    endpoint.IsHttps = true;
                    endpoint.WebServerType = WebServerEndpointTypes.Paradox_Telemetry;
                    break;
            }

            return endpoint;
        }
        public override String ToString() {
            return string.Format("{0}://{1}:{2}", Protocol, Url, Port);
        }
    }
}
