/*
 * Turns an HTTP response into a Result. The constructor decodes the body as UTF-8 and parses it
 * once into a _defaultHTTPBody type. IsSuccess judges the status code and the body's result field,
 * and GetResultObject builds a Result with the success flag, request ID and an Error. The
 * non-generic class is shorthand for the default body type.
 */
using System;
using System.Text;
using TinyJson;

namespace PRILALIO
{
    public static partial class SDK
    {
        private class _PRILALIOResponseParser : _PRILALIOResponseParser<_defaultHTTPBody>
        {
            public _PRILALIOResponseParser(InternalContext internalContext, Network.HTTP.Response response) : base(internalContext, response)
            {
            }
        }

        private class _PRILALIOResponseParser<T> where T : _defaultHTTPBody
        {
            /// <summary>
            /// Set only when parsing throws one of the two caught exceptions. It forces Success to
            /// false and selects the MalformedJSON error.
            /// </summary>
            bool malformedJSON = false;

            private Network.HTTP.Response httpResponse;
            private T responseBody;
            private InternalContext internalContext;

            public _PRILALIOResponseParser(InternalContext internalContext, Network.HTTP.Response response)
            {
                this.internalContext = internalContext;
                this.httpResponse = response;
                if (response != null)
                {
                    try
                    {
                        var body = this.httpResponse.Body != null ? System.Text.Encoding.UTF8.GetString(this.httpResponse.Body) : String.Empty;
                        // An empty or whitespace body is not treated as an error here; it leaves
                        // responseBody null, which IsSuccess accepts only for status 204 or 205.
                        if (string.IsNullOrWhiteSpace(body))
                        {
                            this.responseBody = null;
                            return;
                        }
                        this.responseBody = JSONParser.FromJson<T>(body);
                    }
                    catch (NullReferenceException)
                    {
                        this.responseBody = null;
                        malformedJSON = true;
                        internalContext.Log("Could not parse HTTP response to default Result", LogLevel.L3_Error);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        this.responseBody = null;
                        malformedJSON = true;
                        internalContext.Log("Possible malformed JSON", LogLevel.L3_Error);
                    }
                }
            }

            /// <summary>
            /// Success needs a 2xx status plus either a body whose result is exactly "OK" or no
            /// body with status 204 or 205. For example, 200 with result "ok" fails, and so does
            /// 200 with an empty body.
            /// </summary>
            public bool IsSuccess()
            {
                if (this.httpResponse == null)
                    return false;
                if (this.httpResponse.StatusCode < 200 || this.httpResponse.StatusCode > 299)
                    return false;
                if (this.responseBody == null)
                {
                    if (this.httpResponse.StatusCode == 204 || this.httpResponse.StatusCode == 205)
                        return true;
                    return false;
                }
                if (this.responseBody.result == null || this.responseBody.result != "OK")
                    return false;
                return true;
            }

            public T ParseResponse()
            {
                return this.responseBody;
            }

            public Result GetResultObject()
            {
                return this.GetResultObject<Result>();
            }

            public U GetResultObject<U>() where U : Result
            {
                // Activator.CreateInstance requires U to have a public parameterless constructor.
                U toReturn = Activator.CreateInstance<U>();
                toReturn.Success = malformedJSON ? false : this.IsSuccess();
                if (this.responseBody != null)
                {
                    if (this.responseBody.requestId != null)
                        toReturn.RequestID = this.responseBody.requestId;
                }
                if (!toReturn.Success)
                {
                    Error error = null;
                    // The raw body text is attached to every error so it can still be inspected
                    // when parsing failed.
                    var body = this.httpResponse?.Body != null ? System.Text.Encoding.UTF8.GetString(this.httpResponse.Body) : String.Empty;
                    // Three error shapes are checked in order. With no parsed body or a message
                    // field, the raw body is used; a body with no error object maps the flat
                    // errorCode and errorMessage fields; otherwise the nested error object is
                    // used.
                    if (this.responseBody == null || this.responseBody.message != null)
                    {
                        if (malformedJSON)
                            error = new Error(Error.InvalidNetworkResponse.MalformedJSON, String.Empty, body);
                        else
                            error = new Error(body);
                    }
                    else if (this.responseBody.error == null)
                    {
                        Enum errorCode = OldErrorToNewErrorTransformer.Transform(this.responseBody.errorCode, this.responseBody.errorMessage);
                        // When both are present, details takes precedence over errorMessage as the
                        // error text.
                        error = new Error(errorCode, this.responseBody.details ?? this.responseBody.errorMessage, body);
                    }
                    else
                    {
                        // Dashes are stripped before the values reach Error, so "invalid-request"
                        // becomes "invalidrequest".
                        string category = this.responseBody.error.category.Replace("-", String.Empty);
                        string subcategory = this.responseBody.error.subCategory.Replace("-", String.Empty);
                        error = new Error(category, subcategory,this.responseBody.error.details, body);
                    }
                    toReturn.Error = error;
                }

                return toReturn;
            }
        }
    }
}
