/*
 * Implements the Account service's server calls for creating accounts, checking whether an account
 * exists, logging in, merging accounts and requesting a password reset. Every call follows the
 * same path: it builds a request with _RequestBuilder over InternalContext, sends it, hands the
 * response to Parse, and reads a typed result from the parser. A failed result is returned as-is
 * before any fields are filled in. Login runs PerformLoginCall, which copies the session fields,
 * and then LoginSucceeded, which builds the public result. Merge starts a server-side task and
 * then polls its status once per second.
 */
namespace PRILALIO
{
	using System;
	using System.Threading.Tasks;
	using System.Net.Http;

	using XNetwork = Network;

	public static partial class SDK
	{
		/// <summary>
		/// This service takes care of generating a platform account which represents
		/// a user. Other services make calls using this information.
		/// </summary>
		public partial class Account : Service
		{
			/// <summary>
			/// Convenience overload that forwards to the full Create with every analytics field,
			/// personal detail and option set to null, and marketingPermission set to false.
			/// </summary>
			public async Task<Account.Result.Create> Create (Credential.EmailAndPassword emailAndPassword, string language, string country, string dateOfBirth)
			{
				return await this.Create (emailAndPassword, language, country, dateOfBirth, source: null, referer: null, sourceService: null, campaign: null, medium: null, channel: null,  
					firstName: null, lastName: null, addressLine1: null, addressLine2: null, city: null, state: null, zipCode: null, phone: null, emailTemplate: null, landingUrl: null, refererAccount: null, marketingPermission: false)
					.ConfigureAwait(false);
			}
		
			/// <summary>
			/// Creates an account using an email and password, with a language and country, playing the confirmation email.
			/// </summary>
			/// <param name="emailAndPassword">Email and password.</param>
			/// <param name="language">Language. A two-letter code of the user's preferred language (ISO 639-1). This language will be associated with the account, and will be the language used for the verification email.</param>
			/// <param name="country">Country. A two-letter code of the user's country of residence (ISO 3166-1). This determines product availability.</param>
			/// <param name="dateOfBirth">(Optional) User's date of birth in the format 'YYYY-MM-DD'.</param>
			/// <param name="source">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="referer">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="sourceService">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="campaign">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="medium">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="channel">(Optional) Attribute collected from deep analytics.</param>
			/// <param name="firstName">User's first name.</param>
			/// <param name="lastName">User's last name.</param>
			/// <param name="addressLine1">User's address line 1.</param>
			/// <param name="addressLine2">User's address line 2.</param>
			/// <param name="city">User's city of residence.</param>
			/// <param name="state">User's state of residence.</param>
			/// <param name="zipCode">User's zipcode of residence.</param>
			/// <param name="phone">User's phone number.</param>
			/// <param name="emailTemplate">Email template.</param>
			/// <param name="landingUrl">Landing URL.</param>
			/// <param name="marketingPermission">(Optional) If the player has been informed of and given their explicit concent for recivng our marketing material.</param>
			public async Task<Account.Result.Create> Create 
			(
				Credential.EmailAndPassword emailAndPassword, 

				string language, 
				string country, 
				string dateOfBirth, 

				string source,
				string referer,
				string sourceService,
				string campaign,
				string medium,
				string channel,

				string firstName,
				string lastName,
				string addressLine1,
				string addressLine2,
				string city,
				string state,
				string zipCode,
				string phone,
				string emailTemplate,
				string landingUrl,
				string refererAccount,
				bool marketingPermission
			)
			{		
				// Email, password and the analytics fields sit at the top level of the body.
				// Language, country, birth date and personal details nest under details. Template,
				// landing URL, referring account and marketing permission nest under options.
				var accountCreate = new _accountCreateDesc ()
				{
					email = emailAndPassword.Email,
					password = emailAndPassword.Password,

					source = source,
					referer = referer,
					sourceService = sourceService,
					campaign = campaign,
					medium = medium,
					channel = channel,

					details = new _accountCreateDesc._details ()
					{
						language = language,
						country = country,
						dateOfBirth = dateOfBirth,

						firstName = firstName,
						lastName = lastName,
						addressLine1 = addressLine1,
						addressLine2 = addressLine2,
						city = city,
						state = state,
						zipCode = zipCode,
						phone = phone
					},

					options = new _accountCreateDesc._options () 
					{
						emailTemplate = emailTemplate,
						landingUrl = landingUrl,
						refererAccount = refererAccount,
						marketingPermission = marketingPermission
					}
				};	

				// A POST to accounts with a JSON body and no auth header, since the account does
				// not exist yet.
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("accounts")
					.SetBody(accountCreate)
					.SetContentType(XNetwork.HTTP.ContentType.JSON))
					.Send()
					.ConfigureAwait (false);
				// ParseResponse gives the body typed as _accountCreateResponse, and
				// GetResultObject gives the success or error result that the caller receives.
				var parse = this.Parse<_accountCreateResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject<Account.Result.Create>();

