/*
 * Holds the server endpoint, verbose flag and response queue that request handlers use, and builds
 * the WebRequest objects they send. The endpoint is chosen from WebServerType in Awake.
 * RaiseRequest turns an entity path, verb, headers and payload into a request, writing a JSON body
 * only for POST.
 */
using Prilalio.Events;
using Prilalio.Json;
using Prilalio.Networking;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

public class WebRequestClient : MonoBehaviour
{
    public WebServerEndpoint CurrentServer;
    public bool VerboseDebugging = true;
    public WebServerEndpointTypes WebServerType = WebServerEndpointTypes.Paradox_Ops;
    public WebResponseQueue ResponseQueue = new WebResponseQueue();
    public void Awake () {
        // Set in Awake, which Unity runs before any Start, so handlers that build requests from
        // Start find CurrentServer ready. A type the switch does not handle leaves it null.
        CurrentServer = WebServerEndpoint.GetEnpointConfigByType (this.WebServerType);
    }
    public void Start()
    {
    }
    public void OnDestroy()
    {
    }
    public WebRequest RaiseRequest(WebRequestVerbs verb, string entity, JSONObject payload)
    {
        // Shorthand for a request with no id, post variables or headers.
        return RaiseRequest(entity, string.Empty, verb, null, null, payload);
    }
    public WebRequest RaiseRequest(WebRequestVerbs verb, JSONObject payload)
    {
        return RaiseRequest(string.Empty, string.Empty, verb, null, null, payload);
    }
    public WebRequest RaiseRequest(string entity, string id, WebRequestVerbs verb, Dictionary<string, string> postVariables, Dictionary<string, string> headers, JSONObject payload)
    {
        //Build url
        StringBuilder url = new StringBuilder();
        url.Append(CurrentServer.Protocol);
        url.Append("://");
        url.Append(CurrentServer.Url);
        url.Append("/");
        if (entity != null && entity.Length > 0)
        {
            url.Append(entity);
            url.Append("/");
        }
        string externalURL = url.ToString();
        WebRequest webRequest = WebRequest.Create(externalURL);
        // Any verb outside the four cases falls back to GET.
        switch (verb)
        {
            case WebRequestVerbs.GET:
                webRequest.Method = "GET";
                break;
            case WebRequestVerbs.POST:
                webRequest.Method = "POST";
                break;
            case WebRequestVerbs.PUT:
                webRequest.Method = "PUT";
                break;
            case WebRequestVerbs.DELETE:
                webRequest.Method = "DELETE";
                break;
            default:
                webRequest.Method = "GET";
                break;
        }
        if (headers != null)
        {
            foreach (KeyValuePair<string, string> kvp in headers)
            {
                webRequest.Headers.Add(kvp.Key, kvp.Value);
            }
        }
        // Only POST gets a body, so for other verbs the payload is not sent here, though callers
        // may still keep it as RequestData.
        if (payload != null && verb == WebRequestVerbs.POST)
        {
            webRequest.ContentType = "application/json";
            // Opening the request stream sends the body, so ContentType, Method and headers must
            // be set first.
            using (Stream stream = webRequest.GetRequestStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(payload.ToString());
                }
            }
        }
        return webRequest;
    }
    /// <summary>
    /// Has the RemoteCertificateValidationCallback signature, so it can be plugged into certificate
    /// checks for HTTPS requests.
    /// </summary>
    public bool HackyRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // Accept only certificates without policy errors
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
