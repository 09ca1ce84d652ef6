namespace PRILALIO
{
	using System;
	using System.Net.Http;

	public static partial class SDK
	{
		/// <summary>
		/// This service takes care of generating a platform account which represents
		/// a user. Other services make calls using this information.
		/// </summary>
		public partial class Account : Service
		{
			/// <summary>
			/// Internal carrier for parsed session fields, which are copied into
			/// Account.Result.Login.
			/// </summary>
			internal class _Login : SDK.Result
			{
				public TrustLevel TrustLevel;
				public uint? UserID;
				public string Namespace;
				public string Token;
				public string RefreshToken;
				public DateTime? Timestamp;
			}
		}
	}
}