				// On failure the result goes back with UserID unset and no telemetry is sent.
				if (!result.Success)
				{
					return result;
				}

				result.UserID = jsonResponse.id;

				// The telemetry task is handed to Forget rather than awaited, so the caller is not
				// held up by it.
				if (this.InternalContext.Config.StandardTelemetryEnabled == true)
				{
					Forget(	this.Context.Telemetry.AccountCreate ());
				}

				return result;
			}

			public async Task<Account.Result.Create> Create 
			(
				Credential.Shadow shadowCredential
			)
			{		
				// Same flow as the email Create, except that the shadow credential itself is the
				// JSON body and the path is /accounts/shadow.
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("/accounts/shadow")
					.SetBody(shadowCredential)
					.SetContentType(XNetwork.HTTP.ContentType.JSON))
					.Send()
					.ConfigureAwait (false);
				var parse = this.Parse<_accountCreateResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject<Account.Result.Create>();

				if (!result.Success)
				{
					return result;
				}

				result.UserID = jsonResponse.id;

				if (this.InternalContext.Config.StandardTelemetryEnabled == true)
				{
					Forget(this.Context.Telemetry.AccountCreate ());
				}

				return result;
			}

			public async Task<Account.Result.Exists> Exists 
			(
				Credential credential
			)
			{
				// The first attempt is the PUT session request. If it succeeds, the credential
				// belongs to an existing account.
				var applyResult = await TryFetchSession (credential).ConfigureAwait(false);

				if (applyResult.Success == true)
				{
					var result = CastResult<Account.Result.Exists>(applyResult);
					result.AccountExists = true;
					return result;
				}
				else if (applyResult.Error == Error.NotFound.NoAccount || applyResult.Error == Error.BaseCategory.NotAuthorized)
				{
					// When the first attempt fails with NoAccount or NotAuthorized, it tries again
					// with the GET session request before deciding.
					applyResult = await TryCreateSession (credential).ConfigureAwait(false);

					if (applyResult.Success == true)
					{
						var result = CastResult<Account.Result.Exists>(applyResult);
						result.AccountExists = true;
						return result;
					}
					else if (applyResult.Error == Error.NotFound.NoAccount || applyResult.Error == Error.BaseCategory.NotAuthorized)
					{
						// Both attempts reported NoAccount or NotAuthorized, so the check itself
						// succeeds with AccountExists false and no error.
						return new Account.Result.Exists()
						{ 
							Success = true, 
							AccountExists = false, 
							Error = null
						};
					} 
					else
					{
						// Any other error from the second attempt is passed through with
						// AccountExists false. Callers must check Success before trusting
						// AccountExists.
						var result = CastResult<Account.Result.Exists>(applyResult);
						result.AccountExists = false;
						return result;
					}
				}
				else
				{
					var result = CastResult<Account.Result.Exists>(applyResult);
					result.AccountExists = false;
					return result;				
				}
			}
			
