/*
 * Adapts the abstract HTTP interface to .NET's HttpClient. REST maps the verb enum to an
 * HttpMethod and picks a transaction id. It then converts the request with prilalioToNetRequest,
 * sends it on the one shared client, and turns the reply into an HTTP.Response with parseResponse.
 * GET, PUT, POST and DELETE only forward to REST. Every log line goes through Log tagged with that
 * transaction id, so the lines for one call can be matched. Default headers set on the client
 * apply to every request sent afterwards.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace PRILALIO.Network.DotNet
{
    public class HTTPDotNet : HTTP
    {
        /// <summary>
        /// One client serves every call on this instance; AddDefaultHeader and ClearDefaultHeaders
        /// change its default headers.
        /// </summary>
        private HttpClient client;
        private SDK.Context sdkContext;
        /// <summary>
        /// Source of transaction ids when a request carries none; REST shares it across all calls.
        /// </summary>
        private System.Random random;

        public HTTPDotNet( SDK.Context context )
        {
            sdkContext = context;
            client     = new HttpClient();
            random     = new System.Random();

            // ServicePointManager holds this callback for the whole process, not just this client;
            // it accepts a server certificate only when no SSL policy errors were reported.
            ServicePointManager.ServerCertificateValidationCallback = delegate (System.Object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                return (errors == SslPolicyErrors.None);
            };
        }

        /// <summary>
        /// Prefixes each message with the class name and transaction id, e.g. "[HTTPDotNet][1A2B]
        /// Sending request". It falls back to the console when no context was given.
        /// </summary>
        protected void Log(string msg, SDK.LogLevel logLevel = SDK.LogLevel.L0_Info, string transactionId = "")
        {
            msg = $"[{(typeof(HTTPDotNet)).Name}][{transactionId}] {msg}";
            if (sdkContext != null)
            {
                sdkContext.Log(msg, logLevel);
            }
            else
            {
                System.Console.WriteLine(msg);
            }
        }


        /// <summary>
        /// Copies the status code, headers and body from the .NET reply. Only msg.Headers are read,
        /// so content headers such as Content-Type do not reach r.Headers.
        /// </summary>
        protected async Task<HTTP.Response> parseResponse(HttpResponseMessage msg, string transactionId)
        {
            HTTP.Response r = new HTTP.Response();
            r.StatusCode = (Int32)msg.StatusCode;

            Log("==Response Status Code==", SDK.LogLevel.L1_Debug, transactionId);
            Log(r.StatusCode.ToString(), SDK.LogLevel.L1_Debug, transactionId);

            Log("==Response Headers==", SDK.LogLevel.L0_Info, transactionId);
            foreach (var header in msg.Headers)
            {
                string val = string.Empty;
                // Keeps only the first value of each header: a header with values "a" and "b" is
                // stored as "a", and one with no values as an empty string.
                foreach (string subVal in header.Value)
                {
                    val = subVal;
                    break;
                }
                
                Log(string.Format("{0} : {1}", header.Key, val), SDK.LogLevel.L0_Info, transactionId);
                r.Headers.Add(header.Key, val);
            }
            
            string readStringResult = await msg.Content.ReadAsStringAsync();

            if (msg.Content != null)
            {
                // The body is kept as raw bytes and is also logged as UTF-8 text at info level.
                r.Body = await msg.Content.ReadAsByteArrayAsync();

                Log("==Response Body==", SDK.LogLevel.L0_Info, transactionId);
                Log(Encoding.UTF8.GetString(r.Body), SDK.LogLevel.L0_Info, transactionId);
            }

            return r;
        }

        /// <summary>
        /// Without a request, only the method and URI are set. Body bytes become ByteArrayContent.
        /// Content-Type goes on the content headers and is dropped when there is no body, because
        /// content headers need content; other headers go on the request itself.
        /// </summary>
        protected HttpRequestMessage prilalioToNetRequest(string url, Request prilalioRequest, HttpMethod restVerb, string transactionId)
        {
            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = restVerb;
            request.RequestUri = new Uri(url);

            Log("==Request URL==", SDK.LogLevel.L1_Debug, transactionId);
            Log(restVerb.ToString() + " " + url, SDK.LogLevel.L1_Debug, transactionId);

            if (prilalioRequest == null)
                return request;

            if (prilalioRequest.Body != null)
                request.Content   = new ByteArrayContent(prilalioRequest.Body);


            // Set only by the exact value "application/json", so "application/json; charset=utf-8"
            // still sets the content type but keeps the body out of the log.
            bool isJSON = false;
            foreach (Header header in prilalioRequest.Headers)
            {
                if (header.Key == "Content-Type")
                {
                    if (request.Content == null)
                        continue;
                    // Parse accepts a media type with parameters, such as a charset.
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                    if(header.Value == "application/json")
                        isJSON = true;
                }
                // .NET doesn't want to let you set these 3 headers via Add(), we need to use TryAddWithoutValidation() to do it.
                else if (header.Key == "Authorization" || header.Key == "User-Agent" || header.Key == "If-None-Match")
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    // Add validates the name and value and throws when it rejects a header, for
                    // example a content header placed here.
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            Log("==Request Headers==", SDK.LogLevel.L0_Info, transactionId);
            foreach (var header in request.Headers)
            {
                // Authorization values are masked as "***" and logged only at debug level.
                foreach( var value in header.Value )
                    Log(string.Format("{0} : {1}", header.Key, header.Key == "Authorization" ? "***" : value), header.Key == "Authorization" ? SDK.LogLevel.L1_Debug : SDK.LogLevel.L0_Info, transactionId);
            }

            if (request.Content != null && request.Content.Headers != null)
            {
                foreach (var header in request.Content.Headers)
                {
                    foreach (var value in header.Value)
                        Log(string.Format("{0} : {1}", header.Key, value), header.Key == "Authorization" ? SDK.LogLevel.L1_Debug : SDK.LogLevel.L0_Info, transactionId);
                }
            }
                

            // Can only be true when Body is non-null, since Content-Type is skipped when there is
            // no content.
            if( isJSON )
            {
                Log("==Request Body==", SDK.LogLevel.L1_Debug, transactionId);
                Log(Encoding.UTF8.GetString(prilalioRequest.Body), SDK.LogLevel.L1_Debug, transactionId);
            }

            return request;
        }

        public override async Task<HTTP.Response> REST(string url, HTTP.RESTMethod method, HTTP.Request request = null)
        {
            // Any method not matched below is sent as GET.
            HttpMethod restVerb = HttpMethod.Get;
            if (method == HTTP.RESTMethod.GET)      restVerb = HttpMethod.Get;
            else if (method == HTTP.RESTMethod.PUT) restVerb = HttpMethod.Put;
            else if (method == HTTP.RESTMethod.POST) restVerb = HttpMethod.Post;
            else if (method == HTTP.RESTMethod.DELETE) restVerb = HttpMethod.Delete;

            string transactionId;
            // The caller's id is used when present. Otherwise random.Next() gives a non-negative
            // int written in hex, e.g. 255 becomes "FF".
            if( request != null && request.TransactionID != null)
            {
                transactionId = request.TransactionID;
            }
            else
            {
                Int32 num     = random.Next();
                transactionId = num.ToString("X");
            }

            Log("Building request", SDK.LogLevel.L1_Debug, transactionId);
            var netRequest  = prilalioToNetRequest(url, request, restVerb, transactionId);

            Log("Sending request", SDK.LogLevel.L0_Info, transactionId);
            Log("Awaiting response", SDK.LogLevel.L0_Info, transactionId);
            // Exceptions from SendAsync reach the caller. Non-success statuses do not throw; they
            // come back in StatusCode.
            var response    = await client.SendAsync(netRequest);
            Log("Response received, parsing", SDK.LogLevel.L0_Info, transactionId);
            var prilalioResponse = await parseResponse(response, transactionId);

            return prilalioResponse;
        }


        /// <summary>
        /// Each verb method only awaits REST with its own RESTMethod value and returns the result
        /// unchanged.
        /// </summary>
        public override async Task<HTTP.Response> GET(string url, HTTP.Request request = null)
        {
            HTTP.Response response = await this.REST(url, HTTP.RESTMethod.GET, request);    
            return response;
        }

        public override async Task<HTTP.Response> PUT(string url, HTTP.Request request)
        {
            HTTP.Response response = await this.REST(url, HTTP.RESTMethod.PUT, request);
            return response;
        }

        public override async Task<HTTP.Response> POST(string url, HTTP.Request request)
        {
            HTTP.Response response = await this.REST(url, HTTP.RESTMethod.POST, request);
            return response;
        }

        public override async Task<HTTP.Response> DELETE(string url, HTTP.Request request = null)
        {
            HTTP.Response response = await this.REST(url, HTTP.RESTMethod.DELETE, request);
            return response;
        }

        /// <summary>
        /// The header is sent with every later request from this client, alongside the per-request
        /// headers added in prilalioToNetRequest.
        /// </summary>
        public override void AddDefaultHeader(string name, string value)
        {
            client.DefaultRequestHeaders.Add(name, value);
        }

        public override void ClearDefaultHeaders()
        {
            // Removes every default header, so later requests carry only their own headers.
            client.DefaultRequestHeaders.Clear();
        }
    } // class
} // namespace
