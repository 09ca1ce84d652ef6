/*
 * Core plumbing for a client library, kept in a static partial class that other files extend.
 * Context.Create builds one InternalContext and hands it to the Account, Legal, Profile and
 * Telemetry managers, and may start telemetry. Requests go through a fluent _RequestBuilder: it is
 * created with that InternalContext, given method, path, query pairs, headers, credentials and
 * body by chained calls, and Send then adds the Content-Type header and passes the URL, method and
 * request to the context's HTTP.REST. Config objects are merged field by field, ignoring nulls.
 * Legacy error code and message pairs map to structured enums, from which Error objects take their
 * category and subcategory.
 */
namespace PRILALIO
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using TinyJson;

    using System.Globalization;
    using System.IO;

    public static partial class SDK
    {
        /// <summary>
        /// Cached no-op continuation, created lazily on the first Forget call and reused after
        /// that.
        /// </summary>
        private static Action<Task> _preventUnobservedTaskExceptions;

        /// <summary>
        /// Fire-and-forget extension. The OnlyOnFaulted continuation reads the faulted task's
        /// exception, so the exception counts as observed and is not raised later as an unobserved
        /// task exception. The continuation is canceled when the task does not fault.
        /// </summary>
        public static void Forget(this Task task)
        {
            // The lazy set is not locked. Two threads may each build a delegate, but both are
            // no-ops, so either one works.
            if (_preventUnobservedTaskExceptions == null) {
                _preventUnobservedTaskExceptions = t => { };
            }

            task.ContinueWith(
                _preventUnobservedTaskExceptions,
                TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// Shared random source, used by SetTransactionID when no ID is supplied.
        /// </summary>
        private static System.Random random = new System.Random();
        /// <summary>
        /// Each thread has its own copy, starting as null, so requests built on different threads
        /// do not share a transaction ID.
        /// </summary>
        [ThreadStatic]
        private static string CurrentTransactionID = null;
        /// <summary>
        /// Invariant culture, so formatting and parsing do not depend on the user's locale.
        /// </summary>
        private static CultureInfo Culture = CultureInfo.InvariantCulture;
        
        /// <summary>
        /// With null, the ID is a random non-negative int in uppercase hex with no padding. For
        /// example, 255 becomes "FF", and the largest value Next can return becomes "7FFFFFFE". Any
        /// other value is stored unchanged for the current thread only.
        /// </summary>
        private static void SetTransactionID(string id = null)
        {
            if (id ==  null)
            {
                SDK.CurrentTransactionID = SDK.random.Next().ToString("X");
            }
            else
            {
                SDK.CurrentTransactionID = id;
            }
        }

        /// <summary>
        /// ToByteArray gives 16 bytes. BitConverter writes them as uppercase hex pairs joined by
        /// dashes, and removing the dashes leaves 32 characters. The byte order follows
        /// ToByteArray, so the first three groups are not in the same order as Guid.ToString("N").
        /// </summary>
        private static string GenerateUUID()
        {
            return System.BitConverter.ToString(System.Guid.NewGuid().ToByteArray()).Replace("-", string.Empty);
        }

        /// <summary>
        /// Turns a base Result into the derived type T by creating a fresh T and copying only
        /// Error, RequestID and Success. Any other fields of T keep their defaults. Activator needs
        /// T to have a public parameterless constructor, or it throws.
        /// </summary>
        private static T CastResult<T>(SDK.Result result) where T: SDK.Result
        {
            T tResult = System.Activator.CreateInstance<T>();
            tResult.Error = result.Error;
            tResult.RequestID = result.RequestID;
            tResult.Success = result.Success;
            return tResult;
        }

        /// <summary>
        /// Exact, case-sensitive match. "True", "yes", "0" and null all give false.
        /// </summary>
        private static bool ParseBool(string input)
        {
            return input == "true" || input == "1";
        }

        /// <summary>
        /// Maps a platform enum to its wire string. Any value not listed here gives an empty string
        /// rather than an exception.
        /// </summary>
        private static string GetPlatform(SDK.Platform plat)
        {
            if (plat == SDK.Platform.Windows) { return "windows"; }
            if (plat == SDK.Platform.Linux) { return "linux"; }
            if (plat == SDK.Platform.MacOS) { return "osx"; }
            if (plat == SDK.Platform.iPhoneOS_Handheld) { return "ios_handheld"; }
            if (plat == SDK.Platform.iPhoneOS_Tablet) { return "ios_tablet"; }
            if (plat == SDK.Platform.Android_Handheld) { return "android_handheld"; }
            if (plat == SDK.Platform.Android_Tablet) { return "android_tablet"; }
            if (plat == SDK.Platform.Others_Handheld) { return "others_handheld"; }
            if (plat == SDK.Platform.Others_Tablet) { return "others_tablet"; }
            if (plat == SDK.Platform.Playstation) { return "ps"; }
            if (plat == SDK.Platform.Xbox) { return "xbox"; }
            if (plat == SDK.Platform.Switch) { return "switch"; }
            return string.Empty;
        }

        /// <summary>
        /// Converts error code and message pairs from the older backend format into the nested
        /// Error enums.
        /// </summary>
        private class OldErrorToNewErrorTransformer
        {
            /// <summary>
            /// Message prefixes whose tails vary, such as names or IDs. Transform tries them in
            /// list order and uses the first match.
            /// </summary>
            private static List<string> WildCardTransform = new List<string> {
                "found no account connected to",
                "Document ",
                "Invalid language, must be ISO 639-1:",
                "missing field",
                "Invalid name:",
            };
            /// <summary>
            /// Keys are (code, message) tuples, which compare by value and case-sensitively. An
            /// empty message is the code-only fallback, and a message ending in "*" is the
            /// normalized form that Transform makes from a wildcard prefix. Every key must be
            /// unique, because a repeated key makes the collection initializer throw when the type
            /// initializes.
            /// </summary>
            private static Dictionary<Tuple<string, string>, Enum> TransformMap= new Dictionary<Tuple<string, string>, Enum>{
                { new Tuple<string, string>("not-authorized"                        , string.Empty                    ), Error.NotAuthorized.ForbiddenAccess },
		        { new Tuple<string, string>("not-authorized"                        , "Not authorized"                ), Error.NotAuthorized.ForbiddenAccess },
                { new Tuple<string, string>("not-authorized"                        , "Unauthorized"                  ), Error.NotAuthorized.ForbiddenAccess },
                { new Tuple<string, string>("not-authorized"                        , "Expired session token."        ), Error.NotAuthorized.ExpiredSessionToken },
                { new Tuple<string, string>("not-authorized"                        , "Expired refresh token."        ), Error.NotAuthorized.ExpiredRefreshToken },
		        { new Tuple<string, string>("not-authorized"                        , "No existing account"           ), Error.NotFound.NoAccount                },
                { new Tuple<string, string>("not-authorized"                        , "found no account connected to*"), Error.NotFound.NoAccount                },
                { new Tuple<string, string>("not-authorized"                        , "User is not authorized to access this resource" ), Error.NotAuthorized.ForbiddenAccess},
                { new Tuple<string, string>("forbidden-task-query"                  , "Forbidden task query"          ), Error.NotAuthorized.ForbiddenAccess },
                { new Tuple<string, string>("bad-password-length"                   , string.Empty                    ), Error.InvalidInput.InvalidLength    },
                { new Tuple<string, string>("parse-failure"                         , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("invalid-email"                         , string.Empty                    ), Error.BadUserInput.InvalidEmail     },
                { new Tuple<string, string>("not-found"                             , "Merge-task-not-found"          ), Error.NotFound.NoMergeTask          },
                { new Tuple<string, string>("not-found"                             , "Could not find document"       ), Error.NotFound.NoDocument           },
                { new Tuple<string, string>("not-found"                             , "No matching document"          ), Error.NotFound.NoDocument           },
                { new Tuple<string, string>("account-exists"                        , string.Empty                    ), Error.DuplicateEntry.AccountExists  },
                { new Tuple<string, string>("dynamodb-failure"                      , string.Empty                    ), Error.InternalError.DBError         },
                { new Tuple<string, string>("unsupported-account-details-keys"      , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("missing-required-account-details-keys" , string.Empty                    ), Error.InvalidInput.MissingParameter },
                { new Tuple<string, string>("invalid-country-code"                  , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("invalid-language-code"                 , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("invalid-script-code"                   , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("invalid-ISO-8601-format"               , string.Empty                    ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("invalid-input-length"                  , string.Empty                    ), Error.InvalidInput.InvalidLength    },
                { new Tuple<string, string>("ua"                                    , string.Empty                    ), Error.BadUserInput.UA               },
                { new Tuple<string, string>("third-party-exception"                 , string.Empty                    ), Error.InternalError.ThirdPartyException},
                { new Tuple<string, string>("duplicate-entry"                       , "Document *"                    ), Error.DuplicateEntry.DocumentExists },
                { new Tuple<string, string>("shadow-account-not-qualified"          , string.Empty                    ), Error.NotAuthorized.SessionTooLowTrustLevel },
                { new Tuple<string, string>("write-error"                           , "Merge Error"                   ), Error.InternalError.InternalError   },
                { new Tuple<string, string>("session-does-not-exist"                , "there was no session found for the supplied input"), Error.NotFound.NoAccount },
                { new Tuple<string, string>("internal-error"                        , string.Empty                    ), Error.InternalError.InternalError   },
                { new Tuple<string, string>("bad-input"                             , "Authorization header is not found"                               ), Error.InvalidInput.AuthMissing      },
		        { new Tuple<string, string>("bad-input"                             , "Could not parse Authorization header => something wrong with session header"), Error.InvalidInput.AuthMissing },
		        { new Tuple<string, string>("bad-input"                             , "Could not parse credentials from body"                           ), Error.InvalidInput.AuthMissing      },
                { new Tuple<string, string>("bad-input"                             , "Invalid language, must be ISO 639-1:*"                           ), Error.InvalidInput.InvalidFormat    },
                { new Tuple<string, string>("bad-input"                             , "Missing required query parameters"                               ), Error.InvalidInput.MissingParameter },
                { new Tuple<string, string>("bad-input"                             , "missing field*"                                                  ), Error.InvalidInput.AuthMissing      },
                { new Tuple<string, string>("bad-input"                             , "Shadow account has already been merged with the full account."), Error.DuplicateEntry.ShadowAlreadyMerged},
		        { new Tuple<string, string>("bad-input"                             , "Missing part or whole of shadow credentials object in body"      ), Error.InvalidInput.AuthMissing      },
		        { new Tuple<string, string>("bad-input"                             , "Missing document type"                                           ), Error.InvalidInput.MissingParameter },
		        { new Tuple<string, string>("bad-input"                             , "Invalid name:*"                                                  ), Error.InvalidInput.InvalidFormat    },
		        { new Tuple<string, string>("bad-input"                             , "Invalid header"                                                  ), Error.InvalidInput.InvalidHeader    },
                { new Tuple<string, string>("bad-input"                             , "User already registered"                                         ), Error.DuplicateEntry.AccountExists  },
                { new Tuple<string, string>("bad-input"                             , "Missing email"                                                   ), Error.InvalidInput.MissingParameter },
                { new Tuple<string, string>("bad-input"                             , "Email is not valid"                                              ), Error.BadUserInput.InvalidEmail     },
                { new Tuple<string, string>("bad-input"                             , "Missing password"                                                ), Error.InvalidInput.MissingParameter },
                { new Tuple<string, string>("profile-does-not-exists"               , "profile username does not exist in table"                        ), Error.NotFound.NoProfile             },
            };

            /// <summary>
            /// Maps a legacy error code plus message to a structured error enum. Messages that
            /// begin with a wildcard prefix are first rewritten to that prefix plus "*", so
            /// "missing field email" becomes "missing field*" and matches the starred key. The
            /// lookup first tries the exact (code, message) pair, then (code, empty string), and
            /// otherwise returns BaseCategory.Undefined.
            /// Comparison is ordinal on case, so a message with different casing will not match.
            /// </summary>
            public static Enum Transform(string errorCode, string errorMessage)
            {
                // Example: "Document 42 already exists" starts with "Document ", so it becomes
                // "Document *" and with code "duplicate-entry" maps to DocumentExists. A null
                // message skips this step and can only match the code-only entry.
                foreach(string s in OldErrorToNewErrorTransformer.WildCardTransform) {
                    if (errorMessage != null && errorMessage.StartsWith(s)) {
                        errorMessage = s + "*";
                        break;
                    };
                }

                // 1. Try finding with errorCode and errorMessage to find specific mapping.
                var lookup = new Tuple<string, string>(errorCode, errorMessage);
                // Example: ("not-authorized", "Expired session token.") matches exactly and
                // returns ExpiredSessionToken.
                if (OldErrorToNewErrorTransformer.TransformMap.ContainsKey(lookup)) return OldErrorToNewErrorTransformer.TransformMap[lookup];

                // 2. Try again with lookup just errorCode
                lookup = new Tuple<string, string>(errorCode, string.Empty);
                // Example: ("not-authorized", "some new text") has no exact entry, so it falls
                // back to ("not-authorized", "") and returns ForbiddenAccess.
                if (OldErrorToNewErrorTransformer.TransformMap.ContainsKey(lookup)) return OldErrorToNewErrorTransformer.TransformMap[lookup];

                // Reached when neither lookup matches, for instance with code "bad-input" and an
                // unlisted message, since "bad-input" has no code-only entry.
                return SDK.Error.BaseCategory.Undefined;
            }
        }

        /// <summary>
        /// Nullable and reference fields use null to mean "not set", which lets SetIfNotNull lay a
        /// partial config over an existing one.
        /// </summary>
        public class Config
        {
            public SDK.BackendEnvironment? Environment;
            public string GameVersion;
            public string Universe;
            public string UniverseID;
            public PRILALIO.SDK.LogLevel? LogLevel;
            public PRILALIO.SDK.Logger Logger;
            public string DiskIORoot;
            public PRILALIO.SDK.IDiskIO DiskIOHandler;
            public ISO.Language? Language;
            public Dictionary<string, string> DefaultHeaders;
            public ShadowConfig Shadow;
            public bool? StandardTelemetryEnabled;       
            /// <summary>
            /// Shadow starts non-null so that SetIfNotNull can merge into it without a null check.
            /// </summary>
            public Config() {
                this.Shadow = new ShadowConfig();
            }
            /// <summary>
            /// Copies each non-null field of cfg over this one and leaves the rest unchanged.
            /// DefaultHeaders is replaced as a whole dictionary, not merged key by key. Shadow is
            /// merged field by field through ShadowConfig.SetIfNotNull.
            /// </summary>
            public void SetIfNotNull(SDK.Config cfg) {
                if(cfg.Environment != null)         this.Environment   = cfg.Environment;
                if(cfg.GameVersion != null)         this.GameVersion   = cfg.GameVersion;
                if(cfg.Universe    != null)         this.Universe      = cfg.Universe;
                if(cfg.UniverseID  != null)         this.UniverseID    = cfg.UniverseID;
                if(cfg.LogLevel    != null)         this.LogLevel      = cfg.LogLevel;
                if(cfg.Logger      != null)         this.Logger        = cfg.Logger;
                if(cfg.DiskIORoot  != null)         this.DiskIORoot    = cfg.DiskIORoot;
                if(cfg.DiskIOHandler != null)       this.DiskIOHandler = cfg.DiskIOHandler;
                if(cfg.Language    != null)         this.Language      = cfg.Language;
                if(cfg.DefaultHeaders != null)      this.DefaultHeaders= cfg.DefaultHeaders;
                if(cfg.StandardTelemetryEnabled != null)  this.StandardTelemetryEnabled= cfg.StandardTelemetryEnabled;
                this.Shadow.SetIfNotNull(cfg.Shadow);
            }
            /// <summary>
            /// Shadow-account settings. Its Credential is used by the request builder when a call
            /// supplies an incomplete shadow credential.
            /// </summary>
            public class ShadowConfig {
                public bool? Enabled;
                public SDK.Credential.Shadow Credential;
                public bool? AutoCreate;
                public bool? AutoMerge;
                public ShadowConfig() {}
                /// <summary>
                /// Same overlay rule as Config: a null field in scfg keeps the current value.
                /// </summary>
                public void SetIfNotNull(ShadowConfig scfg) {
                    this.Enabled    = scfg.Enabled == null    ? this.Enabled   : scfg.Enabled;
                    this.Credential = scfg.Credential == null ? this.Credential: scfg.Credential;
                    this.AutoCreate = scfg.AutoCreate == null ? this.AutoCreate : scfg.AutoCreate;
                    this.AutoMerge  = scfg.AutoMerge == null  ? this.AutoMerge : scfg.AutoMerge;
                }
            }
        }

        /// <summary>
        /// Public entry point. It owns the InternalContext and exposes the managers built on it.
        /// </summary>
        public class Context
        {
            /// <summary>
            /// One shared InternalContext per Context. The managers and every request builder read
            /// configuration, session and namespace from it.
            /// </summary>
            private PRILALIO.SDK.InternalContext InternalContext;

            #region Managers

            public PRILALIO.SDK.Account Account      { get; private set; }
            public PRILALIO.SDK.Legal Legal          { get; private set; }
            public PRILALIO.SDK.Profile Profile      { get; private set; }
            public PRILALIO.SDK.Telemetry Telemetry  { get; private set; }

            #endregion

            #region Factory
            /// <summary>
            /// A null config becomes a new empty Config, so every setting starts unset. startType
            /// is only used when standard telemetry is enabled.
            /// </summary>
            public static Context Create(SDK.Platform platform,
                                         string @namespace,
                                         SDK.Config config = null,
                                         SDK.Telemetry.StartType startType = SDK.Telemetry.StartType.Cold)
            {
                var ctx = new Context(platform, @namespace, config == null ? new Config() : config, startType);
                return ctx;
            }

            private Context(SDK.Platform platform,
                            string @namespace,
                            SDK.Config config,
                            SDK.Telemetry.StartType startType)
            {
                // The InternalContext is built first because each manager's constructor takes it.
                // It also receives this Context.
                this.InternalContext = new PRILALIO.SDK.InternalContext(this, platform, @namespace, config);
                this.Account = new PRILALIO.SDK.Account(InternalContext);
                this.Legal = new PRILALIO.SDK.Legal(InternalContext);
                this.Profile = new PRILALIO.SDK.Profile(InternalContext);
                this.Telemetry = new PRILALIO.SDK.Telemetry(InternalContext);
                // Equals(true) on a bool? is false for both null and false, so telemetry starts
                // only when the flag is explicitly true. The flag is read from the config held by
                // the internal context.
                if(this.InternalContext.Config.StandardTelemetryEnabled.Equals(true)) {
                    // Begin Internal Standard Telemetry
                    SDK.Forget(this.Telemetry.Start(startType));
                    // End Internal Standard Telemetry
                }
            }
            #endregion

            #region Basic APIs
            /// <summary>
            /// Passes the partial config to the internal context. Merge rules depend on that
            /// method.
            /// </summary>
            public void UpdateConfig(SDK.Config cfg)
            {
                this.InternalContext.UpdateConfig(cfg);
            }

            /// <summary>
            /// Sends the message to the internal context's logging, at debug level unless another
            /// level is given.
            /// </summary>
            public void Log(string msg, SDK.LogLevel logLevel = SDK.LogLevel.L1_Debug)
            {
                this.InternalContext.Log(msg, logLevel);
            }
            #endregion

            /// <summary>
            /// When standard telemetry is explicitly enabled, it waits at most 2000 ms for the exit
            /// event. Wait(int) returns false on timeout without canceling the task, and it throws
            /// AggregateException if the task faults. Otherwise the method does nothing.
            /// </summary>
            public void Shutdown(Telemetry.ExitType exitType) {
                if(this.InternalContext.Config.StandardTelemetryEnabled.Equals(true)) {
                    // Begin Internal Standard Telemetry
                    this.Telemetry.Exit(exitType).Wait(2000);
                    // End Internal Standard Telemetry
                }
            }

        }

        /******************************************************************/
        // Credentials - used in requests that require them
        /******************************************************************/
        public abstract class Credential
        {
            /// <summary>
            /// Protected, so only the nested credential types can be created.
            /// </summary>
            protected  Credential() { }
            /// <summary>
            /// Email and password. The builder hashes the password before sending it.
            /// </summary>
            public class EmailAndPassword : Credential
            {
                public EmailAndPassword(string email, string password)
                {
                    this.Email = email;
                    this.Password = password;
                }
                public string Email { get; set; }
                public string Password { get; set; }
            }
            public class RefreshToken : Credential
            {
                /// <summary>
                /// When this is null or empty, the builder uses the stored player session's refresh
                /// token instead.
                /// </summary>
                public string Refresh;
                public RefreshToken() { }
                public RefreshToken(string refreshToken)
                {
                    this.Refresh = refreshToken;
                }
            }
            public class SessionToken : Credential
            { 
                /// <summary>
                /// When this is null or empty, the builder uses the stored player session's token
                /// instead. The parameterless form is how SetAuthHeader() asks for the stored
                /// session.
                /// </summary>
                public string Session;
                public SessionToken() { }
                public SessionToken(string sessionToken)
                {
                    this.Session = sessionToken;
                }
            }
            public class Shadow : Credential
            { 
                /// <summary>
                /// Both DeviceID and IDType must be non-empty for this credential to be used
                /// directly. Otherwise _GetShadowString falls back to config or machine values.
                /// </summary>
                public string DeviceID;
                public string IDType;
                public Shadow() { }
                public Shadow (string deviceID, string idType)
                {
                    this.DeviceID = deviceID;
                    this.IDType = idType;
                }
            }
        }

        /******************************************************************/
        // Request Builder
        /******************************************************************/
        private class _RequestBuilder
        {
            #region Helper Classes
            /// <summary>
            /// Serializes to a JSON object with a "hawk" member holding the email and password
            /// hash.
            /// </summary>
            private class _hawkAuth
            {
                public class _hawk
                {
                    public string email;
                    /// <summary>
                    /// The key name describes the value: the hex SHA-256 digest of the password
                    /// followed by the salt, computed in SetAuthHeader(EmailAndPassword).
                    /// </summary>
                    [DataMember(Name = "sha256(password+salt)")]
                    public string hash;
                }
                public _hawk hawk;
                public _hawkAuth (string email, string hash)
                {
                    this.hawk = new _hawk();
                    this.hawk.email = email;
                    this.hawk.hash = hash;
                }
            }
            /// <summary>
            /// Serializes to a JSON object with a "renewal" member holding the refresh token.
            /// </summary>
            private class _renewalAuth
            {
                public class _renewal
                {
                    public string token;
                }
                public _renewal renewal;
                public _renewalAuth(string token)
                {
                    this.renewal = new _renewal();
                    this.renewal.token = token;
                }
            }
            /// <summary>
            /// Serializes to a JSON object with a "session" member holding the session token.
            /// </summary>
            private class _sessionAuth
            {
                public class _session
                {
                    public string token;
                }
                public _session session;
                public _sessionAuth(string token)
                {
                    this.session = new _session();
                    this.session.token = token;
                }
            }
            /// <summary>
            /// Serializes to a JSON object with a "shadow" member holding device ID, ID type and
            /// namespace.
            /// </summary>
            private class _shadowAuth
            {
                public class _shadow
                {
                    public string device_id;
                    public string id_type;
                    public string @namespace;
                }
                public _shadow shadow;
                public _shadowAuth(string device_id, string id_type, string @namespace)
                {
                    this.shadow = new _shadow();
                    this.shadow.device_id = device_id;
                    this.shadow.id_type = id_type;
                    this.shadow.@namespace = @namespace;
                }
            }
            /// <summary>
            /// One query-string pair, kept in insertion order for GetURL.
            /// </summary>
            private class _kv
            {
                public string key;
                public string value;
                public _kv (string k, string v) { this.key = k; this.value = v; }
            }
            #endregion
            /// <summary>
            /// Send adds a Content-Type header only when this is not Undefined. SetBody(object)
            /// sets it to JSON if it is still Undefined.
            /// </summary>
            PRILALIO.Network.HTTP.ContentType contentType;
            PRILALIO.SDK.InternalContext internalContext;
            PRILALIO.Network.HTTP.RESTMethod method;
            PRILALIO.Network.HTTP.Request request;
            /// <summary>
            /// Picks which hostname GetURL asks the internal context for.
            /// </summary>
            PRILALIO.SDK.HostType hostType;
            /// <summary>
            /// Null until SetPath or AddToPath runs. If it stays null or empty, GetURL returns the
            /// bare hostname.
            /// </summary>
            string path;
            /// <summary>
            /// Query pairs, emitted in the order they were added.
            /// </summary>
            List<_kv> pathParameters;
            //***** Init *****//
            public _RequestBuilder(PRILALIO.SDK.InternalContext context)
            {
                // Each builder has a fresh request and starts on the default host type, with no
                // query pairs.
                this.internalContext = context;
                this.request = new PRILALIO.Network.HTTP.Request();
                this.hostType = PRILALIO.SDK.HostType.Default;
                this.pathParameters = new List<_kv>();
            }

            #region Auth

            /// <summary>
            /// Hashes the UTF-8 bytes of password plus salt with SHA-256. The 32-byte digest
            /// becomes 64 lowercase hex characters, which go into the hawk JSON placed in the
            /// Authorization header.
            /// </summary>
            public _RequestBuilder SetAuthHeader (SDK.Credential.EmailAndPassword credential)
            {
                var sha256 = SHA256.Create();
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(credential.Password + "<PASSWORD_SALT>"));
                var sb = new StringBuilder();
                foreach (var b in bytes)
                {
                    sb.Append(b.ToString("x2"));
                }
                return SetAuthHeader(new _hawkAuth(credential.Email, sb.ToString()).ToJson());
            }
            /// <summary>
            /// An empty Refresh falls back to the refresh token in internalContext.Player.Session.
            /// </summary>
            public _RequestBuilder SetAuthHeader(SDK.Credential.RefreshToken credential)
            {
                if(string.IsNullOrEmpty(credential.Refresh))
                    return SetAuthHeader(new _renewalAuth(internalContext.Player.Session.RefreshToken).ToJson());
                else 
                    return SetAuthHeader(new _renewalAuth(credential.Refresh).ToJson());
            }
            /// <summary>
            /// An empty Session falls back to the session token in internalContext.Player.Session.
            /// </summary>
            public _RequestBuilder SetAuthHeader(SDK.Credential.SessionToken credential) { 
                if(string.IsNullOrEmpty(credential.Session))
                    return SetAuthHeader(new _sessionAuth(internalContext.Player.Session.SessionToken).ToJson());
                else
                    return SetAuthHeader(new _sessionAuth(credential.Session).ToJson());
            }
            /// <summary>
            /// Puts the shadow JSON in the Authorization header. SetBody(Shadow) sends the same
            /// JSON as the body instead.
            /// </summary>
            public _RequestBuilder SetAuthHeader(SDK.Credential.Shadow credential) {
                return SetAuthHeader(_GetShadowString(credential));
            }

            /// <summary>
            /// Uses the string body overload, so the content type is not changed automatically.
            /// </summary>
            public _RequestBuilder SetBody(SDK.Credential.Shadow credential) {
                return SetBody(_GetShadowString(credential));
            }

            /// <summary>
            /// Choice order: first the given credential, when both of its fields are non-empty;
            /// then the config's shadow credential, whatever its contents; then MachineUID, or
            /// MachineGeneratedUID when MachineUID is null, paired with the platform. The namespace
            /// always comes from the internal context.
            /// </summary>
            private string _GetShadowString(SDK.Credential.Shadow credential) {
                var credentialFromConfig = internalContext.Config.Shadow.Credential;
                if(string.IsNullOrEmpty(credential.DeviceID) == false && string.IsNullOrEmpty(credential.IDType) == false)
                    return new _shadowAuth(credential.DeviceID, credential.IDType, internalContext.Namespace).ToJson();
                else if(credentialFromConfig != null)
                    return new _shadowAuth(credentialFromConfig.DeviceID, credentialFromConfig.IDType, internalContext.Namespace).ToJson();
                else
                    return new _shadowAuth(
                        internalContext.MachineUID ?? internalContext.MachineGeneratedUID ,
                        internalContext.GetPlatform(),
                        internalContext.Namespace
                    ).ToJson();
            }

            #endregion
            #region Path
            /// <summary>
            /// The method is stored and passed to HTTP.REST when Send runs.
            /// </summary>
            public _RequestBuilder SetRestMethod(PRILALIO.Network.HTTP.RESTMethod restMethod)
            {
                this.method = restMethod;
                return this;
            }
            /// <summary>
            /// Replaces the whole path, including anything added before.
            /// </summary>
            public _RequestBuilder SetPath(string path)
            {
                this.path = path;
                return this;
            }
            /// <summary>
            /// Only trailing slashes on the existing path are trimmed before one "/" is added. For
            /// example, "account/" plus "login" gives "account/login", while a pathPart beginning
            /// with "/" keeps that slash.
            /// </summary>
            public _RequestBuilder AddToPath(string pathPart)
            {
                if(this.path == null) {
                    this.path = pathPart;
                }
                else {
                    this.path = this.path.TrimEnd('/') + (char)'/' + pathPart;
                }
                return this;
            }
            /// <summary>
            /// Appends the context's namespace as the next path segment.
            /// </summary>
            public _RequestBuilder AddNamespaceToPath()
            {
                return this.AddToPath(internalContext.Namespace);
            }
            /// <summary>
            /// Key and value are appended to the URL exactly as given, so callers must pass values
            /// that are already URL-encoded.
            /// </summary>
            public _RequestBuilder AddParameterToPath(string key, string value)
            {
                pathParameters.Add(new _kv(key, value));
                return this;
            }
            #endregion
            #region Content
            public _RequestBuilder SetContentType(PRILALIO.Network.HTTP.ContentType type)
            {
                this.contentType = type;
                return this;
            }
            #endregion
            #region Auth

            /**
             * Add header with passed in key and value
             */
            public _RequestBuilder AddHeader(string key, string value)
            { 
                // Appends a header. A second header with the same key is added as well, not
                // replaced.
                this.request.Headers.Add(new PRILALIO.Network.HTTP.Header() {
                    Key = key,
                    Value = value,
                });
                return this;
            }

            /**
             * Authorization header used in requests for auth
             * Raw as no data is required in some specific cases
             */
            public _RequestBuilder SetAuthHeader(string auth)
            {
                // Every call adds another Authorization header, so setting auth twice leaves two
                // of them on the request.
                return this.AddHeader("Authorization", auth);
            }

            /**
             * Credential class type for auth uses
             * will handle conversion when available
             */
            public _RequestBuilder SetAuthHeader(SDK.Credential credential)
            {
                if (credential is SDK.Credential.EmailAndPassword) { return SetAuthHeader((SDK.Credential.EmailAndPassword)credential); }
                if (credential is SDK.Credential.RefreshToken) { return SetAuthHeader((SDK.Credential.RefreshToken)credential); }
                if (credential is SDK.Credential.SessionToken) { return SetAuthHeader((SDK.Credential.SessionToken)credential); }
                if (credential is SDK.Credential.Shadow) { return SetAuthHeader((SDK.Credential.Shadow)credential); }
                this.internalContext.Log("Unknown Credential type set in Auth header, did you forgot to add the type cast in PRILALIO.SDK._RequestBuilder.SetAuthHeader(Credential)", SDK.LogLevel.L1_Debug);
                return this;
            }
            
            /**
             * Use stored player session in order to set the Authorization header
             */
            public _RequestBuilder SetAuthHeader()
            {
                // An empty SessionToken makes the overload use the stored player session token.
                return SetAuthHeader(new SDK.Credential.SessionToken());
            }

            #endregion
            #region Body
            /**
             * String based body as provided
             */
            public _RequestBuilder SetBody(string body)
            {
                // Stored as is. The content type is left unchanged.
                this.request.SetBody(body);
                return this;
            }

            /**
             * Binary based body as provided
             */
            public _RequestBuilder SetBody(byte[] body)
            {
                // Raw bytes. The content type is left unchanged.
                this.request.SetBody(body);
                return this;
            }

            /**
             * Object based body will call serializer internally
             * use SDK.RequestBuilder.SetBody(string body) for string serialized or pre-serialized bodies 
             */
            public _RequestBuilder SetBody(object body)
            {
                // auto adds content json if not already specified.
                if(this.contentType == PRILALIO.Network.HTTP.ContentType.Undefined)
                    this.contentType = PRILALIO.Network.HTTP.ContentType.JSON;
                // Serialized with the TinyJson ToJson extension.
                this.request.SetBody(body.ToJson());
                return this;
            }

            /// <summary>
            /// Only Shadow credentials can go into a body. Any other type, or null, logs and leaves
            /// the body unchanged.
            /// </summary>
            public _RequestBuilder SetBody(SDK.Credential credential) { 
                if (credential is SDK.Credential.Shadow) { return SetBody((SDK.Credential.Shadow)credential); }
                this.internalContext.Log("Unknown Credential type set in Body, did you forgot to add the type cast in PRILALIO.SDK._RequestBuilder.SetBody(Credential)", SDK.LogLevel.L1_Debug);
                return this;
            }

            #endregion
            #region Host
            /**
             * set host type used for this request
             */
            public _RequestBuilder SetHostType(PRILALIO.SDK.HostType hostType)
            {
                // Affects only the hostname chosen in GetURL.
                this.hostType = hostType;
                return this;
            }
            #endregion
            #region Transaction
            public _RequestBuilder SetTransactionId(string id)
            {
                // Stored on the request itself, separate from the thread-static
                // CurrentTransactionID.
                this.request.TransactionID = id;
                return this;
            }
            #endregion
            /**
             * Grab the native request
             */
            public PRILALIO.Network.HTTP.Request GetRequest()
            {
                // Returns the same instance the builder keeps changing, so later builder calls
                // still affect it.
                return this.request;
            }

            /**
             * Grab the URL based on current configuration.
             */
            public string GetURL()
            {
                StringBuilder sb = new StringBuilder(); // Create in case we have parameters as well
                sb.Append(internalContext.GetHostname(this.hostType).TrimEnd('/'));
                if(this.path == null || this.path.Length == 0) return sb.ToString();
                sb.Append("/").Append(this.path.TrimStart('/'));
                for(var i = 0; i < pathParameters.Count; i++) {
                    if(i == 0) sb.Append("?");
                    else sb.Append("&");
                    _kv kv = pathParameters[i];
                    sb.Append(kv.key).Append("=").Append(kv.value);
                }
                return sb.ToString();
            }
            /// <summary>
            /// The Content-Type header is appended on every call, so sending the same builder twice
            /// adds it twice. The URL is computed at send time, from the current host type, path
            /// and pairs.
            /// </summary>
            public async Task<PRILALIO.Network.HTTP.Response> Send()
            {
                if(this.contentType != PRILALIO.Network.HTTP.ContentType.Undefined)
                    this.request.Headers.Add(new PRILALIO.Network.HTTP.Header() {
                        Key = "Content-Type",
                        Value = PRILALIO.Network.HTTP.GetContentTypeString(this.contentType)
                    });
                return await this.internalContext.HTTP.REST(GetURL(), this.method, this.request);
            }

        }

        /******************************************************************/
        // Error
        /******************************************************************/
        public partial class Error
        {
            /// <summary>
            /// Compares only the top-level Category. A null Error never equals a category, and !=
            /// is true for null.
            /// </summary>
            public static bool operator ==(SDK.Error a, SDK.Error.BaseCategory b) => !ReferenceEquals(a, null) && a.Category == b;
            public static bool operator !=(SDK.Error a, SDK.Error.BaseCategory b) => ReferenceEquals(a, null) || a.Category != b;
            public static bool operator ==(SDK.Error.BaseCategory a, SDK.Error b) => !ReferenceEquals(b, null) && b.Category == a;
            public static bool operator !=(SDK.Error.BaseCategory a, SDK.Error b) => ReferenceEquals(b, null) || b.Category != a;
            /// <summary>
            /// Matches when the subcategory has the same enum type and member name. Example: an
            /// Error built from Error.NotFound.NoDocument equals Error.NotFound.NoDocument but not
            /// Error.NotFound.NoAccount. A null enum matches only a null Error.
            /// </summary>
            public static bool operator ==(SDK.Error a, Enum b) => b == null ? ReferenceEquals(a, null) : !ReferenceEquals(a, null) && a.SubCategory.GetType() == b.GetType() && a.SubCategory.ToString() == b.ToString();

            /// <summary>
            /// For raw responses that could not be classified. Both levels are Undefined and
            /// Details is empty.
            /// </summary>
            internal Error(string raw)
            {
                this.Category = SDK.Error.BaseCategory.Undefined;
                this.SubCategory = SDK.Error.BaseCategory.Undefined;
                this.Details = string.Empty;
                this.Raw = raw;
            }
            /// <summary>
            /// The category comes from the enum's type name. Error.NotFound.NoDocument has type
            /// name "NotFound", which parses to BaseCategory.NotFound. Passing a BaseCategory
            /// value, such as Transform's Undefined result, resets everything to Undefined and
            /// drops details. A type name that is not a BaseCategory member makes Enum.Parse throw.
            /// </summary>
            internal Error(Enum subCategory, string details, string raw)
            {
                var categoryString = subCategory.GetType().Name;
                if(categoryString == "BaseCategory") {
                    this.Category = SDK.Error.BaseCategory.Undefined;
                    this.SubCategory = SDK.Error.BaseCategory.Undefined;
                    this.Details = string.Empty;
                    this.Raw = raw;
                } else {
                    this.Category = (SDK.Error.BaseCategory)System.Enum.Parse(typeof(SDK.Error.BaseCategory), categoryString, true);
                    this.SubCategory = subCategory;
                    this.Details = details;
                    this.Raw = raw;
                }
            }
            /// <summary>
            /// Builds an error from strings. The subcategory type is found by reflection as the
            /// nested type "PRILALIO.SDK+Error+&lt;Category&gt;". Type.GetType without an assembly
            /// name only finds it in the calling assembly or mscorlib. Any parse failure leaves the
            /// affected field Undefined instead of throwing.
            /// </summary>
            internal Error(string categoryString, string subCategoryString, string details, string raw)
            {
                try {
                    this.Category = (SDK.Error.BaseCategory)System.Enum.Parse(typeof(SDK.Error.BaseCategory), categoryString, true);
                    try {
                        // Nested types are named with "+". For example, category NotFound gives
                        // "PRILALIO.SDK+Error+NotFound".
                        var st = "PRILALIO.SDK+Error+" + this.Category.ToString();
                        this.SubCategory = (System.Enum)System.Enum.Parse(System.Type.GetType(st), subCategoryString, true);
                    } catch (Exception) {
                        // Also covers Type.GetType returning null, since Enum.Parse then throws on
                        // the null type.
                        this.SubCategory = SDK.Error.BaseCategory.Undefined;
                    } 
                } catch (Exception) {
                    // An unknown category also forces the subcategory to Undefined, whatever
                    // subCategoryString holds.
                    this.Category = SDK.Error.BaseCategory.Undefined;
                    this.SubCategory = SDK.Error.BaseCategory.Undefined;
                }
                // Details and raw text are kept even when parsing fails, unlike the Enum
                // constructor's BaseCategory branch.
                this.Details = details;
                this.Raw = raw;
            }
        }
    }
}
