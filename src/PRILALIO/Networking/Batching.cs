/*
 * Names the web server endpoint kinds and the HTTP verbs for requests; the endpoint enum is
 * serializable.
 */
using System;

namespace Prilalio.Networking {
    [Serializable]
    public enum WebServerEndpointTypes {
        Paradox_Ops,
        Paradox_Telemetry,
        Lambda,
        S3
    }

    public enum WebRequestVerbs {
        GET,
        POST,
        PUT,
        DELETE
    }
}
