using System;
using System.Collections.Generic;
using UnityEngine;
using PRILALIO.Network;
using DateTime = System.DateTime;
using _JSON = Newtonsoft.Json.JsonConvert;
using System.Net.Http;
using Client;
using System.Threading.Tasks;
using System.IO;
using Debug = UnityEngine.Debug;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Error {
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

            public System.Enum SubCategory { get; private set; }

            public string Details { get; private set; }
            public string Raw { get; private set; }

            /// <summary>
            /// Matches only when both enums are the same type and differ by name. An enum of
            /// another type yields false here, so a != b and a == b can both be false for one pair.
            /// </summary>
            public static bool operator != (Error a, System.Enum b) {
                if(b == null)
                    return !object.ReferenceEquals(a, null);

                // Compares by name, so Error != SomeEnum.X is true only when SubCategory is of the
                // same enum type as X.
                return a.SubCategory.GetType() == b.GetType() && a.SubCategory.ToString() != b.ToString();
            }

            /// <summary>
            /// Equality against an enum checks the sub-category, never the base category.
            /// NotFound.NoAccount == err is true only when err.SubCategory is that exact member.
            /// </summary>
            public static bool operator == (System.Enum a, Error b) {
                if(a == null)
                    return object.ReferenceEquals(b, null);

                // The type check is required because members of different sub-category enums can
                // share a name. InternalError.InternalError and BaseCategory.InternalError print
                // the same text.
                return b.SubCategory.GetType() == a.GetType() && b.SubCategory.ToString() == a.ToString();
            }

            public static bool operator != (System.Enum a, Error b) {
                if(a == null)
                    return !object.ReferenceEquals(b, null);

                return b.SubCategory.GetType() == a.GetType() && b.SubCategory.ToString() != a.ToString();
            }

            /// <summary>
            /// Reference equality only. Two errors with the same category and sub-category are not
            /// Equal, while GetHashCode would give them the same value.
            /// </summary>
            public override bool Equals(object obj) {
                return (object)this == obj;
            }

            public override int GetHashCode() {
                // The hash is built from the names alone. For example, "NotFound" + "NoAccount"
                // hashes as the string "NotFoundNoAccount".
                return (Category.ToString() + SubCategory.ToString()).GetHashCode();
            }
        }

        /// <summary>
        /// Maps errors to values of T. A sub-category mapping takes priority over a base-category
        /// mapping for the same Error.
        /// </summary>
        public class ErrorMapper<T> {
            private Dictionary<System.Enum, T> categoryMapper = new Dictionary<System.Enum, T>();

            public ErrorMapper() {}

            /// <summary>
            /// Dictionary.Add throws if the same category or sub-category is mapped twice.
            /// </summary>
            public void AddMapping(Error.BaseCategory categoryKey, T value) {
                this.categoryMapper.Add(categoryKey, value);
            }

            public void AddMapping(System.Enum subCategorykey, T value) {
                this.categoryMapper.Add(subCategorykey, value);
            }

            /// <summary>
            /// Looks up the sub-category first, then falls back to the base category. It returns
            /// default(T) when neither is mapped.
            /// </summary>
            public T this[Error key] {
                get {
                    // Throws if key.SubCategory is null, because a Dictionary rejects a null key.
                    if(this.categoryMapper.ContainsKey(key.SubCategory))
                        return this.categoryMapper[key.SubCategory];

                    if(this.categoryMapper.ContainsKey(key.Category))
                        return this.categoryMapper[key.Category];

                    return default(T);
                }
            }

            /// <summary>
            /// Lookup by enum uses only the exact key. Unlike the Error indexer, it has no fallback
            /// from a sub-category to its base category.
            /// </summary>
            public T this[System.Enum key] {
                get {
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
            /// Fills every unset Config field with a default before anything reads it. Later steps
            /// such as Log, GetHostname and onUniverseUpdated depend on these being non-null.
            /// </summary>
            public InternalContext(Context context, Platform platform, string @namespace, Config config) {
                this.Platform = platform;
                this.Namespace = @namespace;
                // The Config passed in is modified in place. The caller's object receives these
                // defaults.
                this.Config = config ?? new Config();

                if(this.Config.LogLevel == null)
                    this.Config.LogLevel = LogLevel.L3_Error;

                if(this.Config.Environment == null)
                    this.Config.Environment = BackendEnvironment.Sandbox;

                if(this.Config.Language == null)
                    this.Config.Language = ISO.Language.en;

                // Reading Shadow.Enabled requires Config.Shadow to be non-null. A Config built
                // with Shadow set to null would throw here.
                if(this.Config.Shadow.Enabled == null)
                    this.Config.Shadow.Enabled = false;

                if(this.Config.Shadow.AutoCreate == null)
                    this.Config.Shadow.AutoCreate = false;

                if(this.Config.Shadow.AutoMerge == null)
                    this.Config.Shadow.AutoMerge = false;

                if(this.Config.StandardTelemetryEnabled == null)
                    this.Config.StandardTelemetryEnabled = true;

                this.Player = new PlayerData();

                this.Context = context;
                this.HTTP = new Network.DotNet.HTTPDotNet(context);
                // FileIO must exist before setTelemetryUUID, which reads and writes the persisted
                // session ID through it.
                this.FileIO = new FileIO(this, string.Empty, null);

                this.SessionStart = DateTime.UtcNow;
                this.ApplicationSessionID = GenerateUUID();

                // Both IDs must be set before onUniverseUpdated, which uses them as the telemetry
                // universe ID when no UniverseID is configured.
                setTelemetryUUID();
                setMachineUid();

                // Runs the change handlers for the initial Config. Headers, root path and disk
                // handler therefore take effect at startup.
                onConfigUpdated(this.Config);

                // onConfigUpdated already calls onUniverseUpdated when either value is set, so
                // this call covers only the case where neither is set.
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

            /// <summary>
            /// A player counts as logged in only when both the session token and the user ID are
            /// non-empty.
            /// </summary>
            public bool LoggedIn {
                get {
                    return !string.IsNullOrEmpty(this.Player.Session.SessionToken) && !string.IsNullOrEmpty(this.Player.UserID);
                }
            }

            public string GetPlatform() {
                return SDK.GetPlatform(this.Platform);
            }

            /// <summary>
            /// Local always wins, regardless of hostType. Staging shares the sandbox hosts.
            /// </summary>
            public string GetHostname(HostType hostType = HostType.Default) {
                bool sandbox = (this.Config.Environment == BackendEnvironment.Sandbox || this.Config.Environment == BackendEnvironment.Staging);

                if (this.Config.Environment == BackendEnvironment.Local) {
                    return "http://127.0.0.1:8080";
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

            /// <summary>
            /// The standard-telemetry login event is sent without waiting for it. Player fields are
            /// set after it is started, so the event may run before they are populated.
            /// </summary>
            public void SetLoggedIn(string sessionToken, string refreshToken, string userID) {
                bool trialTelemetryEnabled = true;
                this.Log($"Account logged in.\nUserID: {userID}");

                // StandardTelemetryEnabled is nullable, so comparing it with true treats null as
                // disabled.
                if(this.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                    SDK.Forget(this.Context.Telemetry.AccountLogin());
                }
                this.Player.Session.SessionToken = sessionToken;
                this.Player.Session.RefreshToken = refreshToken;
                this.Player.UserID = userID;
            }

            /// <summary>
            /// Replacing PlayerData drops the user ID, email, profile name and all session tokens
            /// at once.
            /// </summary>
            public void ClearLoginSession() {
                this.Player = new PlayerData();
            }

            public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug) {
                // Messages below the configured level are dropped. For example, with L3_Error set,
                // L1_Debug and L2_Warn are discarded.
                if(this.Config.LogLevel != null && logLevel < this.Config.LogLevel)
                    return;

                string transID = SDK.CurrentTransactionID;

                // The transaction ID is added to the prefix only while a transaction is active.
                // The result looks like "[L1_Debug][id]text".
                if(transID == null)
                    msg = $"[{logLevel.ToString()}]{msg}";
                else
                    msg = $"[{logLevel.ToString()}][{transID}]{msg}";

                // A configured Logger replaces console output; the message is not written to both.
                if(this.Config.Logger != null) {
                    this.Config.Logger(msg, logLevel);
                } else {
                    System.Console.WriteLine(msg);
                }
            }

            /// <summary>
            /// Merges only the non-null fields. The handlers are then driven by the partial cfg, so
            /// only the sections it actually sets are reapplied.
            /// </summary>
            public void UpdateConfig(Config cfg) {
                this.Config.SetIfNotNull(cfg);
                onConfigUpdated(cfg);
            }

            /// <summary>
            /// Each handler reads back from this.Config rather than from cfg. cfg only decides
            /// which handlers run.
            /// </summary>
            private void onConfigUpdated(Config cfg) {

                if(cfg.DefaultHeaders != null)
                    onDefaultHeadersUpdated();

                if(cfg.Universe != null || cfg.UniverseID != null)
                    onUniverseUpdated();

                if(cfg.DiskIORoot != null)
                    onRootPathUpdated();

                if(cfg.DiskIOHandler != null)
                    onDiskIOUpdated();
            }

            /// <summary>
            /// The telemetry universe ID comes from the configured UniverseID, else the device ID,
            /// else the persisted generated ID. The universe name gains a "pops_" prefix whenever
            /// either configured value is missing.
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
                    // The "pops_" prefix marks any value that was not fully configured.
                    telemetryPrefix = "pops_";
                    if(!(string.IsNullOrEmpty(this.MachineUID))) {
                        this.TelemetryUniverseID = this.MachineUID;
                    } else if(!(string.IsNullOrEmpty(this.MachineGeneratedUID))) {
                        this.TelemetryUniverseID = this.MachineGeneratedUID;
                        // The "uu_" marker is added only when the generated UID is used, that is,
                        // when the device identifier is empty.
                        telemetryUniversePrefix = "uu_";
                    }
                }

                if(hasUniverse) {
                    telemetryUniverse = this.Config.Universe;
                } else {
                    telemetryPrefix = "pops_";
                    if(hasUniverseID) {
                        // With an ID but no name, the universe text reads "pops_invalid_universe".
                        telemetryUniversePrefix = "invalid_universe";
                    } else {
                        // With neither configured and the device ID present, the result is
                        // "pops_id"; via the generated UID it is "pops_uu_id".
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

            /// <summary>
            /// Headers are cleared first so that replacing DefaultHeaders removes any header absent
            /// from the new set.
            /// </summary>
            private void onDefaultHeadersUpdated() {
                this.HTTP.ClearDefaultHeaders();

                if(this.Config.DefaultHeaders != null) {
                    foreach(var header in this.Config.DefaultHeaders) {
                        this.HTTP.AddDefaultHeader(header.Key, header.Value);
                    }
                }
            }

            private bool setMachineUid() {
                this.MachineUID = SystemInfo.deviceUniqueIdentifier;
                return true;
            }

            /// <summary>
            /// The generated UID is kept on disk, so it stays the same across runs until that file
            /// is removed. If the read returns null, a new one is created and persisted.
            /// </summary>
            private void setTelemetryUUID() {
                var studioID = this.FileIO.ReadText(FileIO.FilePath.SessionID);

                if(studioID != null) {
                    this.MachineGeneratedUID = studioID;
                } else {
                    this.MachineGeneratedUID = GenerateUUID();
                    this.FileIO.Write(FileIO.FilePath.SessionID, this.MachineGeneratedUID);
                }
            }
        }

        private class PlayerData {

            public PlayerData() {
                this.UserID = null;
                this.Email = null;
                this.ProfileName = null;
                this.UnviewedDocuments = null;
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
                    this.TrustLevel = TrustLevel.Level.Undefined;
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

        public class Result  {
            public Result() {
            }

            public string RequestID { get;  set; }
            public bool Success { get; set; }
            public SDK.Error Error { get; set; }
        }

        public partial class Account : Service  {
            private InternalContext InternalContext;

            /// <summary>
            /// The context parameter is untyped and is cast to InternalContext by the Service base
            /// class.
            /// </summary>
            internal Account(object context) : base("Account") {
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
                        this.TrustLevel = TrustLevel.Level.Undefined;
                    }

                    public List<Legal.Result.Document> LegalDocuments { get; set; }
                    public string UserID { get; set; }
                    public string SessionToken { get; set; }
                    public TrustLevel.Level TrustLevel { get; set; }
                }
            }

            private class _accountCreateResponse : _defaultHTTPBody {
                public string id;
            }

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

            private static class _request {
                public class _passwordReset {
                    public string email;
                    public string emailTemplate;
                }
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
            /// The non-generic parser is for responses whose body is read as a loose dictionary
            /// (InnerBody) or not read at all.
            /// </summary>
            private _PRILALIOResponseParser Parse(HTTP.Response response) {
                return new _PRILALIOResponseParser(this.InternalContext, response);
            }

            private _PRILALIOResponseParser<T> Parse<T>(HTTP.Response response) where T: _defaultHTTPBody {
                return new _PRILALIOResponseParser<T>(this.InternalContext, response);
            }

            public async Task<Result.Create> Create(Credential.EmailAndPassword emailAndPassword, string language, string country, string dateOfBirth) {
                return await this.Create(emailAndPassword, language, country, dateOfBirth, null);
            }

            public async Task<Result.Create> Create(Credential.EmailAndPassword emailAndPassword, string language, string country, string dateOfBirth,
                string source = null, string referer = null, string sourceService = null, string campaign = null, string medium = null, string channel = null,
                string firstName = null, string lastName = null, string addressLine1 = null, string addressLine2 = null, string city = null, string state = null, string zipCode = null, string phone = null,
                string emailTemplate = null, string landingUrl = null, string refererAccount = null, bool marketingPermission = false) {

                var requestDesc = new Account._accountCreateDesc {
                    email = emailAndPassword.Email, password = emailAndPassword.Password,
                    source = source, referer = referer, sourceService = sourceService, campaign = campaign, medium = medium, channel = channel,
                    details = new Account._accountCreateDesc._details {
                        language = language, country = country, dateOfBirth = dateOfBirth,
                        firstName = firstName, lastName = lastName, addressLine1 = addressLine1, addressLine2 = addressLine2, city = city, state = state, zipCode = zipCode, phone = phone
                    },
                    options = new Account._accountCreateDesc._options {
                        emailTemplate = emailTemplate, landingUrl = landingUrl, refererAccount = refererAccount, marketingPermission = marketingPermission
                    }
                };

                // The create request always carries ?force=true. Address and marketing fields that
                // are left null are still sent inside details and options.
                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Create + "?force=true", requestDesc, null).SendAsync();
                var parsedResponse = this.Parse<_accountCreateResponse>(response);
                var outResult = new Result.Create {
                    Success = parsedResponse.WasSuccessful,
                    RequestID = parsedResponse.Result.request_id.ToString()
                };

                // A successful response with no body is treated as a failure and copies the
                // parser's Error, which may be null.
                if(outResult.Success && parsedResponse.Body != null) {
                    outResult.UserID = parsedResponse.Body.id;
                } else {
                    outResult.Error = parsedResponse.Error;
                }

                return outResult;
            }

            /// <summary>
            /// Checks for an account without logging in. Only email credentials are supported; any
            /// other credential type throws NotSupportedException.
            /// </summary>
            public async Task<Result.Exists> Exists(Credential credential) {
                var outResult = new Result.Exists();

                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                var headers = new List<KeyValuePair<string, string>>();
                headers.Add(new KeyValuePair<string, string>("x-paradox-game", this.InternalContext.Config.Namespace));
                headers.Add(new KeyValuePair<string, string>("x-paradox-launcher", this.InternalContext.Config.AppID));
                string request;

                switch (credential.CredentialType) {
                    case Credential.Type.Email:
                        var emailCredential = (Credential.Email)credential;

                        headers.Add(new KeyValuePair<string, string>("x-paradox-user", emailCredential.Email));
                        // _exists_only asks for presence alone. The identity is sent in the
                        // x-paradox-user header, not in the path.
                        request = PRILALIORoutes.Account.GetByIdentity(credential.CredentialTypeName) + "?_exists_only=true";
                        break;

                    default:
                        throw new NotSupportedException($"{credential.GetType().ToString()} is not implemented");
                }

                var response = await this.InternalContext.HTTP.GET(request,headers).SendAsync();
                var serviceResult = this.Parse(response);
                outResult.Success = serviceResult.WasSuccessful;
                outResult.RequestID = serviceResult.Result.request_id.ToString();

                if(outResult.Success) {
                    outResult.AccountExists = true;
                } else {
                    // Expected failure: User name does not exist
                    if(response.StatusCode == 404) {
                        // A 404 means "no such account", not a failure. The call reports Success
                        // with AccountExists set to false.
                        outResult.Success = true;
                        outResult.AccountExists = false;
                    } else {
                        outResult.Error = serviceResult.Error;
                    }
                }

                // Telemetry Out
                await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);
                return outResult;
            }

            /// <summary>
            /// Returns Success only when the account already exists. With ImplicitCreate on, a
            /// non-email-and-password credential returns InvalidType; otherwise the Exists result
            /// is passed through as is, so a missing account is reported as a success.
            /// </summary>
            private async Task<SDK.Result> TryCreateSession(Credential credential) {
                Result.Exists accountStatus = await this.Exists(credential);

                if(accountStatus.Success) {
                    if(accountStatus.AccountExists) {
                        return new SDK.Result {
                            Success = true
                        };
                    } else if(this.InternalContext.Config.ImplicitCreate) {
                        var emailAndPassword = credential as Credential.EmailAndPassword;

                        if(emailAndPassword == null) {
                            var error = new Error(
                                Error.BaseCategory.InvalidInput,
                                Error.InvalidInput.InvalidType,
                                $"ImplicitCreate of {credential.CredentialTypeName} is not supported");

                            return new SDK.Result() {
                                Error = error
                            };
                        }
                    }
                }


                return accountStatus;
            }

            /// <summary>
            /// Builds the shadow lookup URL and headers but sends nothing. It always returns a
            /// result with Success set to false.
            /// </summary>
            private async Task<SDK.Result> TryFetchSession(Credential credential) {
                string url = $"{this.InternalContext.Config.Shadow.URL}/{PRILALIORoutes.Account.GetByIdentity(credential.CredentialTypeName)}";

                var headers = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("x-paradox-game", this.InternalContext.Namespace),
                    new KeyValuePair<string, string>("x-paradox-user", credential.Identity),
                    new KeyValuePair<string, string>("x-paradox-launcher", this.InternalContext.Config.AppID)
                };

                return new SDK.Result();
            }

            /// <summary>
            /// Login clears the current player before calling the service, so a failed login leaves
            /// the player logged out.
            /// </summary>
            public async Task<Result.Login> Login(Credential credential) {
                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                var doShadow = this.InternalContext.Config.Shadow.Enabled;

                // Clear the Player data upon Login
                this.InternalContext.ClearLoginSession();

                // Try to log in
                var loginResult = await this.PerformLoginCall(credential);
                var outResult = new Result.Login {
                    Success = loginResult.Success,
                    RequestID = loginResult.RequestID,
                    Error = loginResult.Error,
                    UserID = loginResult.UserID,
                    SessionToken = loginResult.Token,
                    TrustLevel = loginResult.TrustLevel
                };

                if(doShadow == false) {
                    await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);
                    return outResult;
                }

                // The shadow path runs only after a failed normal login. A successful login
                // returns outResult unchanged.
                bool doShadowLogin = (loginResult.Success == false);

                if(doShadowLogin) {
                    if(this.InternalContext.Config.Shadow.AutoCreate == true) {
                        var createResult = await this.TryCreateSession(credential);

                        // Returns before the telemetry call is marked complete, unlike the main
                        // success path.
                        if(createResult.Success == false)
                            return new Result.Login() { Error = createResult.Error, RequestID = createResult.RequestID };
                    }

                    // TryFetchSession never reports success, so when shadow is enabled a failed
                    // login always ends in this branch.
                    var fetchResult = await this.TryFetchSession(credential);

                    if(fetchResult.Success == false) {
                        var finalResult = new Result.Login();
                        finalResult.UserID = loginResult.UserID;
                        finalResult.Error = fetchResult.Error;
                        return finalResult;
                    }
                }

                // Telemetry Out
                await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);

                return outResult;
            }

            /// <summary>
            /// Performs the service login. On success it fetches the profile for the numeric user
            /// ID and stores the session on the player. Parse errors in the timestamp or trust
            /// level are recorded, but Success stays true.
            /// </summary>
            private async Task<_Login> PerformLoginCall(Credential credential) {
                var outResult = new _Login();

                var requestDesc = new {
                    totp = "",
                    device = true
                };

                // The credential type name, lower-cased, goes in the auth header and the identity
                // in the username header. The password is not sent in the body.
                var credentialHeader = credential.CredentialTypeName.ToString().ToLower();
                var credentialValue = credential.Identity;

                var headers = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("x-PARADOX-AUTH", credentialHeader),
                    new KeyValuePair<string, string>("x-PARADOX-USERNAME", credentialValue)
                };

                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Login, requestDesc, headers).SendAsync();
                var serviceResult = this.Parse<_accountLoginResponse>(response);
                outResult.Success = serviceResult.WasSuccessful;
                outResult.RequestID = serviceResult.Result.request_id.ToString();

                if(outResult.Success) {
                    var sessionBody = serviceResult.Body.session;
                    DateTime timestamp;
                    TrustLevel.Level trustLevel;

                    if(DateTime.TryParse(sessionBody.timestamp, out timestamp)) {
                        outResult.Timestamp = timestamp;
                    } else {
                        // ??= style: only the first parse problem is kept, so a bad timestamp
                        // masks a later bad trust level.
                        outResult.Error = outResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid Timestamp value");
                    }

                    if(TrustLevel.TryParse(sessionBody.trustLevel.name, out trustLevel)) {
                        outResult.TrustLevel = trustLevel;
                    } else {
                        outResult.Error = outResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid TrustLevel value");
                    }

                    outResult.UserID = sessionBody.userid;
                    outResult.Namespace = sessionBody.@namespace;
                    outResult.Token = sessionBody.token;
                    outResult.RefreshToken = sessionBody.refresh_token;

                    // Sessions from the launcher account service are capped at Account trust,
                    // whatever level the server granted.
                    if(this.Name == "~Launcher-Account" && outResult.TrustLevel > TrustLevel.Level.Account)
                        outResult.TrustLevel = TrustLevel.Level.Account;

                    // The profile fetch, storing the session and telemetry are all skipped when a
                    // parse error was recorded, even though Success is true.
                    if(outResult.Error == null) {
                        response = await this.InternalContext.HTTP.GET(PRILALIORoutes.Account.GetProfile, sessionBody.userid, outResult.Token).SendAsync();
                        serviceResult = this.Parse(response);

                        if(serviceResult.WasSuccessful) {
                            var bodyDict = serviceResult.InnerBody as Dictionary<string, object>;
                            // The profile's id arrives as a JSON integer (long) and replaces the
                            // user ID from the session body with its string form.
                            outResult.UserID = ((long)(bodyDict["id"])).ToString();
                        } else {
                            // Non-fatal error, move on
                            this.InternalContext.Log("Supplementary GetProfile call failed.", LogLevel.L2_Warn);
                        }

                        // The session is stored only when the body has both a user ID and a token.
                        // The stored UserID is the profile id whenever that fetch succeeded.
                        if((sessionBody.userid != null) && (outResult.Token != null)) {
                            this.InternalContext.Log(string.Format("Account logged in.\nUserID: {0}", sessionBody.userid));
                            this.InternalContext.Player.Session.SessionToken = outResult.Token;
                            this.InternalContext.Player.Session.RefreshToken = outResult.RefreshToken;
                            this.InternalContext.Player.UserID = outResult.UserID;
                        }

                        // Telemetry for standard login
                        bool trialTelemetryEnabled = true;
                        if (this.InternalContext.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                            Forget(this.InternalContext.Context.Telemetry.AccountLogin());
                        }
                    }
                } else {
                    outResult.Error = serviceResult.Error;
                }

                // On the success path, response refers to the GetProfile response by now, so the
                // first login response is never disposed here.
                response.Dispose();
                return outResult;
            }

            /// <summary>
            /// Merges the shadow identity into the logged-in account using the current session
            /// token. It then polls the merge task until the service reports COMPLETE or FAILURE.
            /// </summary>
            public async Task<SDK.Result> Merge(Credential credentials) {
                string falseShadowID = $"{this.InternalContext.Config.Shadow.URL}/{PRILALIORoutes.Account.GetByIdentity(credentials.CredentialTypeName)}";
                string trueAccountID = this.InternalContext.Player.UserID;
                string authToken = this.InternalContext.Player.Session.SessionToken;

                var headers = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string> ("x-paradox-auth", authToken)
                };

                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Merge, new { password = new { hash = credentials.Identity }, shadow_identity = falseShadowID }, headers).SendAsync();
                var parsed = this.Parse<_accountMergeResponse>(response);
                // Throws if the merge response has no body, for example when the POST failed.
                var taskID = parsed.Body.task_id;
                const int maxAttempts = 100;
                int attempts = 0;

                // The loop has no delay between polls. It ends only on COMPLETE, on FAILURE, or
                // after maxAttempts empty bodies; any other status keeps it polling without a
                // limit.
                for(; ;) {
                    var checkResponse = await this.CheckMergeStatus(taskID);
                    var checkParsed = checkResponse;

                    if (checkParsed.Body == null) {
                        // Post-increment: the check passes at 100 but is reached on the 101st
                        // empty poll, so 101 polls are made before timing out.
                        if (attempts++ == maxAttempts)
                            return new SDK.Result {
                                Success = false,
                                RequestID = checkResponse.Result.request_id.ToString(),
                                Error = new Error(
                                    Error.BaseCategory.InternalError,
                                    Error.InternalError.ThirdPartyException,
                                    $"Timed out after {maxAttempts}")
                            };
                        continue;
                    }

                    var status = checkParsed.Body.status;

                    if (status == "COMPLETE") {
                        return new SDK.Result {
                            Success = true,
                            RequestID = checkResponse.Result.request_id.ToString(),
                        };
                    }

                    if (status == "FAILURE") {
                        return new SDK.Result {
                            Success = false,
                            RequestID = checkResponse.Result.request_id.ToString(),
                            Error = new Error(
                                Error.BaseCategory.InternalError,
                                Error.InternalError.ThirdPartyException,
                                "Http response has failed")
                        };
                    }
                }

            }

            /// <summary>
            /// Any unsuccessful poll is reported as NoMergeTask, whatever the HTTP status was.
            /// </summary>
            private async Task<_PRILALIOResponseParser<_accountMergeStatusResponse>> CheckMergeStatus(string taskID) {
                var outResult = this.Parse<_accountMergeStatusResponse>(await this.InternalContext.HTTP.GET(PRILALIORoutes.Account.MergeTask, taskID).SendAsync());

                outResult.Result.Success = outResult.WasSuccessful;

                if(outResult.WasSuccessful == false)
                    outResult.Error = new Error(
                        Error.BaseCategory.NotFound,
                        Error.NotFound.NoMergeTask,
                        "Task with specifed ID not found");

                return outResult;
            }

            /// <summary>
            /// The template is sent only when it is given. A NotFound response is reported as
            /// success, so callers cannot tell whether the email is registered.
            /// </summary>
            public async Task<SDK.Result> ResetPassword(string email, string template = null) {
                var requestObj = new _request._passwordReset { email = email };

                if(template != null)
                    requestObj.emailTemplate = template;

                var result = this.Parse(await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.PasswordReset, requestObj, null).SendAsync());

                result.Result.Success = result.WasSuccessful;
                if(!result.WasSuccessful)
                    if(result.Result.Error.Category == Error.BaseCategory.NotFound)
                        result.Result.Success = true;

                return result.Result;
            }

            /// <summary>
            /// Restores a login from the session saved on disk. When that fails and shadow mode is
            /// off, it falls back to the shadow identity.
            /// </summary>
            public async Task<Result.Login> Startup() {
                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                _DiskSession savedSession = null;

                try {
                    string diskSettings = this.InternalContext.FileIO.ReadText(FileIO.FilePath.LoggedInSession);
                    savedSession = diskSettings == null ? null : _JSON.DeserializeObject<_DiskSession>(diskSettings);
                } catch {
                    this.InternalContext.Log("Startup: invalid session data in disk.", LogLevel.L3_Error);
                }

                Result.Login outResult;

                if(string.IsNullOrEmpty(savedSession?.Session))
                    this.InternalContext.Log("Startup: no disk session", LogLevel.L1_Debug);
                else
                    this.InternalContext.Log("Startup: disk session found", LogLevel.L1_Debug);

                outResult = await this.DoDiskSessionStartup(savedSession);

                // Telemetry Out
                await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);
                return outResult;
            }

            /// <summary>
            /// With no saved token this skips the network and uses the stock invalid result, so
            /// shadow startup always follows when shadow is off.
            /// </summary>
            private async Task<Result.Login> DoDiskSessionStartup(_DiskSession diskSession) {
                var diskCredential = diskSession?.Session == null ? null : new Credential.LoginSaved(diskSession.Session);

                var loginResult = diskCredential == null ? SDK.INVALID_LOGIN_RESULT.Login : await this.PerformDiskSessionLogin(diskSession, diskCredential);

                // We're already in shadow mode, no need to do anything
                if(this.InternalContext.Config.Shadow.Enabled == true)
                    return loginResult;

                // We failed to log in, shadow mode not active. Start Shadow and try again
                if(loginResult.Success == false)
                    return await this.DoShadowStartup();

                return loginResult;
            }

            /// <summary>
            /// Logs in with the saved token. A 419 status triggers a restore attempt using the
            /// saved token and refresh token, and the restore response then replaces the login
            /// response.
            /// </summary>
            private async Task<Result.Login> PerformDiskSessionLogin(_DiskSession diskSession, Credential credential) {
                var outResult = new Result.Login();

                var requestDesc = new {
                    totp = "",
                    device = true
                };

                var credentialHeader = credential.CredentialTypeName.ToString().ToLower();
                var credentialValue = credential.Identity;

                var headers = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("x-PARADOX-AUTH", credentialHeader),
                    new KeyValuePair<string, string>("x-PARADOX-USERNAME", credentialValue)
                };

                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Login, requestDesc, headers).SendAsync();

                // Only a 419 status gets the restore attempt; any other failure is passed straight
                // to the parser.
                if(response.StatusCode == 419) {
                    this.InternalContext.Log("Startup: trying to restore game session", LogLevel.L1_Debug);

                    try {
                        var requestRestore = new {
                            device = new {
                                consumerID = SDK.TelemetryUUID,
                                platform = "WIN"
                            },
                            session = new {
                                gameNamespace = this.InternalContext.Config.Namespace,
                                token = diskSession.Session,
                                refresh_token = diskSession.Refresh
                            }
                        };

                        // Clearing the headers keeps the saved-login auth and username headers off
                        // the restore request.
                        headers.Clear();
                        this.InternalContext.Log("Startup Step 2: session restoring, trying to do undocumented Account.Restore()", LogLevel.L1_Debug);
                        response = await this.InternalContext.HTTP.PUT(PRILALIORoutes.Account.Restore, requestRestore, headers).SendAsync();
                    } catch (HttpRequestException err) {
                        this.InternalContext.Log("HttpRequestException:", LogLevel.L3_Error);
                        this.InternalContext.Log((err.ToString()), LogLevel.L3_Error);
                        this.InternalContext.Log(("Please check Host Name: " + this.InternalContext.GetHostname(HostType.Default) + ", and your Internet connection."), LogLevel.L3_Error);
                        // This Error is overwritten below, because Parse runs on the same response
                        // in either case.
                        outResult.Error = new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid Timestamp value");
                    }
                }

                var serviceResult = this.Parse<_accountLoginResponse>(response);
                outResult.Success = serviceResult.WasSuccessful;
                outResult.RequestID = serviceResult.Result.request_id.ToString();

                if(outResult.Success) {
                    var sessionBody = serviceResult.Body.session;
                    var loginResult = new _Login {
                        Success = outResult.Success,
                        RequestID = outResult.RequestID,
                        UserID = sessionBody.userid,
                        Namespace = sessionBody.@namespace,
                        Token = sessionBody.token,
                        RefreshToken = sessionBody.refresh_token
                    };
                    DateTime timestamp;
                    TrustLevel.Level trustLevel;

                    if(DateTime.TryParse(sessionBody.timestamp, out timestamp)) {
                        loginResult.Timestamp = timestamp;
                    } else {
                        loginResult.Error = loginResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid Timestamp value");
                    }

                    if(TrustLevel.TryParse(sessionBody.trustLevel.name, out trustLevel)) {
                        loginResult.TrustLevel = trustLevel;
                    } else {
                        loginResult.Error = loginResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid TrustLevel value");
                    }

                    // The saved-session state is passed on, and isShadowSession is false here,
                    // even during shadow startup.
                    outResult = await LoginSucceeded(loginResult, diskSession, false);
                } else
                    outResult.Error = serviceResult.Error;

                response.Dispose();

                return outResult;
            }

            /// <summary>
            /// Asks the service for a shadow identity. A status other than 201 is taken as "already
            /// exists", not as a failure. It then logs in with the saved shadow session.
            /// </summary>
            private async Task<Result.Login> DoShadowStartup() {
                var requestObj = new {
                        namespace_name = this.InternalContext.Config.Namespace,
                        type = new {
                            name = this.InternalContext.Config.Shadow.Credential.ToString().ToUpper()
                        }
                };

                var requestHeaders = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string> ("x-paradox-shadow-spoof", this.InternalContext.Config.Shadow.URL)
                };

                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.CreateShadow, requestObj, requestHeaders).SendAsync();

                // If Create fails, it means an account already exists: Normal operation.
                if(response.StatusCode != 201)
                    this.InternalContext.Log("Shadow identity already exists. Trying to login again...", LogLevel.L1_Debug);
                else
                    this.InternalContext.Log("Shadow identity found. Validating session data...", LogLevel.L1_Debug);

                _DiskSession shadowSavedSession = null;

                try {
                    // Grab a Saved Session if it exists
                    string diskSettings = this.InternalContext.FileIO.ReadText(FileIO.FilePath.ShadowSession);
                    shadowSavedSession = diskSettings == null ? null : _JSON.DeserializeObject<_DiskSession>(diskSettings);
                } catch {
                    this.InternalContext.Log("Startup Shadow: invalid session data in disk.", LogLevel.L2_Warn);
                }

                // If no valid session exists, log into shadow identity
                if(String.IsNullOrEmpty(shadowSavedSession?.Session))
                    this.InternalContext.Log("Startup Shadow: no disk session", LogLevel.L1_Debug);
                else
                    this.InternalContext.Log("Startup Shadow: disk session found", LogLevel.L1_Debug);

                // Must be set before the recursive call so DoDiskSessionStartup returns its result
                // and does not start another shadow startup.
                this.InternalContext.Config.Shadow.Enabled = true;
                var outResult = await this.DoDiskSessionStartup(shadowSavedSession);

                // Merge logic
                if(this.InternalContext.Config.Shadow.AutoMerge == true && (this.InternalContext.Config.Shadow.Merge_IfAccountEmpty || !outResult.Success)) {
                    this.InternalContext.Log("Starting Merge");
                    await this.Merge(this.InternalContext.Config.Shadow.Credential);
                }

                return outResult;
            }

            /// <summary>
            /// Completes a login: it fetches the profile ID, sends login telemetry, acknowledges
            /// the session to the service, and stores the session on the player.
            /// </summary>
            private async Task<Result.Login> LoginSucceeded(_Login loginResult, _DiskSession diskSession, bool isShadowSession) {
                var outResult = new Result.Login {
                    Success = loginResult.Success,
                    RequestID = loginResult.RequestID,
                    Error = loginResult.Error,
                    UserID = loginResult.UserID,
                    SessionToken = loginResult.Token,
                    TrustLevel = loginResult.TrustLevel
                };

                var response = await this.InternalContext.HTTP.GET(PRILALIORoutes.Account.GetProfile, loginResult.UserID, loginResult.Token).SendAsync();
                var serviceResult = this.Parse(response);

                // Telemetry for login-from-disk
                bool trialTelemetryEnabled = true;
                if (this.InternalContext.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                    Forget(this.InternalContext.Context.Telemetry.AccountLogin());
                }

                if(serviceResult.WasSuccessful) {
                    var bodyDict = serviceResult.InnerBody as Dictionary<string, object>;
                    outResult.UserID = ((long)(bodyDict["id"])).ToString();
                    // LegalDocuments is cleared only on a successful profile fetch; on failure it
                    // keeps the value from outResult.
                    outResult.LegalDocuments = null;
                } else {
                    // Non-fatal error, move one
                    this.InternalContext.Log("Supplementary GetProfile call failed.", LogLevel.L2_Warn);
                }

                if(this.Name == "~Launcher-Account" && outResult.TrustLevel > TrustLevel.Level.Account) {
                    outResult.TrustLevel = TrustLevel.Level.Account;
                    this.InternalContext.Log("Launcher Session manually lowered to Account", LogLevel.L1_Debug);
                }

                // Check if it is a new session
                if((diskSession.Session != null && !isShadowSession) || (diskSession.Session == null && !isShadowSession)) {
                    try {
                        response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Login, new LoginAcks(), null).SendAsync();
                        serviceResult = this.Parse(response);

                        if(serviceResult.WasSuccessful == false)
                            this.InternalContext.Log((((HTTP.ResponseDotNet)response).RawResponse.ToString()), LogLevel.L3_Error);
                    } catch (Exception exc) {
                        this.InternalContext.Log(exc.ToString(), LogLevel.L3_Error);
                        // response still holds the profile response at this point, so its
                        // RequestID replaces the one from the login.
                        outResult.RequestID = ((HTTP.ResponseDotNet)response)?.RequestID;
                        outResult.Error = outResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Failed to POST session login to Account Service.");
                        // Returns before the player session is stored, so a failed acknowledgement
                        // leaves the player logged out.
                        return outResult;
                    }
                }

                if((loginResult.UserID != null) && (loginResult.Token != null)) {
                    this.InternalContext.Log(string.Format("Account logged in.\nUserID: {0}", loginResult.UserID));
                    this.InternalContext.Player.Session.SessionToken = loginResult.Token;
                    this.InternalContext.Player.Session.RefreshToken = loginResult.RefreshToken;
                    // The player's UserID is the numeric profile ID when that fetch succeeded,
                    // otherwise the ID from the session body.
                    this.InternalContext.Player.UserID = outResult.UserID;
                }

                response.Dispose();

                return outResult;
            }

            /// <summary>
            /// Upgrades the current account to email and password. Without a login, an empty token
            /// is sent and the outcome is left to the service.
            /// </summary>
            public async Task<SDK.Result> Upgrade(Credential.EmailAndPassword emailAndPassword, string emailTemplate = null, string landingUrl = null, bool marketingPermission = false) {

                string token = "";

                if (this.InternalContext.LoggedIn) {
                    token = this.InternalContext.Player.Session.SessionToken;
                }

                var parameters = new PRILALIO.SDK.Account._upgrade();
                parameters.email = emailAndPassword.Email;
                parameters.password = emailAndPassword.Password;
                parameters.emailTemplate = emailTemplate;
                parameters.landingUrl = landingUrl;
                parameters.marketingPermission = marketingPermission;

                HTTP.Response response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Upgrade, parameters, null, token).SendAsync();

                var serviceResult = this.Parse(response);

                var outResult = new SDK.Result() {
                    Success = serviceResult.WasSuccessful,
                    RequestID = serviceResult.Result.request_id.ToString()
                };

                if(outResult.Success == false) {
                    outResult.Error = serviceResult.Error;
                }

                response.Dispose();
                return outResult;
            }
        }
    }
}
