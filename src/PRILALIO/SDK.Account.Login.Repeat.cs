// Left out of the build (see README.md): a third copy of Account.Login (SDK.Account.Account.cs holds the one built), moved here from SDK.Account.ShadowLogin.cs.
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
		}
  }
}