			/// <summary>
			/// Sends a PUT to accounts/sessions, with the namespace added to the path and the
			/// credential as auth header. The parsed body is discarded and only the status result
			/// is returned. PerformLoginCall sends the same request but also reads the session.
			/// </summary>
			public async Task<SDK.Result> TryFetchSession (Credential credential)
			{
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.PUT)
					.SetPath("accounts/sessions")
					.AddNamespaceToPath()
					.SetAuthHeader(credential))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse<_accountLoginResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject<SDK.Result>();

				return result;
			}		
			
			/// <summary>
			/// Same as TryFetchSession but uses GET. Exists calls it only as the second attempt.
			/// </summary>
			public async Task<SDK.Result> TryCreateSession (Credential credential)
			{
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.GET)
					.SetPath("accounts/sessions")
					.AddNamespaceToPath()
					.SetAuthHeader(credential))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse<_accountLoginResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject<SDK.Result>();

				return result;
			}									
			public async Task<Account.Result.Login> Login (Credential credential)
			{
				// A failed login is cast to the public Login result without touching disk.
				var _loginResult = await PerformLoginCall (credential).ConfigureAwait(false);
				if (_loginResult.Success == false)
				{
					return CastResult<Account.Result.Login>(_loginResult);
				}

				// Check and see if we are already stored, and should not save to disk
				_DiskSession _diskSession = this.InternalContext.FileIO.ReadJSON<_DiskSession>(FileIO.FilePath.SessionToken);
				// A missing session file is replaced by one with empty strings, so LoginSucceeded
				// never receives null.
				if (_diskSession == null)
				{
					_diskSession = new _DiskSession() {Session=string.Empty, Refresh=string.Empty};
				}

				bool isShadow = credential is Credential.Shadow;
				var loginResult = await LoginSucceeded(_loginResult, _diskSession, isShadow).ConfigureAwait(false);

				return loginResult;
			}

			/// <summary>
			/// Sends the session PUT and, on success, copies the session's trust level, user id,
			/// namespace, tokens and timestamp into a _Login.
			/// </summary>
			private async Task<_Login> PerformLoginCall (Credential credential)
			{
				var response = await(new _RequestBuilder(this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.PUT)
					.SetPath("accounts/sessions")
					.AddNamespaceToPath()
					.SetAuthHeader(credential))
					.Send()
					.ConfigureAwait (false);
				var parse = this.Parse<_accountLoginResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject<_Login>();

				if (!result.Success)
				{
					return result;
				}

				// A successful response without a session object yields a success result whose
				// session fields are all unset.
				if (jsonResponse.session != null)
				{
					// Setup for Session Tokens
					if (jsonResponse.session.trustLevel != null && jsonResponse.session.trustLevel.name != null)
					{
						// The trust level is set only when a name is present; otherwise it keeps
						// its default.
						result.TrustLevel = TrustLevel.GetTrustLevel (jsonResponse.session.trustLevel.name); 
					}

					result.UserID = jsonResponse.session.userid;
					result.Namespace = jsonResponse.session.@namespace;
					result.Token = jsonResponse.session.token;
					result.RefreshToken = jsonResponse.session.refresh_token;
					DateTime dt;

					// DateTime.TryParse uses the current culture. An unparseable timestamp is
					// logged and set to null, but the login still counts as a success.
					if (DateTime.TryParse(jsonResponse.session.timestamp, out dt))
					{
						result.Timestamp = dt;
					}
					else
					{
						this.Log("Error parsing timestamp in Account.Create result. Invalid format: " + jsonResponse.session.timestamp, LogLevel.L3_Error);
						result.Timestamp = null;
					}
				}

				return result;
			}

			public async Task<SDK.Result> Merge(Credential credentials)
			{
				string taskID = string.Empty;

				// SetAuthHeader with no argument uses the current session, while the credentials
				// of the other account travel in the JSON body.
				var response = await (new _RequestBuilder(this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("/accounts/merge")
					.SetAuthHeader()
					.SetBody(credentials)
					.SetContentType(XNetwork.HTTP.ContentType.JSON))
					.Send()
					.ConfigureAwait (false);
				var parse = this.Parse<_accountMergeResponse>(response);
				var jsonResponse = parse.ParseResponse ();
				var result = parse.GetResultObject();

				if (!result.Success)
				{
					return result;
				}

				taskID = jsonResponse.task_id;

				// The loop exits only when a status request fails, which breaks out and returns
				// that failure, or when the status reads "success" or "failed". Any other status
				// waits 1000 ms and polls again.
				while (true)
				{
					var mergeStatusResult = await CheckMergeStatus(taskID).ConfigureAwait(false);

					var innerResult = mergeStatusResult.GetResultObject();
					if (!innerResult.Success)
					{
						result = innerResult;
						break;								
					}

					var mergeStatusResponse = mergeStatusResult.ParseResponse();

					if (mergeStatusResponse.status == "success")
					{
						// A fresh success result is built, so the merge request's RequestID is not
						// carried over.
						return new SDK.Result()
						{
							Success = true
						};
					}
					else if (mergeStatusResponse.status == "failed")
					{
						// A "failed" status becomes a ComplexMerge error whose detail is the
						// status response serialized back to JSON.
						return new SDK.Result()
						{
							RequestID = innerResult.RequestID,
							Success = false,
							Error = new Error(Error.DuplicateEntry.ComplexMerge, 
								"Conflicting entries within the merging accounts found, simple merge is not possible",
								TinyJson.JSONWriter.ToJson(mergeStatusResponse))
						};
					}

					await Task.Delay(1000).ConfigureAwait(false);
				}

				// Reached only through the break, with result holding the failed status request's
				// result.
				return result;
			}

			/// <summary>
			/// Returns the parser unparsed, so Merge can check the result before calling
			/// ParseResponse.
			/// </summary>
			private async Task<_PRILALIOResponseParser<_accountMergeStatusResponse>> CheckMergeStatus (string taskID)
			{
				var response = await (new _RequestBuilder(this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.GET)
					.SetPath("/accounts/merge/status")
					.AddToPath(taskID)
					.SetAuthHeader())
					.Send()
					.ConfigureAwait (false);				
				var parse = this.Parse<_accountMergeStatusResponse>(response);
				return parse;
			}

			struct _request
			{
				/// <summary>
				/// Request body for RequestPasswordChange, holding the address and the email
				/// template.
				/// </summary>
				public struct _passwordReset
				{
					public string email;
					public string emailTemplate;
				}
			}

			/// <summary>
			/// A POST to accounts/password-reset with no auth header and no content type set.
			/// SendPasswordResetEmail uses the same path and body fields.
			/// </summary>
			public async Task<SDK.Result> RequestPasswordChange (string email, string template)
			{
				var obj = new Account._request._passwordReset ();
				obj.email = email;
				obj.emailTemplate = template;

				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("accounts/password-reset")
					.SetBody(obj))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse(response);
				var result = parse.GetResultObject();
				return result;
			}
		}
	}
}
