using System;
using System.Threading.Tasks;
using PRILALIO;

namespace PRILALIO
{
  public static partial class SDK
  {
		/// <summary>
		/// Methods to control specific aspects of an Account
		/// <para>Login, create, logout, ...</para>
		/// </summary>
		public partial class Account : Service
		{
			/// <summary>
			/// Attempts to restore a previous session from disk and log the user back in. 
			/// </summary>
			public async Task<Result.Login> Startup()
			{
				// A missing or unreadable session file yields null, which skips straight to the
				// shadow attempt.
				var diskSession = InternalContext.FileIO.ReadJSON<_DiskSession>(FileIO.FilePath.SessionToken);

				if (diskSession != null)
				{
					// Null means neither stored token was accepted as authorized; any other
					// failure comes back as a result and is returned as is.
					var diskResult = await DoDiskSessionStartup(diskSession);
					if (diskResult != null)
					{
						return diskResult;
					}
					else
					{
						// Currently our SDK is unable to detect when the session 
						// is no longer valid. In the meantime, we will catch it
						// here based on a tip from a backend resource.
						InternalContext.ClearLoginSession();
						// Deleting the file keeps the next Startup from retrying tokens that were
						// just rejected.
						InternalContext.FileIO.Delete(FileIO.FilePath.SessionToken);
					}
				}

				// Shadow login is tried only after disk tokens fail, so a restored real account
				// wins over the shadow account.
				if (InternalContext.Config.Shadow.Enabled == true)
				{
					var shadowResult = await ShadowLogin();
					if (shadowResult != null)
					{
						return shadowResult;
					}
				}

				// Even on failure the caller gets the unviewed documents so they can be shown
				// before a manual login.
				var unviewedDocs = await Context.Legal.ListUnviewedDocuments();
				if (!unviewedDocs.Success)
				{
					InternalContext.ClearLoginSession();
					return CastResult<Result.Login>(unviewedDocs);
				}

				return new Result.Login
				{
					Success = false,
					Error = new Error(Error.NotAuthorized.AutomaticLoginFailure,
									  $"The {nameof(Account)}.{nameof(Startup)}() was not " +
									  "able to automatically login the user. " +
									  $"Do a manual {nameof(Account)}.{nameof(Login)}" +
									  "(Credentials) call instead", string.Empty),
					LegalDocuments = unviewedDocs.Documents,
					TrustLevel = TrustLevel.Level.Undefined
				};
			}

			private async Task<Result.Login> DoDiskSessionStartup(_DiskSession diskSession)
			{
				// The session token is tried before the refresh token; an empty value skips that
				// step.
				if (!String.IsNullOrEmpty(diskSession.Session))
				{
					var result = await PerformDiskSessionLogin(diskSession,
															   new Credential.SessionToken(diskSession.Session));
					if (result != null)
					{
						return result;
					}
				}

				if (!String.IsNullOrEmpty(diskSession.Refresh))
				{
					var result = await PerformDiskSessionLogin(diskSession,
															   new Credential.RefreshToken(diskSession.Refresh));

					if (result != null)
					{
						return result;
					}
				}

				return null;
			}

			private async Task<Result.Login> PerformDiskSessionLogin(_DiskSession diskSession,
																		Credential credential)
			{
				// NotAuthorized maps to null so the caller can fall through to the next token;
				// other errors stop the chain.
				var loginResult = await PerformLoginCall(credential);

				if (loginResult.Success)
				{
					return await LoginSucceeded(loginResult, diskSession, false);
				}
				else if (loginResult.Error != Error.BaseCategory.NotAuthorized)
				{
					return CastResult<Result.Login>(loginResult);
				}

				return null;
			}
		}
  }
}
