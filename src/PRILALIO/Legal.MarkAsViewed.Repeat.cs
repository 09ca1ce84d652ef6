/*
 * Reads and records which legal documents the signed-in user has viewed. Both calls go to
 * /documents/viewed with an auth header and auto-login allowed: the GET returns the viewed map,
 * and the POST sends a JSON body holding the title.
 */
using System;
using System.Threading.Tasks;
using PRILALIO;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
	public static partial class SDK
	{
		public partial class Legal : Service
		{
			/// <summary>
			/// ListUnviewed calls this after a successful ListAll and checks each listed title
			/// against the keys of the returned viewed map.
			/// </summary>
			private async Task<_Viewed> GetViewed()
			{
				var response = await new _RequestBuilder(InternalContext)
									.SetPath("/documents/viewed")
									.SetAutoLoginType(LoginAndSendMode.Allowed)
									.SetAuthHeader()
									.Send();

				var parse = Parse<_Viewed>(response);
				return parse.GetResultObject<_Viewed>(true);
			}

			/// <summary>
			/// Marks the document as viewed
			/// </summary>
			/// <param name="document">Document.</param>
			public async Task<SDK.Result> MarkAsViewed(Result.Document document)
			{
				// Forwards the title and type of an existing document, such as one taken from
				// ListUnviewed.
				return await MarkAsViewed(document.Title, document.Type);
			}

			/// <summary>
			/// Marks the document as viewed
			/// </summary>
			/// <param name="title">Document title.</param>
			/// <param name="type">Document type.</param>
			public async Task<SDK.Result> MarkAsViewed(string title, global::PRILALIO.SDK.Legal.DocumentType type)
			{
				var postData = new _documentViewed();
				postData.title = title;

				var response = await new _RequestBuilder(InternalContext)
									.SetRestMethod(RESTMethod.POST)
									.SetPath("/documents/viewed")
									.SetAutoLoginType(LoginAndSendMode.Allowed)
									.SetAuthHeader()
									.SetBody(postData)
									.SetContentType(ContentType.JSON)
									.Send();

				var parse = Parse<_defaultHTTPBody>(response);
				return parse.GetResultObject<SDK.Result>(true);
			}
		}
	}
}
