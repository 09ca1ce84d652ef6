/*
 * Finishes any successful login: stores the tokens in the context, persists them to disk for a
 * normal session and may merge a shadow account, then fetches the unviewed legal documents. Any
 * failure after the tokens are set clears the login session and returns that error as a
 * Result.Login.
 */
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
			private async Task<Result.Login> LoginSucceeded(_Login loginResult, _DiskSession diskSession, bool isShadowSession)
			{
				InternalContext.SetLoggedIn(loginResult.Token, loginResult.RefreshToken, loginResult.UserID);

				if (!isShadowSession)
				{
					diskSession.Session = loginResult.Token;
					// An empty refresh token leaves the one already in diskSession, so a login by
					// session token keeps the stored refresh token.
					if (!String.IsNullOrEmpty(loginResult.RefreshToken))
					{
						diskSession.Refresh = loginResult.RefreshToken;
					}
					InternalContext.FileIO.WriteJSON(FileIO.FilePath.SessionToken, diskSession);

					// Both flags must be exactly true for the shadow account to be checked and
					// merged.
					if (InternalContext.Config.Shadow.Enabled == true && 
					    InternalContext.Config.Shadow.AutoMerge == true)
					{
						var shadowAccountExists = await Context.Account.Exists(new Credential.Shadow());
						if (!shadowAccountExists.Success)
						{
							InternalContext.ClearLoginSession();
							return CastResult<Result.Login>(shadowAccountExists);
						}

						if (shadowAccountExists.AccountExists)
						{
							var mergeShadow = await Context.Account.Merge(new Credential.Shadow());
							if (!mergeShadow.Success)
							{
								InternalContext.ClearLoginSession();
								return CastResult<Result.Login>(mergeShadow);
							}
						}
					}
				}

				var unviewedDocs = await Context.Legal.ListUnviewedDocuments();
				if (!unviewedDocs.Success)
				{
					InternalContext.ClearLoginSession();
					return CastResult<Result.Login>(unviewedDocs);
				}

				// Telemetry is enabled only when every document has been viewed; otherwise the
				// caller gets the list in LegalDocuments.
				if (unviewedDocs.Documents.Count == 0)
                {
                    Context.Telemetry.Enable();
                }

				return new Result.Login 
				{
					Success = true,
					LegalDocuments = unviewedDocs.Documents,
					UserID = loginResult.UserID,
					SessionToken = loginResult.Token,
					TrustLevel = loginResult.TrustLevel
				};
			}
		}
  }
}
