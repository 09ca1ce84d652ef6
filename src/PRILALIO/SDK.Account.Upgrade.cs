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
			/// Upgrades a shadow account to an email and password account. 
			/// </summary>
			public async Task<SDK.Result> Upgrade(Credential.EmailAndPassword emailAndPassword,
			                                  string emailTemplate,
			                                  string landingUrl,
			                                  bool marketingPermission)
			{
				var body = new _upgrade();
				body.email = emailAndPassword.Email;
				body.password = emailAndPassword.Password;
				body.emailTemplate = emailTemplate;
				body.landingUrl = landingUrl;
				body.marketingPermission = marketingPermission;

				// Sent with the current session's auth header, so the shadow account must be
				// logged in first.
				var response = await new _RequestBuilder(InternalContext)
										.SetRestMethod(RESTMethod.POST)
										.SetPath("/accounts/credentials")
										.SetAuthHeader()
										.SetBody(body)
										.SetContentType(ContentType.JSON)
										.Send();

				var parse = Parse(response);

				// The parsed body is not used; only the generic success or error is returned.
				var result = parse.ParseResponse();
				var resultObject = parse.GetResultObject<SDK.Result>();

				return resultObject;
			}
		}
  }
}
