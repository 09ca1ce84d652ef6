/*
 * Holds the typed results that Account methods return, each extending SDK.Result with
 * call-specific fields.
 */
namespace PRILALIO
{
	using System;

	public static partial class SDK
	{
		public partial class Account
		{
			public static class Result
			{
				public class Create : SDK.Result
				{
					/// <summary>
					/// Filled in only after a successful create; it stays null on failure.
					/// </summary>
					public uint? UserID;
				}	

				public class Exists : SDK.Result
				{
					public bool AccountExists;
				}		

				public class Login : SDK.Result
				{
					public TrustLevel TrustLevel;
					public uint? UserID;
					public string Namespace;
					public string Token;
					public string RefreshToken;
					public DateTime? Timestamp;
					public bool? MergeRequired;
					/// <summary>
					/// Set by LoginAndRequestPasswordReset when a wrong password leads to a reset
					/// email.
					/// </summary>
					public Challenge Challenge;
				}			
			}
		}
	}
}
