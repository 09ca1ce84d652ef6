/*
 * JSON response body shape that TinyJson fills by field name. It carries both the flat
 * errorCode/errorMessage fields and the nested error object, and the parser handles either form.
 */
using System.IO.Compression;
using TinyJson;

namespace PRILALIO
{
    public static partial class SDK
    {
        private class _defaultHTTPBody
        {
            public class _Error
            {
                public string category;
                public string subCategory;
                public string details;
            }

            public string requestId;
            public string result;
            public string errorCode;
            public string errorMessage;

            public string details;
            public string message;

            public _Error error;
        }
    }
}
