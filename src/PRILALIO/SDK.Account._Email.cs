namespace PRILALIO
{
	using System;
	using System.Net.Http;
	using System.Threading.Tasks;

	using SFileIO = UnityEngine.PlayerPrefs;
	using XUnity = UnityEngine;
	using TinyJson;

	using XNetwork = Network;

	public static partial class SDK
	{
		/// <summary>
		/// This service takes care of generating a platform account which represents
		/// a user. Other services make calls using this information.
		/// </summary>
		public partial class Account : Service
		{
			/// <summary>
			/// The confirm code is sent in the emailTemplate field.
			/// </summary>
			public async Task<SDK.Result> RequestForgotEmailChange (string email, string confirmCode)
			{
				var response = await (new _RequestBuilder (this.InternalContext)
					.SetRestMethod(XNetwork.HTTP.RESTMethod.POST)
					.SetPath("/accounts/forgot-email")
					.SetBody(new 
					{
						email = email,
						emailTemplate = confirmCode
					}))
					.Send()
					.ConfigureAwait(false);
				var parse = this.Parse(response);
				var result = parse.GetResultObject();

				return result;
			}
			public async Task<SDK.Result> RequestEmailChange (string email, string confirmCode)
			{
				// Returns a default result without making any network call.
				return await Task.FromResult(new SDK.Result()).ConfigureAwait(false);
			}
		}
	}
}
