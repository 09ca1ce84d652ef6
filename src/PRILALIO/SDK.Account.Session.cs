namespace PRILALIO
{
	using System;
	using System.Threading.Tasks;
	using System.Net.Http;

	public static partial class SDK
	{
		/// <summary>
		/// This service takes care of generating a platform account which represents
		/// a user. Other services make calls using this information.
		/// </summary>
		public partial class Account : Service
		{
			internal class _DiskSession
			{
				public string Session;
				public string Refresh;
			}

			/// <summary>
			/// Copies the parsed login into a public result. The disk session and shadow flag are
			/// accepted but not used here.
			/// </summary>
			private async Task<Account.Result.Login> LoginSucceeded (_Login loginResult, _DiskSession diskSession, bool shadow)
			{
				return await Task.FromResult(new Account.Result.Login()
				{
					RequestID = loginResult.RequestID,
					Success = true,
					TrustLevel = loginResult.TrustLevel,
					UserID = loginResult.UserID,
					Namespace = loginResult.Namespace,
					Token = loginResult.Token,
					RefreshToken = loginResult.RefreshToken,
					Timestamp = loginResult.Timestamp
				});
			}
		}
	}
}
