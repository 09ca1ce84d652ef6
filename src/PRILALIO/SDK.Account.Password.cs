/*
 * Layers saved-credential handling on top of the plain Login, and adds password reset and password
 * change calls. The savePassword overload picks which credential to log in with, based on what is
 * stored at Password_EmailAndPassword: a saved email and password record, a token record, or
 * nothing. When SslLoginEnabled is set, that file may be deleted afterwards. ChangePassword writes
 * the same file on success, and LoginAndRequestPasswordReset turns a wrong-password failure into
 * an email-verification challenge.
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
			public async Task<Account.Result.Login> Login (Credential credential, bool savePassword)
			{
				Account.Result.Login result = null;
				try
				{
					// If we don't have to save the password, we can just login
					if (savePassword == false)
					{
						result = await Login (credential).ConfigureAwait(false);
					}
					else
					{
						var cr = credential as Credential.EmailAndPassword;
						if (cr == null)
						{
							// Credentials other than email and password skip the saved-file logic.
							result = await Login (credential).ConfigureAwait(false);
						}
						else
						{
							// The file is first read as a saved email and password record. Only if
							// that yields null is the same file read as a token record.
							var pwCredentials = this.InternalContext.FileIO.ReadJSON<Credential.EmailAndPassword._Saved>(FileIO.FilePath.Password_EmailAndPassword);
							if (pwCredentials == null)
							{
								// Read the password token
								var pwTokenCredentials = this.InternalContext.FileIO.ReadJSON<Credential.EmailAndPassword._Token>(FileIO.FilePath.Password_EmailAndPassword);
								if (pwTokenCredentials == null)
								{
									result = await Login (credential).ConfigureAwait(false);
								}
								else
								{
									// A stored token is combined with the given password object
									// through SaveToken, and the login uses the resulting saved
									// credentials instead of the passed ones.
									pwCredentials = cr.password.SaveToken(pwTokenCredentials);
									result = await Login (pwCredentials).ConfigureAwait(false);
								}
							}
							else
							{
								// savePassword is true on this branch. The saved record is used if
								// its password is valid or if it was itself stored with
								// savePassword true.
								if (pwCredentials.HasValidPassword() == true || pwCredentials.savePassword == savePassword)
								{
									result = await Login (pwCredentials).ConfigureAwait(false);
								}
								else
								{
									// Because savePassword is always true here, GenerateNewToken
									// is always requested.
									var additionalRequirements = AdditionalRequirements.None;
									if (savePassword == true)
									{
										additionalRequirements |= AdditionalRequirements.GenerateNewToken;	
									}


									// The typed credential is validated against the server. On
									// success, the login uses the credential that validation
									// returns.
									var validateResult = await Credential.EmailAndPassword.ValidateCredentials
									(
										cr, 
										this.InternalContext, 
										additionalRequirements
									)
									.ConfigureAwait(false);

									if (validateResult.Success == false)
									{
										result = CastResult<Account.Result.Login>(validateResult);
									}
									else
									{
										result = await Login (validateResult.Credential).ConfigureAwait(false);
									}
								}
							}
						}
					}
				}
				catch (FormatException e)
				{
					// Only a FormatException thrown from any branch is turned into an
					// InvalidFormat failure; other exception types propagate to the caller.
					result = new Account.Result.Login();
					result.Success = false;
					result.Error = new Error(Error.Parsing.InvalidFormat, "FormatException from Login. Account.Password.cs", e.Message);
				}

				// This is used to convert password into a token so that we can support logging out
				if 
				(
					this.InternalContext.Config.SslLoginEnabled == true
					&& 
					(savePassword == false || result.Success == false) // If we save the password don't generate a new token
				)
				{

					// The file is deleted only when the password object is not a token. For
					// example, with SslLoginEnabled set, savePassword false and a plain password,
					// the file is deleted even after a successful login.
					var cr = credential as Credential.EmailAndPassword;
					if (cr != null && typeof(Credential.EmailAndPassword._Token).IsAssignableFrom(cr.password.GetType()) == false)
					{
						this.InternalContext.FileIO.Delete(FileIO.FilePath.Password_EmailAndPassword);
					}
				}

				return result;
			}
		
			public async Task<Account.Result.Login> LoginAndRequestPasswordReset (Credential.EmailAndPassword emailPass)
			{
				var result = await Login (emailPass).ConfigureAwait(false);
				// The error is compared as an Enum against Error.PermissionDenied.Password, so
				// only a wrong password triggers the reset email.
				if (result.Error == (Enum)Error.PermissionDenied.Password)
				{
					// The reset request is sent with an empty email template.
					var pwResult = await this.RequestPasswordChange(emailPass.Email, String.Empty).ConfigureAwait(false);
					if (pwResult.Success == true)
					{
						// On a successful reset request, the failed login is reported as a success
						// carrying the VerifyEmailForReset challenge. That challenge also replaces
						// all of the service's active challenges.
						result.Challenge = Challenge.VerifyEmailForReset;
						this.ActiveChallenges = new [] {Challenge.VerifyEmailForReset};
						result.Success = true;
						result.Error = null;
					}
					else
					{
						// If the reset request fails, its error replaces the original password
						// error.
						var r = SDK.CastResult<Account.Result.Login>(pwResult);
						result.Error = r.Error;
						result.Success = false;
					}
				}

				return result;
			}

			public async Task<SDK.Result> ChangePassword (Credential.EmailAndPassword credential)
			{
				// The same credential supplies both the auth header and the password sent in the
				// body.
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.PUT)
					.SetPath("accounts/password")
					.SetAuthHeader(credential)
					.SetBody(new {password=credential.Password})
					.SetContentType(XNetwork.HTTP.ContentType.JSON))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse(response);
				var result = parse.GetResultObject();

				if (result.Success == true)
				{
					// On success the credential is written to Password_EmailAndPassword, the file
					// that Login with savePassword reads later.
					this.InternalContext.FileIO.Save(FileIO.FilePath.Password_EmailAndPassword, credential);
				}

				return result;
			}		

			public async Task<SDK.Result> SendPasswordResetEmail (string email, string template)
			{
				var packet = new
				{
					email = email,
					emailTemplate = template
				};

				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("accounts/password-reset")
					.SetBody(packet))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse(response);
				var result = parse.GetResultObject();

				return result;
			}		
		}
	}
}
