/*
 * Logs in with the shadow credential. When that login is refused as NotAuthorized and AutoCreate
 * is true, it creates the shadow account first and retries once. A success goes through
 * LoginSucceeded as a shadow session with an empty disk session, so nothing is written to disk.
 */
using System;
using System.Threading.Tasks;
using PRILALIO;
using static PRILALIO.Network.HTTP;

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
			/// Logs in into a shadow account
			/// </summary>
			/// <returns>The login.</returns>
			public async Task<Result.Login> ShadowLogin()
			{
				var shadowLoginResult = await PerformLoginCall(new Credential.Shadow());

				if (!shadowLoginResult.Success)
				{
					if (shadowLoginResult.Error != Error.BaseCategory.NotAuthorized)
					{
						return CastResult<Result.Login>(shadowLoginResult);
					}
					else if (InternalContext.Config.Shadow.AutoCreate == true)
					{
						var shadowCreate = await Context.Account.Create(new Credential.Shadow());
						if (shadowCreate.Success)
						{
							shadowLoginResult = await PerformLoginCall(new Credential.Shadow());

							if (!shadowLoginResult.Success)
							{
								return CastResult<Result.Login>(shadowLoginResult);
							}
						}
						else
						{
							return CastResult<Result.Login>(shadowCreate);
						}
					}
				}

				if (shadowLoginResult.Success)
				{
					var emptySession = new _DiskSession { Session = String.Empty, Refresh = String.Empty };
					return await LoginSucceeded(shadowLoginResult, emptySession, true);
				}
				else
				{
					// Reached only on NotAuthorized with AutoCreate not true; the null lets
					// Startup go on to its manual-login result.
					return null;
				}
			}
		}
  }
}
