/*
 * Defines the contract for an asynchronous HTTP client: enums for REST verbs and content types,
 * simple request and response containers, abstract per-verb methods and default-header methods,
 * and a static lookup from content types to MIME strings. A caller builds a Request, sets its body
 * as raw bytes or encoded text, and passes it to a subclass's verb method, which returns a
 * Response through a Task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace PRILALIO.Network
{
    public abstract class HTTP
    {
        #region Types
        /// <summary>
        /// Undefined has no MIME string; GetContentTypeString returns an empty string for it.
        /// </summary>
        public enum ContentType
        { 
            Undefined,
            Text,
            HTML,
            JPEG,
            PNG,
            MPEG,
            OGG,
            Audio,
            MP4,
            Application,
            JSON,
            Javascript,
            ECMAScript,
            OctetStream
        };

        public enum RESTMethod
        {
            GET,
            PUT,
            POST,
            DELETE
        }

        public class Header
        {
            public string Key;
            public string Value;
        }

        /// <summary>
        /// Headers is a list, so the same key can be added more than once; Body and TransactionID
        /// stay null until set.
        /// </summary>
        public class Request
        {
            public List<Header> Headers;
            public byte[] Body;
            public string TransactionID;

            public Request()
            {
                Headers = new List<Header>();
                Body = null;
                TransactionID = null;
            }

            public void SetBody(byte[] body)
            {
                Body = body;
            }

            // Defaults to UTF8Encoding unless specified
            public void SetBody(string body, Encoding encoding = null)
            {
                // Encodes the text and passes it to the byte overload, so it replaces any earlier
                // body; with the UTF-8 default, "hé" becomes three bytes.
                SetBody(encoding != null ? encoding.GetBytes(body) : Encoding.UTF8.GetBytes(body));
            }
        }

        /// <summary>
        /// Headers here is a dictionary, so each key holds at most one value.
        /// </summary>
        public class Response
        {
            public Dictionary<string, string> Headers;
            public byte[] Body;
            public int StatusCode;

            public Response()
            {
                Headers = new Dictionary<string, string>();
                // A new Response starts with a one-byte zero body rather than an empty or null
                // one, and a status of -1, which is not a valid HTTP code.
                Body = new byte[1];
                StatusCode = -1;
            }
        }
        #endregion

        /// <summary>
        /// PUT and POST require a request argument, while REST, GET and DELETE default it to null.
        /// </summary>
        public abstract Task<Response> REST(string url, RESTMethod method, Request request = null);
        public abstract Task<Response> GET(string url, Request request = null);
        public abstract Task<Response> PUT(string url, Request request);
        public abstract Task<Response> POST(string url, Request request);
        public abstract Task<Response> DELETE(string url, Request request = null);
        public abstract void AddDefaultHeader(string name, string value);
        public abstract void ClearDefaultHeaders();

        public static String GetContentTypeString(ContentType type)
        {
            switch (type)
            {
                case ContentType.Text:
                    return "text/plain";
                case ContentType.HTML:
                    return "text/html";
                case ContentType.JPEG:
                    return "image/jpeg";
                case ContentType.PNG:
                    return "image/png";
                case ContentType.MPEG:
                    return "audio/mpeg";
                case ContentType.OGG:
                    return "audio/ogg";
                case ContentType.Audio:
                    return "audio/*";
                case ContentType.MP4:
                    return "video/mp4";
                case ContentType.Application:
                    return "application/*";
                case ContentType.JSON:
                    return "application/json";
                case ContentType.Javascript:
                    return "application/javascript";
                case ContentType.ECMAScript:
                    return "application/ecmascript";
                case ContentType.OctetStream:
                    return "application/octet-stream";
                default:
                    return "";
            }
        }
    }
}
