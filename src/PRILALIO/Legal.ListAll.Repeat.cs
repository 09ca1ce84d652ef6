/*
 * Fetches the catalogue of legal documents with a GET to /documents/list, sent without
 * SetAuthHeader, and turns each JSON entry into a _documentFrontpage with its title, mapped type,
 * language and URL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
	public static partial class SDK
	{
		public partial class Legal : Service
		{
			private async Task<_listAll> ListAll()
			{
				var response = await new _RequestBuilder(InternalContext)
									.SetRestMethod(RESTMethod.GET)
									.SetPath("/documents/list")
									.Send();

        var parse = Parse<_legalGetAllResponse>(response);
				var getResult = parse.GetResultObject<Result.GetAll>();

				var output = new _listAll();
				output.Success = getResult.Success;
				output.Error = getResult.Error;

				if (!output.Success)
				{
					return output;
				}

				output.Documents = new List<_documentFrontpage>();
				// A success with no body or no documents array yields an empty list rather than
				// null, so callers can iterate Documents once Success is checked.
				if (parse.CoreBody != null)
				{
					if (parse.CoreBody.documents != null)
					{
						foreach (var document in parse.CoreBody.documents)
						{
              output.Documents.Add(new _documentFrontpage { Title = document.title,
														   Type = GetDocumentType(document.type),
														   Language = document.language,
														   URL = document.url
														 });
						}
					}
				}
				
				return output;
			}
		}
	}
}
