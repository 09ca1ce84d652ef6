/*
 * Handles two profile calls that need the current session: deleting the account and updating its
 * language, country and birth date. Deletion does local and secondary cleanup only after the
 * server confirms it.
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
			public async Task<SDK.Result> DeleteAccount ()
			{
				// A DELETE to accounts, authenticated with the current session.
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.DELETE)
					.SetPath("accounts")
					.SetAuthHeader())
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse(response);
				var result = parse.GetResultObject();

				// Player data is cleared and the NSJS delete is attempted only after the server
				// reports success.
				if (result.Success == true)
				{
					this.ClearPlayerData ();
					
					string nsjs;
					try
					{
						// A failure of the NSJS call is only logged and does not change the
						// returned result.
						nsjs = await this.Context.Network.NSJS.DeleteAccount ().ConfigureAwait (false);
						this.Log("PRILALIO_DeleteAccount -> " + nsjs);
					}
					catch (System.Exception e)
					{
						this.Log (e.Message, LogLevel.L3_Error);
					}
				}
				return result;
			}

			public async Task<SDK.Result> UpdateDetails (string language, string country, string dateOfBirth)
			{
				// A PUT to accounts/details that sends all three fields as JSON, including any
				// that are null.
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.PUT)
					.SetPath("accounts/details")
					.SetAuthHeader()
					.SetContentType(XNetwork.HTTP.ContentType.JSON)
					.SetBody(new 
					{
						language=language,
						country=country,
						dateOfBirth=dateOfBirth
					}))
					.Send()
					.ConfigureAwait(false);					
				var parse = this.Parse(response);
				var result = parse.GetResultObject();
				return result;
			}
		}
	}
}
