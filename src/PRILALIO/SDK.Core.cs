/*
 * Classifies SDK errors and maps them to caller-chosen values. It builds the internal context that
 * fills in config defaults, creates the HTTP and file helpers, works out the telemetry
 * identifiers, tracks the login session and formats log output. It also defines player and session
 * state, plus the Account service's result and wire types. The InternalContext constructor runs in
 * a fixed order: config defaults, then the HTTP and FileIO helpers, then the persisted and device
 * IDs, then the config hooks. That order lets the universe naming read identifiers that are
 * already set. UpdateConfig later reuses the same hooks, and every step mutates the one shared
 * Config object in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PRILALIO.Network;
using DateTime = System.DateTime;
using _JSON = Newtonsoft.Json.JsonConvert;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Debug = UnityEngine.Debug;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Error {
            /// <summary>
            /// Top-level error kinds; each of the enums that follow lists the finer reasons for the
            /// member of the same name.
            /// </summary>
            public enum BaseCategory {
                NotAuthorized,
                NotFound,
                BadUserInput,
                InvalidInput,
                DuplicateEntry,
                InternalError,
                InvalidState,
                InvalidNetworkResponse,
                Undefined
            }

            public enum NotAuthorized {
                ExpiredRefreshToken,
                ExpiredSessionToken,
                SessionTooLowTrustLevel,
                WrongPassword,
                RejectedByThirdParty,
                ForbiddenAccess,
                AutomaticLoginFailure
            }

            public enum NotFound {
                NoAccount,
                NoDocument,
                NoMergeTask,
                NoProfile
            }

            public enum InternalError {
                ThirdPartyException,
                DBError,
                FileIOError,
                InternalError
            }

            public enum BadUserInput {
                UA,
                InvalidEmail
            }

            public enum InvalidInput {
                MissingParameter,
                InvalidType,
                InvalidLength,
                InvalidFormat,
                AuthMissing,
                InvalidHeader
            }

            public enum DuplicateEntry {
                AccountExists,
                DocumentExists,
                ShadowAlreadyMerged,
                ComplexMerge
            }

            public enum InvalidState {
                TelemetryDisabled
            }

            public enum InvalidNetworkResponse {
                MalformedJSON
            }

            public BaseCategory Category { get; private set; }

            /// <summary>
            /// Typed as System.Enum so it can hold a value from any of the nested reason enums;
            /// comparisons and mapper lookups rely on its runtime enum type.
            /// </summary>
            public System.Enum SubCategory { get; private set; }

            public string Details { get; private set; }
            public string Raw { get; private set; }

            /// <summary>
            /// The opposite of ==: an enum of another type counts as different.
            /// </summary>
            public static bool operator != (Error a, System.Enum b) {
                return !(a == b);
            }

            /// <summary>
            /// Matches only when the enum has the same runtime type as SubCategory and the same
            /// name, so NotFound.NoProfile equals an error whose SubCategory is NotFound.NoProfile,
            /// while BaseCategory.NotFound does not, because Category is never consulted here. A
            /// null enum matches only a null error.
            /// </summary>
            public static bool operator == (System.Enum a, Error b) {
                if(a == null)
                    return object.ReferenceEquals(b, null);

                return !object.ReferenceEquals(b, null) && b.SubCategory.GetType() == a.GetType() && b.SubCategory.ToString() == a.ToString();
            }

            public static bool operator != (System.Enum a, Error b) {
                return !(a == b);
            }

            public override bool Equals(object obj) {
                // Casting to object turns this into a reference comparison, so Equals is true only
                // for the very same Error instance.
                return (object)this == obj;
            }

            public override int GetHashCode() {
                // Built from the names of both Category and SubCategory, so errors with the same
                // pair of names hash alike.
                return (Category.ToString() + SubCategory.ToString()).GetHashCode();
            }
        }

        /// <summary>
        /// Resolves an error to a caller-chosen value, letting a mapping for a specific reason
        /// override a broader mapping for its whole category.
        /// </summary>
        public class ErrorMapper<T> {
            /// <summary>
            /// Boxed enum keys compare by both enum type and value, so BaseCategory.NotFound and a
            /// NotFound reason are separate keys even where names overlap.
            /// </summary>
            private Dictionary<System.Enum, T> categoryMapper = new Dictionary<System.Enum, T>();

            public ErrorMapper() {}

            public void AddMapping(Error.BaseCategory categoryKey, T value) {
                // Dictionary.Add throws on a key that is already present, so each category or
                // reason can be mapped once per mapper.
                this.categoryMapper.Add(categoryKey, value);
            }

            /// <summary>
            /// Shares the dictionary with the category overload; any enum value can be a key, not
            /// only the nested reason enums.
            /// </summary>
            public void AddMapping(System.Enum subCategorykey, T value) {
                this.categoryMapper.Add(subCategorykey, value);
            }

            /// <summary>
            /// Tries SubCategory first, then Category, then returns default(T). With
            /// BaseCategory.NotFound mapped to "A" and NotFound.NoProfile mapped to "B", a
            /// NoProfile error yields "B", a NoDocument error yields "A", and an InvalidState error
            /// yields default.
            /// </summary>
            public T this[Error key] {
                get {
                    if(this.categoryMapper.ContainsKey(key.SubCategory))
                        return this.categoryMapper[key.SubCategory];

                    if(this.categoryMapper.ContainsKey(key.Category))
                        return this.categoryMapper[key.Category];

                    return default(T);
                }
            }

            public T this[System.Enum key] {
                get {
                    // Looks up a single enum directly without any fallback; a reason that has no
                    // mapping of its own does not fall back to its category here.
                    if(key is Error.BaseCategory) {
                        if(this.categoryMapper.ContainsKey((Error.BaseCategory)key))
                            return this.categoryMapper[(Error.BaseCategory)key];

                        return default(T);
                    }

                    if(this.categoryMapper.ContainsKey(key)) {
                        return this.categoryMapper[key];
                    }

                    return default(T);
                }
            }
        }

        private class InternalContext {
            /// <summary>
            /// Config may be null; a fresh Config is then used, and every unset nullable option
            /// below is given its default in place on the caller's object.
            /// </summary>
            public InternalContext(Context context, Platform platform, string @namespace, Config config) {
                this.Platform = platform;
                this.Namespace = @namespace;
                this.Config = config ?? new Config();

                if(this.Config.LogLevel == null)
                    this.Config.LogLevel = LogLevel.L3_Error;

                if(this.Config.Environment == null)
                    this.Config.Environment = BackendEnvironment.Sandbox;

                if(this.Config.Language == null)
                    this.Config.Language = ISO.Language.en;

                if(this.Config.Shadow.Enabled == null)
                    this.Config.Shadow.Enabled = false;

                if(this.Config.Shadow.AutoCreate == null)
                    this.Config.Shadow.AutoCreate = false;

                if(this.Config.Shadow.AutoMerge == null)
                    this.Config.Shadow.AutoMerge = false;

                if(this.Config.StandardTelemetryEnabled == null)
                    this.Config.StandardTelemetryEnabled = true;

                // Player starts empty, so LoggedIn stays false until SetLoggedIn stores a session
                // token and a user ID.
                this.Player = new PlayerData();

                this.Context = context;
                // HTTP and FileIO must exist before setTelemetryUUID, which reads and writes
                // through FileIO, and before onConfigUpdated, whose hooks push headers, root path
                // and disk handler into them.
                this.HTTP = new Network.DotNet.HTTPDotNet(context);
                this.FileIO = new FileIO(this, string.Empty, null);

                this.SessionStart = DateTime.UtcNow;
                this.ApplicationSessionID = GenerateUUID();

                // Both machine identifiers are set before onConfigUpdated, because
                // onUniverseUpdated falls back to them when no UniverseID is configured.
                setTelemetryUUID();
                setMachineUid();

                // Receives the whole Config here, so every hook whose setting is present runs once
                // at startup.
                onConfigUpdated(this.Config);

                // onConfigUpdated derives the telemetry universe only when Universe or UniverseID
                // is set, so this covers the case where neither is.
                if(this.Config.Universe == null && this.Config.UniverseID == null)
                    onUniverseUpdated();
            }

            public Context Context { get; private set; }
            public Config Config { get; private set; }

            public HTTP HTTP { get; private set; }
            public FileIO FileIO { get; private set; }

            public DateTime SessionStart { get; private set; }

            public PlayerData Player { get; private set; }

            public Platform Platform { get; private set; }
            public string Namespace { get; private set; }

            public string TelemetryUniverse { get; private set; }
            public string TelemetryUniverseID { get; private set; }
            public string ApplicationSessionID { get; private set; }
            public string MachineUID { get; private set; }
            public string MachineGeneratedUID { get; private set; }

            public bool LoggedIn {
                get {
                    // Requires both a non-empty session token and a non-empty user ID;
                    // ClearLoginSession empties both.
                    return !string.IsNullOrEmpty(this.Player.Session.SessionToken) && !string.IsNullOrEmpty(this.Player.UserID);
                }
            }

            public string GetPlatform() {
                return SDK.GetPlatform(this.Platform);
            }

            public string GetHostname(HostType hostType = HostType.Default) {
                // Staging shares the sandbox hosts.
                bool sandbox = (this.Config.Environment == BackendEnvironment.Sandbox || this.Config.Environment == BackendEnvironment.Staging);

                // Local overrides every host type: the PRILALIO_HOST environment variable is used
                // if set, otherwise a loopback default.
                if (this.Config.Environment == BackendEnvironment.Local) {
                    return System.Environment.GetEnvironmentVariable("PRILALIO_HOST") ?? "http://127.0.0.1:8080";
                } else if (hostType == HostType.Feed) {
                    return "https://services.example";
                } else if (hostType == HostType.Telemetry) {
                    if (sandbox) {
                        return "https://telemetry.example/v2/sandbox";
                    } else {
                        return "https://telemetry.example/v2";
                    }
                } else if (sandbox) {
                    return "https://sandbox-api.example";
                } else {
                    return "https://api.example";
                }
            }

            public void SetLoggedIn(string sessionToken, string refreshToken, string userID) {
                bool trialTelemetryEnabled = true;
                this.Log($"Account logged in.\nUserID: {userID}");

                // StandardTelemetryEnabled is a nullable bool, so the login event is sent only
                // when it is exactly true; the returned task is handed to SDK.Forget rather than
                // awaited.
                if(this.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                    SDK.Forget(this.Context.Telemetry.AccountLogin());
                }
                this.Player.Session.SessionToken = sessionToken;
                this.Player.Session.RefreshToken = refreshToken;
                this.Player.UserID = userID;
            }

            public void ClearLoginSession() {
                // Replaces the whole PlayerData, so email, profile name, unviewed documents and
                // session trust level are reset along with the tokens.
                this.Player = new PlayerData();
            }

            public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug) {
                // Messages whose level compares below the configured one are dropped; a null
                // LogLevel disables filtering, though the constructor sets a default.
                if(this.Config.LogLevel != null && logLevel < this.Config.LogLevel)
                    return;

                string transID = SDK.CurrentTransactionID;

                // The prefix becomes "[L3_Error]text", or "[L3_Error][id]text" when a transaction
                // ID is current.
                if(transID == null)
                    msg = $"[{logLevel.ToString()}]{msg}";
                else
                    msg = $"[{logLevel.ToString()}][{transID}]{msg}";

                if(this.Config.Logger != null) {
                    this.Config.Logger(msg, logLevel);
                } else {
                    System.Console.WriteLine(msg);
                }
            }

            public void UpdateConfig(Config cfg) {
                // The update is merged into the existing Config, and the hooks are triggered by
                // the fields present in cfg but read the merged values. A partial update therefore
                // reapplies only the settings it carries.
                this.Config.SetIfNotNull(cfg);
                onConfigUpdated(cfg);
            }

            private void onConfigUpdated(Config cfg) {

                if(cfg.DefaultHeaders != null)
                    onDefaultHeadersUpdated();

                // Either field alone is enough to recompute both telemetry names.
                if(cfg.Universe != null || cfg.UniverseID != null)
                    onUniverseUpdated();

                if(cfg.DiskIORoot != null)
                    onRootPathUpdated();

                if(cfg.DiskIOHandler != null)
                    onDiskIOUpdated();
            }

            /// <summary>
            /// Derives TelemetryUniverseID and TelemetryUniverse. With UniverseID "42" and Universe
            /// "game" the result is "42" and "game". With only Universe, the name is "pops_game".
            /// With only UniverseID, it is "pops_invalid_universe". With neither, it is "pops_id"
            /// when MachineUID is set, or "pops_uu_id" when the generated ID is used.
            /// </summary>
            private void onUniverseUpdated() {
                string telemetryPrefix = "";
                string telemetryUniversePrefix = "";
                string telemetryUniverse = "";

                bool hasUniverse = !(string.IsNullOrEmpty(this.Config.Universe));
                bool hasUniverseID = !(string.IsNullOrEmpty(this.Config.UniverseID));

                if(hasUniverseID) {
                    this.TelemetryUniverseID = this.Config.UniverseID;
                } else {
                    telemetryPrefix = "pops_";
                    // The device identifier takes priority over the persisted generated one; if
                    // both are empty, TelemetryUniverseID keeps its previous value.
                    if(!(string.IsNullOrEmpty(this.MachineUID))) {
                        this.TelemetryUniverseID = this.MachineUID;
                    } else if(!(string.IsNullOrEmpty(this.MachineGeneratedUID))) {
                        this.TelemetryUniverseID = this.MachineGeneratedUID;
                        telemetryUniversePrefix = "uu_";
                    }
                }

                if(hasUniverse) {
                    telemetryUniverse = this.Config.Universe;
                } else {
                    telemetryPrefix = "pops_";
                    if(hasUniverseID) {
                        // When UniverseID is set but Universe is not, this marker replaces the
                        // universe name, and telemetryUniverse stays empty.
                        telemetryUniversePrefix = "invalid_universe";
                    } else {
                        telemetryUniverse = "id";
                    }
                }

                this.TelemetryUniverse = $"{telemetryPrefix}{telemetryUniversePrefix}{telemetryUniverse}";
            }

            private void onRootPathUpdated() {
                if(this.Config.DiskIORoot != null) {
                    this.FileIO.RootPath = this.Config.DiskIORoot;
                }
            }

            private void onDiskIOUpdated() {
                if(this.Config.DiskIOHandler != null) {
                    this.FileIO.DiskIO = this.Config.DiskIOHandler;
                }
            }

            private void onDefaultHeadersUpdated() {
                // Headers are cleared before the current set is re-added, so the HTTP client ends
                // up with exactly Config.DefaultHeaders.
                this.HTTP.ClearDefaultHeaders();

                if(this.Config.DefaultHeaders != null) {
                    foreach(var header in this.Config.DefaultHeaders) {
                        this.HTTP.AddDefaultHeader(header.Key, header.Value);
                    }
                }
            }

            private bool setMachineUid() {
                // Reads Unity's device identifier.
                this.MachineUID = SystemInfo.deviceUniqueIdentifier;
                return true;
            }

            private void setTelemetryUUID() {
                // Reuses an ID persisted by an earlier run when the read returns one; otherwise it
                // generates a new one and writes it, so later runs pick up the same value.
                var studioID = this.FileIO.ReadText(FileIO.FilePath.SessionID);

                if(studioID != null) {
                    this.MachineGeneratedUID = studioID;
                } else {
                    this.MachineGeneratedUID = GenerateUUID();
                    this.FileIO.Write(FileIO.FilePath.SessionID, this.MachineGeneratedUID);
                }
            }
        }

        /// <summary>
        /// Holds the logged-in player's state; InternalContext replaces the whole object on logout
        /// instead of clearing fields one by one.
        /// </summary>
        private class PlayerData {

            public PlayerData() {
                this.UserID = null;
                this.Email = null;
                this.ProfileName = null;
                this.UnviewedDocuments = null;
                // Session is created up front so LoggedIn and SetLoggedIn can reach its fields
                // without a null check.
                this.Session = new SessionData();
            }

            public string UserID { get;  set; }
            public string Email { get; set; }
            public string ProfileName { get; set; }

            public List<Legal.Result.Document> UnviewedDocuments { get; set; }

            public SessionData Session { get; set; }

            public class SessionData {
                public SessionData() {
                    this.SessionToken = null;
                    this.RefreshToken = null;
                    this.TrustLevel = SDK.TrustLevel.Level.Undefined;
                    this.Namespace = null;
                }

                public string SessionToken { get;  set; }
                public string RefreshToken { get; set; }
                public TrustLevel.Level TrustLevel { get; set; }
                public string Namespace { get; set; }
            }

            public void AddUnviewedDocument(Legal.Result.Document doc) {

            }

            public void AddViewedDocument(Legal.Result.Document doc) {

            }
        }

        /// <summary>
        /// Common base for service results: a request ID, a success flag, and an Error holding
        /// category and reason.
        /// </summary>
        public class Result  {
            public Result() {
            }

            public string RequestID { get;  set; }
            public bool Success { get; set; }
            public SDK.Error Error { get; set; }
        }

        public partial class Account : Service  {
            private InternalContext InternalContext;

            internal Account(object context) : base("Account") {
                // The context is passed in as a plain object and cast to InternalContext through
                // the Service base.
                this.InternalContext = base.castContext<InternalContext>(context);
            }

            public static class Result {
                public class Create : SDK.Result {
                    public Create() {
                    }

                    public string UserID { get; set; }
                }

                public class Exists : SDK.Result {
                    public Exists() {
                    }

                    public bool AccountExists { get;  set; }
                }

                public class Login : SDK.Result {
                    public Login() {
                        this.TrustLevel = SDK.TrustLevel.Level.Undefined;
                    }

                    public List<Legal.Result.Document> LegalDocuments { get; set; }
                    public string UserID { get; set; }
                    public string SessionToken { get; set; }
                    public TrustLevel.Level TrustLevel { get; set; }
                }
            }

            /// <summary>
            /// Field names are lowercase, matching JSON keys the default serializer maps by name.
            /// </summary>
            private class _accountCreateResponse : _defaultHTTPBody {
                public string id;
            }

            /// <summary>
            /// Request body for account creation; the nested details and options serialize as JSON
            /// sub-objects.
            /// </summary>
            private class _accountCreateDesc {
                public string email;
                public string password;
                public string source;
                public string referer;
                public string sourceService;
                public string campaign;
                public string medium;
                public string channel;
                public _details details;
                public _options options;

                public class _details {
                    public string language;
                    public string country;
                    public string dateOfBirth;
                    public string firstName;
                    public string lastName;
                    public string addressLine1;
                    public string addressLine2;
                    public string city;
                    public string state;
                    public string zipCode;
                    public string phone;
                }

                public class _options {
                    public string emailTemplate;
                    public string landingUrl;
                    public string refererAccount;
                    public bool marketingPermission;
                }
            }

            /// <summary>
            /// Internal login shape with a parsed DateTime? timestamp and a TrustLevel enum, beside
            /// the string fields of the raw session response.
            /// </summary>
            private class _Login : SDK.Result {
                public _Login() {}

                public string UserID { get; set; }
                public TrustLevel.Level TrustLevel { get; set; }
                public string Namespace { get; set; }
                public string Token { get; set; }
                public DateTime? Timestamp { get; set; }
                public string RefreshToken { get; set; }
            }

            private class _accountLoginResponse : _defaultHTTPBody {
                public _session session;

                /// <summary>
                /// Trust level arrives as an object carrying a name string rather than as a bare
                /// value.
                /// </summary>
                public class _trustLevel {
                    public string name;
                }
                public class _session {
                    public string userid;
                    public string @namespace;
                    public string token;
                    public string timestamp;
                    public _trustLevel trustLevel;
                    public string refresh_token;
                }
            }

            private class _accountMergeResponse : _defaultHTTPBody {
                public string task_id;
            }

            private class _accountMergeStatusResponse : _defaultHTTPBody {
                public string status;
            }

            private class _DiskSession {
                public string Session;
                public string Refresh;
            }

            private class _upgrade {
                public string email;
                public string password;
                public string emailTemplate;
                public string landingUrl;
                public bool marketingPermission;
            }

            /// <summary>
            /// Both helpers wrap a response with this service's InternalContext; the generic form
            /// also parses a body type derived from _defaultHTTPBody.
            /// </summary>
            private _PRILALIOResponseParser Parse(HTTP.Response response) {
                return new _PRILALIOResponseParser(this.InternalContext, response);
            }

            private _PRILALIOResponseParser<T> Parse<T>(HTTP.Response response) where T: _defaultHTTPBody {
                return new _PRILALIOResponseParser<T>(this.InternalContext, response);
            }

        }
    }
}
