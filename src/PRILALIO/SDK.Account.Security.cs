/*
 * Wraps two NSJS network calls that each take a password, logging the reply text.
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
			public async Task<SDK.Result> SnooperProtect (string password)
			{
				// Returns a default-constructed result if the call completes. Any exception is
				// caught, its message logged, and a result with Success false is returned.
				try
				{
					string nsjs = await this.Context.Network.NSJS.SnooperProtect (password).ConfigureAwait (false);
					this.Log ("PRILALIO_SnooperProtect -> " + nsjs);

					return new SDK.Result ();
				}
				catch (Exception e)
				{
					this.Log (e.Message, LogLevel.L3_Error);
					return new SDK.Result()
					{
						Success = false
					}; 
				}
			}


			public async Task<SDK.Result> SnooperUnprotect (string password)
			{
				// Same handling as SnooperProtect: a default-constructed result if the call
				// completes, or a logged exception and Success false.
				try
				{
					string nsjs = await this.Context.Network.NSJS.SnooperUnprotect (password).ConfigureAwait (false);
					this.Log ("PRILALIO_SnooperUnprotect -> " + nsjs);

					return new SDK.Result ();
				}
				catch (Exception e)
				{
					this.Log (e.Message, LogLevel.L3_Error);
					return new SDK.Result()
					{
						Success = false
					}; 
				}
			}
		}
	}
}
