/*
 * Fetches legal documents: the privacy text, the terms of use, all notices, or any title and type.
 * Each path ends in the private DownloadDocument, which fills a missing URL by matching title and
 * type in the ListAll listing, then downloads it and wraps the text in a Result.Get. GetAllOfType
 * walks the listing itself, keeping entries of one type and language, downloading each and sorting
 * them by title.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
  public static partial class SDK
  {
    public partial class Legal : Service
		{
			public async Task<Result.Get> GetPrivacy(ISO.Language? lang = null)
			{
				// No URL is set, so the title "privacy" and the type must match a listed document
				// for DownloadDocument to find one.
				var document = new _documentFrontpage
				{
					Type = DocumentType.Privacy,
					Title = "privacy"
				};

				return await DownloadDocument(document, lang);
			}

			/// <returns>The terms of use</returns>
			/// <param name="lang">Language if the document is available on multiple languages</param>
			public async Task<Result.Get> GetTermsOfUse(ISO.Language? lang = null)
			{
				var document = new _documentFrontpage
                {
                    Type = DocumentType.TermsOfUse,
                    Title = "terms-of-use"
                };

				return await DownloadDocument(document, lang);
			}

			/// <summary>
			/// Gets all notices alphabetically
			/// </summary>
			/// <param name="lang">Optional language</param>
			/// <returns>Result.GetAll</returns>
			public async Task<Result.GetAll> GetNotices(ISO.Language? lang = null)
			{
				// Without a language, only notices in the context's current language are kept.
				return await GetAllOfType(DocumentType.Notice, lang ?? InternalContext.GetCurrentLanguage());
			}

			private async Task<Result.GetAll> GetAllOfType(DocumentType type, ISO.Language lang)
			{
				var get = await ListAll();

				if (!get.Success)
				{
					return CastResult<Result.GetAll>(get);
				}

				var output = new Result.GetAll();
				output.Success = true;
				output.Documents = new List<Result.Document>();

				foreach(var document in get.Documents)
				{
					// Type and language must both match exactly, so an entry in another language
					// is skipped even when its type fits.
					if (document.Type != type)
						continue;
					else if (lang != document.Language)
						continue;

					var dl = await DownloadDocument(document, lang);

					if (!dl.Success)
					{
						// The first failed download ends the loop, so earlier successful downloads
						// are dropped and Documents is null.
						output.Success = false;
						output.Error = dl.Error;
						output.Documents = null;
						return output;
					}
					else
						output.Documents.Add(dl.Document);
				}

				// Zero matches, such as no notice in the requested language, is reported as a
				// failure, not as an empty success.
				if (output.Documents.Count == 0)
				{
					output.Success = false;
					output.Error = new Error(Error.Legal.NoDocumentOfType, 
					                         "Service returned no open access documents of given type, or locale");
				}
				else
				{
					output.Documents.Sort( delegate(Result.Document A, Result.Document B) 
				    {
				        return string.Compare(A.Title, B.Title);
				    } );
				}
				
				return output;
			}

			public async Task<Result.Get> DownloadDocument(string title, 
			                                               DocumentType type, 
			                                               ISO.Language? lang = null)
			{
				var document = new _documentFrontpage
				{
					Title = title,
					Type = type
				};

				return await DownloadDocument(document, lang);
			}

			private async Task<Result.Get> DownloadDocument(_documentFrontpage document, ISO.Language? lang = null)
			{
				// A document made from a title and type alone takes its URL from the listing.
				if (document.URL == null)
				{
					var listing = await ListAll();
					if (!listing.Success)
					{
						return CastResult<Result.Get>(listing);
					}
					// Find takes the first entry with the same title and type, and language plays
					// no part. With no match the URL stays null.
					document.URL = listing.Documents.Find(d => d.Title == document.Title && d.Type == document.Type)?.URL;
				}

				var download = await new _RequestBuilder(InternalContext).Download(document.URL);

				if (!download.Success)
				{
					return WrapResult<Result.Get>(download);
				}

				var output = new Result.Get();
				output.Success = true;
				// Language is the requested one or the context's current one, not the language the
				// listing gave.
				output.Document = new Result.Document 
				{
					Title = document.Title,
					Type = document.Type,
					Language = lang ?? InternalContext.GetCurrentLanguage()
				};

				output.Document.Text = download.ParseResponse();
				
				return output;
			}
		}
  }
}
