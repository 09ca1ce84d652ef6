using System;
using System.Threading.Tasks;
using PRILALIO;
using PRILALIO.Network.HTTP;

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
			/// Log in a user using credentials. 
			/// </summary>
			/// <param name="credential">How to login the user</param>
			/// <returns>Result.Login</returns>
			public async Task<Result.Login> Login(Credential credential)
			{
				// A fresh disk session is passed so this login's tokens replace any stored ones.
				var loginResult = await PerformLoginCall(credential);

				if (loginResult.Success)
				{
					return await LoginSucceeded(loginResult, new _DiskSession(), false);
				}

				return CastResult<Result.Login>(loginResult);
			}

			/// <summary>
			/// Logs in into a shadow account
			/// </summary>
			/// <returns>The login.</returns>
			public async Task<Result.Login> ShadowLogin()
			{
				var shadowLoginResult = await PerformLoginCall(new Credential.Shadow());

				if (!shadowLoginResult.Success)
				{
					// Only NotAuthorized, meaning there is no shadow account yet, may lead to
					// auto-create; other errors are returned.
					if (shadowLoginResult.Error != Error.BaseCategory.NotAuthorized)
					{
						return CastResult<Result.Login>(shadowLoginResult);
					}
					else if (InternalContext.Config.Shadow.AutoCreate == true)
					{
						var shadowCreate = await Context.Account.Create(new Credential.Shadow());
						if (shadowCreate.Success)
						{
							// After creation the login is retried once; if it fails again that
							// error is returned.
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
					// Shadow sessions are never written to disk, so these empty values are not
					// persisted.
					var emptySession = new _DiskSession { Session = String.Empty, Refresh = String.Empty };
					return await LoginSucceeded(shadowLoginResult, emptySession, true);
				}
				else
				{
					// Null tells Startup that no shadow login happened, for example NotAuthorized
					// with AutoCreate off.
					return null;
				}
			}
		}
  }
}
