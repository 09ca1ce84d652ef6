// Left out of the build (see README.md): an older generation of SDK.Account (PRILALIORoutes, SendAsync), moved here from SDK.Core.cs.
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
        public partial class Account : Service  {
            /// <summary>
            /// Holds request bodies that only Account uses; _passwordReset is the object
            /// ResetPassword serializes and posts.
            /// </summary>
            private static class _request {
                public class _passwordReset {
                    public string email;
                    /// <summary>
                    /// Left null unless ResetPassword receives a non-null template, so a request
                    /// with the default template carries only the email.
                    /// </summary>
                    public string emailTemplate;
                }
            }

            /// <summary>
            /// Short overload: the fifth argument, null, fills source, and every other optional
            /// field keeps its default, so the request carries only the credentials and the three
            /// detail fields.
            /// </summary>
            public async Task<Result.Create> Create(Credential.EmailAndPassword emailAndPassword, string language, string country, string dateOfBirth) {
                return await this.Create(emailAndPassword, language, country, dateOfBirth, null);
            }

            /// <summary>
            /// Packs the credentials, the tracking fields, the personal details and the email
            /// options into one nested _accountCreateDesc and posts it; any optional string left
            /// null goes into that body as null.
            /// </summary>
            public async Task<Result.Create> Create(Credential.EmailAndPassword emailAndPassword, string language, string country, string dateOfBirth,
                string source = null, string referer = null, string sourceService = null, string campaign = null, string medium = null, string channel = null,
                string firstName = null, string lastName = null, string addressLine1 = null, string addressLine2 = null, string city = null, string state = null, string zipCode = null, string phone = null,
                string emailTemplate = null, string landingUrl = null, string refererAccount = null, bool marketingPermission = false) {

                // Credentials and tracking fields sit at the top level, personal data under
                // details and email handling under options; this nesting is the shape the create
                // route receives.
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

                // The force=true query flag is appended to the create route on every call, and no
                // extra headers are sent.
                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Create + "?force=true", requestDesc, null).SendAsync();
                var parsedResponse = this.Parse<_accountCreateResponse>(response);
                // RequestID is read from the parsed envelope whether or not the call succeeded, so
                // a failed create can still be traced.
                var outResult = new Result.Create {
                    Success = parsedResponse.WasSuccessful,
                    RequestID = parsedResponse.Result.request_id.ToString()
                };

                // The new user ID is copied only when the call succeeded and a body came back;
                // otherwise the parser's error is handed on.
                if(outResult.Success && parsedResponse.Body != null) {
                    outResult.UserID = parsedResponse.Body.id;
                } else {
                    outResult.Error = parsedResponse.Error;
                }

                return outResult;
            }

            /// <summary>
            /// Asks the account service whether an identity is registered; only email credentials
            /// are handled. A 404 reply becomes a successful result with AccountExists false, so
            /// Success false means the lookup itself failed rather than that the account is
            /// missing.
            /// </summary>
            public async Task<Result.Exists> Exists(Credential credential) {
                var outResult = new Result.Exists();

                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                // The game namespace and launcher app ID go out as headers on every lookup; the
                // user header is added per credential type below.
                var headers = new List<KeyValuePair<string, string>>();
                headers.Add(new KeyValuePair<string, string>("x-paradox-game", this.InternalContext.Config.Namespace));
                headers.Add(new KeyValuePair<string, string>("x-paradox-launcher", this.InternalContext.Config.AppID));
                string request;

                // Only Credential.Type.Email is handled; any other type throws
                // NotSupportedException before a request is sent.
                switch (credential.CredentialType) {
                    case Credential.Type.Email:
                        var emailCredential = (Credential.Email)credential;

                        headers.Add(new KeyValuePair<string, string>("x-paradox-user", emailCredential.Email));
                        // The _exists_only flag asks the identity route for a presence check
                        // rather than the full account record.
                        request = PRILALIORoutes.Account.GetByIdentity(credential.CredentialTypeName) + "?_exists_only=true";
                        break;

                    default:
                        throw new NotSupportedException($"{credential.GetType().ToString()} is not implemented");
                }

                var response = await this.InternalContext.HTTP.GET(request,headers).SendAsync();
                var serviceResult = this.Parse(response);
                // On this route a successful reply means the identity was found.
                outResult.Success = serviceResult.WasSuccessful;
                outResult.RequestID = serviceResult.Result.request_id.ToString();

                if(outResult.Success) {
                    outResult.AccountExists = true;
                } else {
                    // Expected failure: User name does not exist
                    if(response.StatusCode == 404) {
                        // Example: an unregistered email gets a 404, which yields Success true and
                        // AccountExists false; a 500 instead keeps Success false and carries the
                        // parsed error.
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
            /// Decides whether login may proceed. An existing account gives plain success. A
            /// missing account with ImplicitCreate on passes only if the credential is an
            /// EmailAndPassword; any other type gets an InvalidInput error. Every other case
            /// returns the Exists result unchanged, so a missing account with ImplicitCreate off
            /// still comes back with Success true.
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
            /// Clears the stored player session, then performs the credential login. With shadow
            /// mode off that result is returned directly. With shadow mode on and a failed login,
            /// it first runs TryCreateSession when AutoCreate is set and then TryFetchSession; a
            /// failure from either step replaces the result.
            /// </summary>
            public async Task<Result.Login> Login(Credential credential) {
                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                // The shadow setting is read once at entry, so every branch below follows the
                // value in force when the call began.
                var doShadow = this.InternalContext.Config.Shadow.Enabled;

                // Clear the Player data upon Login
                this.InternalContext.ClearLoginSession();

                // Try to log in
                var loginResult = await this.PerformLoginCall(credential);
                // Mirrors the raw login outcome; on success PerformLoginCall has already written
                // the tokens to the player.
                var outResult = new Result.Login {
                    Success = loginResult.Success,
                    RequestID = loginResult.RequestID,
                    Error = loginResult.Error,
                    UserID = loginResult.UserID,
                    SessionToken = loginResult.Token,
                    TrustLevel = loginResult.TrustLevel
                };

                // Without shadow mode, the telemetry call is closed here and the plain login
                // result is returned.
                if(doShadow == false) {
                    await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);
                    return outResult;
                }

                // The shadow steps run only when the regular login failed; a successful login goes
                // straight to closing telemetry.
                bool doShadowLogin = (loginResult.Success == false);

                if(doShadowLogin) {
                    if(this.InternalContext.Config.Shadow.AutoCreate == true) {
                        var createResult = await this.TryCreateSession(credential);

                        // Only Error and RequestID are copied from the create check, so this Login
                        // result carries no UserID.
                        if(createResult.Success == false)
                            return new Result.Login() { Error = createResult.Error, RequestID = createResult.RequestID };
                    }

                    var fetchResult = await this.TryFetchSession(credential);

                    // When the fetch fails, the user ID from the failed login is kept and paired
                    // with the fetch error.
                    if(fetchResult.Success == false) {
                        var finalResult = new Result.Login();
                        finalResult.UserID = loginResult.UserID;
                        finalResult.Error = fetchResult.Error;
                        return finalResult;
                    }
                }

                // Telemetry Out
                await this.InternalContext.Context.Telemetry.CallCompleted(this.Name);

                // Returns the result built from the login call at the top of the method.
                return outResult;
            }

            /// <summary>
            /// Sends the credential login, with the auth type and identity as headers and a body
            /// that asks for a device session, then checks the session fields. A bad timestamp or
            /// trust level records an error. Only when no error was recorded does it fetch the
            /// profile for the numeric ID, store the tokens on the player and fire login telemetry.
            /// </summary>
            private async Task<_Login> PerformLoginCall(Credential credential) {
                var outResult = new _Login();

                var requestDesc = new {
                    totp = "",
                    device = true
                };

                // The credential type name in lower case; for example, a type named Email becomes
                // "email".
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

                    // DateTime.TryParse uses the current culture; a timestamp it cannot read
                    // leaves Timestamp at its default and marks the result as malformed.
                    if(DateTime.TryParse(sessionBody.timestamp, out timestamp)) {
                        outResult.Timestamp = timestamp;
                    } else {
                        // The ?? keeps the first error, so when both the timestamp and the trust
                        // level are bad, the timestamp message is the one reported.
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

                    // A service named as the launcher account never ends up above Account trust;
                    // any higher parsed level is lowered to Account.
                    if(this.Name == "~Launcher-Account" && outResult.TrustLevel > TrustLevel.Level.Account)
                        outResult.TrustLevel = TrustLevel.Level.Account;

                    // A parse error skips the profile lookup, the player update and the telemetry,
                    // yet Success stays true and the raw session fields are still returned.
                    if(outResult.Error == null) {
                        response = await this.InternalContext.HTTP.GET(PRILALIORoutes.Account.GetProfile, sessionBody.userid, outResult.Token).SendAsync();
                        serviceResult = this.Parse(response);

                        if(serviceResult.WasSuccessful) {
                            var bodyDict = serviceResult.InnerBody as Dictionary<string, object>;
                            // The profile's id replaces the session userid; the unboxing cast
                            // requires the parsed id to be a boxed long.
                            outResult.UserID = ((long)(bodyDict["id"])).ToString();
                        } else {
                            // Non-fatal error, move on
                            this.InternalContext.Log("Supplementary GetProfile call failed.", LogLevel.L2_Warn);
                        }

                        // Player tokens are written only when both the session userid and token
                        // are present; the UserID stored is the profile's ID when that lookup
                        // succeeded.
                        if((sessionBody.userid != null) && (outResult.Token != null)) {
                            this.InternalContext.Log(string.Format("Account logged in.\nUserID: {0}", sessionBody.userid));
                            this.InternalContext.Player.Session.SessionToken = outResult.Token;
                            this.InternalContext.Player.Session.RefreshToken = outResult.RefreshToken;
                            this.InternalContext.Player.UserID = outResult.UserID;
                        }

                        // Telemetry for standard login
                        bool trialTelemetryEnabled = true;
                        // trialTelemetryEnabled is a fixed true, so this sends telemetry only when
                        // StandardTelemetryEnabled is on; Forget starts AccountLogin without
                        // awaiting it.
                        if (this.InternalContext.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                            Forget(this.InternalContext.Context.Telemetry.AccountLogin());
                        }
                    }
                } else {
                    outResult.Error = serviceResult.Error;
                }

                // At this point response refers to the profile reply when the lookup ran, and to
                // the login reply otherwise.
                response.Dispose();
                return outResult;
            }

            /// <summary>
            /// Posts the configured shadow identity, with the credential's identity as the password
            /// hash, under the current session token. It then polls the merge task until the status
            /// is COMPLETE or FAILURE, or until too many polls return no body.
            /// </summary>
            public async Task<SDK.Result> Merge(Credential credentials) {
                // The shadow identity is sent as the full shadow-service URL of the identity
                // route, not as a bare ID.
                string falseShadowID = $"{this.InternalContext.Config.Shadow.URL}/{PRILALIORoutes.Account.GetByIdentity(credentials.CredentialTypeName)}";
                string trueAccountID = this.InternalContext.Player.UserID;
                // Taken from the player session, so a regular login must have stored a token
                // before Merge is called.
                string authToken = this.InternalContext.Player.Session.SessionToken;

                var headers = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string> ("x-paradox-auth", authToken)
                };

                var response = await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.Merge, new { password = new { hash = credentials.Identity }, shadow_identity = falseShadowID }, headers).SendAsync();
                var parsed = this.Parse<_accountMergeResponse>(response);
                // The task ID returned by the merge post is what every status poll asks about.
                var taskID = parsed.Body.task_id;
                const int maxAttempts = 100;
                int attempts = 0;

                // Polls are sent back to back, with no wait between them.
                for(; ;) {
                    var checkResponse = await this.CheckMergeStatus(taskID);
                    var checkParsed = checkResponse;

                    // Only polls with no body count toward the limit; a status other than COMPLETE
                    // or FAILURE falls through and polling simply continues.
                    if (checkParsed.Body == null) {
                        // The post-increment compares before counting, so attempts runs from 0 to
                        // 100 and the timeout result comes on the 101st empty poll.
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
            /// Fetches the merge task by ID, mirrors the success flag into Result, and on failure
            /// attaches a NotFound NoMergeTask error; Merge itself branches only on Body and its
            /// status.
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
            /// Posts a password reset for the email, adding the template only when one is given. A
            /// NotFound reply is reported as success, so the caller gets the same result whether or
            /// not the email is registered; other failures keep Success false along with the parsed
            /// error.
            /// </summary>
            public async Task<SDK.Result> ResetPassword(string email, string template = null) {
                var requestObj = new _request._passwordReset { email = email };

                if(template != null)
                    requestObj.emailTemplate = template;

                var result = this.Parse(await this.InternalContext.HTTP.POST(PRILALIORoutes.Account.PasswordReset, requestObj, null).SendAsync());

                // Success first mirrors the HTTP outcome; the NotFound check below then overrides
                // it.
                result.Result.Success = result.WasSuccessful;
                if(!result.WasSuccessful)
                    if(result.Result.Error.Category == Error.BaseCategory.NotFound)
                        result.Result.Success = true;

                return result.Result;
            }

            /// <summary>
            /// Reads the saved login session from disk, deserializes it and hands it to
            /// DoDiskSessionStartup, which also handles the case where no session exists; the whole
            /// run is bracketed by telemetry calls.
            /// </summary>
            public async Task<Result.Login> Startup() {
                // Telemetry In
                await this.InternalContext.Context.Telemetry.CallInProgress(this.Name);

                _DiskSession savedSession = null;

                try {
                    // Null file text means there is no session. Text that fails to deserialize is
                    // caught and logged, and savedSession stays null, so startup continues as if
                    // no file existed.
                    string diskSettings = this.InternalContext.FileIO.ReadText(FileIO.FilePath.LoggedInSession);
                    savedSession = diskSettings == null ? null : _JSON.DeserializeObject<_DiskSession>(diskSettings);
                } catch {
                    this.InternalContext.Log("Startup: invalid session data in disk.", LogLevel.L3_Error);
                }

                Result.Login outResult;

                // Logging only; both branches continue into the same disk startup.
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
            /// Turns the disk session into a LoginSaved credential and logs in with it; with no
            /// session it uses INVALID_LOGIN_RESULT.Login and sends no request. If shadow mode is
            /// already on, that result is returned as it is; otherwise a failure starts shadow
            /// startup. DoShadowStartup enables shadow mode before calling back here, so this
            /// recursion goes at most one level deep.
            /// </summary>
            private async Task<Result.Login> DoDiskSessionStartup(_DiskSession diskSession) {
                // A null diskSession and a null Session are both treated as having no session.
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
            /// Logs in with the saved token as the credential. A 419 reply triggers a restore PUT
            /// that carries the telemetry UUID, the namespace and the saved token and refresh
            /// token. Whichever response is current is then parsed; on success the session fields
            /// are checked as in PerformLoginCall and finished by LoginSucceeded with the disk
            /// session.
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

                // 419 is the only status that attempts a restore; every other status is parsed
                // directly.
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

                        // The restore is sent with an empty header list, so the credential headers
                        // are not carried over; the session is identified by the tokens in the
                        // body.
                        headers.Clear();
                        this.InternalContext.Log("Startup Step 2: session restoring, trying to do undocumented Account.Restore()", LogLevel.L1_Debug);
                        response = await this.InternalContext.HTTP.PUT(PRILALIORoutes.Account.Restore, requestRestore, headers).SendAsync();
                    } catch (HttpRequestException err) {
                        // If the restore throws HttpRequestException, response still holds the 419
                        // login reply, and that reply is what gets parsed below.
                        this.InternalContext.Log("HttpRequestException:", LogLevel.L3_Error);
                        this.InternalContext.Log((err.ToString()), LogLevel.L3_Error);
                        this.InternalContext.Log(("Please check Host Name: " + this.InternalContext.GetHostname(HostType.Default) + ", and your Internet connection."), LogLevel.L3_Error);
                        outResult.Error = new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Account Service sent an invalid Timestamp value");
                    }
                }

                // Success is overwritten from whichever response is current, including any value
                // set in the catch above.
                var serviceResult = this.Parse<_accountLoginResponse>(response);
                outResult.Success = serviceResult.WasSuccessful;
                outResult.RequestID = serviceResult.Result.request_id.ToString();

                if(outResult.Success) {
                    var sessionBody = serviceResult.Body.session;
                    // The session fields are copied first so that the parse errors below attach to
                    // this _Login, which LoginSucceeded then copies into the final result.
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

                    // isShadowSession is passed as false, so LoginSucceeded posts the session
                    // acknowledgement even when this disk session belongs to the shadow identity.
                    outResult = await LoginSucceeded(loginResult, diskSession, false);
                } else
                    outResult.Error = serviceResult.Error;

                response.Dispose();

                return outResult;
            }

            /// <summary>
            /// Asks the service to create a shadow identity of the configured credential type for
            /// the namespace, then reads the shadow session file. It enables shadow mode, runs disk
            /// startup with that session, and merges afterwards when configured to.
            /// </summary>
            private async Task<Result.Login> DoShadowStartup() {
                var requestObj = new {
                        namespace_name = this.InternalContext.Config.Namespace,
                        type = new {
                            name = this.InternalContext.Config.Shadow.Credential.ToString().ToUpper()
                        }
                };

                // The shadow service URL is sent in a spoof header on the create call.
                var requestHeaders = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string> ("x-paradox-shadow-spoof", this.InternalContext.Config.Shadow.URL)
                };

                // The status is only logged: 201 and any other code both go on to login, so a
                // failed create does not stop startup.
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
                    // As in Startup, a missing or unreadable file leaves the shadow session null.
                    shadowSavedSession = diskSettings == null ? null : _JSON.DeserializeObject<_DiskSession>(diskSettings);
                } catch {
                    this.InternalContext.Log("Startup Shadow: invalid session data in disk.", LogLevel.L2_Warn);
                }

                // If no valid session exists, log into shadow identity
                if(String.IsNullOrEmpty(shadowSavedSession?.Session))
                    this.InternalContext.Log("Startup Shadow: no disk session", LogLevel.L1_Debug);
                else
                    this.InternalContext.Log("Startup Shadow: disk session found", LogLevel.L1_Debug);

                // This must be set before DoDiskSessionStartup; with it on, a failed shadow login
                // is returned instead of starting shadow startup a second time.
                this.InternalContext.Config.Shadow.Enabled = true;
                // A null shadowSavedSession yields the invalid login result without any request
                // being sent.
                var outResult = await this.DoDiskSessionStartup(shadowSavedSession);

                // Merge logic
                if(this.InternalContext.Config.Shadow.AutoMerge == true && (this.InternalContext.Config.Shadow.Merge_IfAccountEmpty || !outResult.Success)) {
                    // A merge runs only with AutoMerge on, and then only when Merge_IfAccountEmpty
                    // is set or the shadow login failed; the value returned below is the shadow
                    // login result, whatever the merge outcome.
                    this.InternalContext.Log("Starting Merge");
                    await this.Merge(this.InternalContext.Config.Shadow.Credential);
                }

                return outResult;
            }

            /// <summary>
            /// Builds the Login result from the session, fetches the profile for the numeric ID,
            /// fires telemetry and caps launcher trust. It acknowledges the session with a
            /// LoginAcks post unless this is a shadow session, then stores the tokens on the
            /// player. If that post throws, the method returns early with an error, before any
            /// player tokens are stored.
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

                // The profile is fetched with the session's user ID and token; a failure is only
                // logged.
                var response = await this.InternalContext.HTTP.GET(PRILALIORoutes.Account.GetProfile, loginResult.UserID, loginResult.Token).SendAsync();
                var serviceResult = this.Parse(response);

                // Telemetry for login-from-disk
                bool trialTelemetryEnabled = true;
                if (this.InternalContext.Config.StandardTelemetryEnabled == trialTelemetryEnabled) {
                    Forget(this.InternalContext.Context.Telemetry.AccountLogin());
                }

                if(serviceResult.WasSuccessful) {
                    var bodyDict = serviceResult.InnerBody as Dictionary<string, object>;
                    // On success the profile's numeric ID replaces the session user ID, and
                    // LegalDocuments is cleared to null.
                    outResult.UserID = ((long)(bodyDict["id"])).ToString();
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

                        // A failed acknowledgement only logs the raw response; it does not mark
                        // the login as failed.
                        if(serviceResult.WasSuccessful == false)
                            this.InternalContext.Log((((HTTP.ResponseDotNet)response).RawResponse.ToString()), LogLevel.L3_Error);
                    } catch (Exception exc) {
                        this.InternalContext.Log(exc.ToString(), LogLevel.L3_Error);
                        // The cast expects a ResponseDotNet, and the ?. passes null through when
                        // response is null; the RequestID may come from the profile reply.
                        outResult.RequestID = ((HTTP.ResponseDotNet)response)?.RequestID;
                        outResult.Error = outResult.Error ?? new Error(
                            Error.BaseCategory.InvalidNetworkResponse,
                            Error.InvalidNetworkResponse.MalformedJSON,
                            "Failed to POST session login to Account Service.");
                        return outResult;
                    }
                }

                // Tokens come from loginResult and the user ID from outResult, so the profile's ID
                // is stored when that lookup succeeded.
                if((loginResult.UserID != null) && (loginResult.Token != null)) {
                    this.InternalContext.Log(string.Format("Account logged in.\nUserID: {0}", loginResult.UserID));
                    this.InternalContext.Player.Session.SessionToken = loginResult.Token;
                    this.InternalContext.Player.Session.RefreshToken = loginResult.RefreshToken;
                    this.InternalContext.Player.UserID = outResult.UserID;
                }

                response.Dispose();

                return outResult;
            }

            /// <summary>
            /// Posts the email, password and email options to upgrade the current account, sending
            /// the session token when logged in and an empty string otherwise.
            /// </summary>
            public async Task<SDK.Result> Upgrade(Credential.EmailAndPassword emailAndPassword, string emailTemplate = null, string landingUrl = null, bool marketingPermission = false) {

                string token = "";

                // When not logged in, the token stays the empty string initialized above.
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

                // RequestID is taken from the envelope whether the call succeeded or not; the
                // error is attached only on failure.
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
