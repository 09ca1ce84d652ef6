/*
 * Base class for SDK services. It keeps a service name for log messages and the contexts handed to
 * its constructor. castContext checks the context object: on null or the wrong type it logs a
 * fatal message and returns null. When the object is an InternalContext, it also stores it and
 * takes its Context. Log writes only once Context is set, so messages logged before a successful
 * castContext are dropped.
 */
using static PRILALIO.Network.HTTP;
using System.Net.Http;
using System.Xml.Serialization;
using UnityEngine;

namespace PRILALIO
{
    /// <summary>
    /// Main class for the SDK
    /// </summary>
    public static partial class SDK
    {
        #region Service Layer
        public abstract class Service
        {
            private SDK.InternalContext InternalContext;
            protected Context Context;
            protected string ServiceName;

            protected Service(string name)
            {
                ServiceName = name;
            }

            protected void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug) {
                if (this.Context != null) {
                    this.Context.Log(msg, logLevel);
                }
            }

            protected T castContext<T>(object context)
                where T : class {
                // Stays null on either failure, so a subclass assigning the return value gets null
                // rather than an exception.
                T t = null;
                if (context == null) {
                    string str = "Null value context given to {0} Service constructor";
                    this.Log(string.Format(str, this.ServiceName), SDK.LogLevel.L4_Fatal);
                } else if (!(context is T)) {
                    string str = "Invalid type given to {0} Service constructor. Expected {1}, got {2}";
                    this.Log(string.Format(str, this.ServiceName, typeof (T), 
                        context.GetType()), SDK.LogLevel.L4_Fatal);
                } else {
                    // This capture is keyed on the object's runtime type rather than on T, so
                    // Context is set whenever an InternalContext is passed.
                    if (context is InternalContext) {
                        this.InternalContext = (SDK.InternalContext) context;
                        this.Context = this.InternalContext.Context;
                    }
                    t = (T)context;
                }
                return t;
            }
        }
        #endregion
    }
}
