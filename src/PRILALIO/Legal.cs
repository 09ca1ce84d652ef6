/*
 * Fetches legal documents (privacy policies, terms of use and notices) from the server by type and
 * language, and tracks which document titles the player has viewed. The public getters go through
 * GetAllOfType, which sends a GET request and turns each returned entry into a Result.Document.
 * ListUnviewedDocuments combines three steps: ListAll for titles and types, GetViewedList for
 * viewed titles, and DownloadDocument for the full text of each title not yet viewed. Viewed
 * titles are stored in the LegalCache JSON file and, when the player is logged in, on the server
 * under legal/documents/viewed. MarkAsViewed writes to that same file and then to the server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// The Legal service handles all calls to do with legal documents. It enables downloading, caching, viewing of legal documents.
        /// </summary>
        public partial class Legal : Service
        {
            #region External

            /// <summary>
            /// The different types of legal documents.
            /// </summary>
            public enum DocumentType
            {
                /// <summary>
                /// The Undefined will always fail all queries.
                /// </summary>
                Undefined,
                /// <summary>
                /// The Privacy document type is used to query for privacy policies.
                /// </summary>
                Privacy,
                /// <summary>
                /// The TermsOfUse document type is used to query for terms of use documents.
                /// </summary>
                TermsOfUse,
                /// <summary>
                /// The Notice notice is used to query for game notices.
                /// </summary>
                Notice
            }
            #endregion
            #region Internal   
            /// <summary>
            /// Response body for a single-document download; its document field reuses the entry
            /// shape of the list-by-type response, so DownloadDocument reads the same title, type,
            /// text, language and url fields.
            /// </summary>
            private class _legalGetResponse : _defaultHTTPBody
            {
                public _legalGetAllResponse._doc document;
            }

            /// <summary>
            /// Lightweight listing entry holding only a title and a type, with no text; ListAll
            /// returns these and DownloadDocument later fetches the text.
            /// </summary>
            private class _documentFrontpage
            {
                public string Title { get; set; }
                public DocumentType Type { get; set; }
            }

            private class _listAll : SDK.Result
            {
                public List<_documentFrontpage> Documents { get; set; }
            }

            /// <summary>
            /// Wire shape of the legal/documents/list response, where each entry's type arrives as
            /// a string and is converted by GetDocumentType.
            /// </summary>
            private class Response
            {
                public class List : _defaultHTTPBody
                {
                    public class _doc
                    {
                        public string title;
                        public string type;
                    }
                    public _doc[] documents;
                }
            }

            /// <summary>
            /// Merged set of viewed titles from disk and server, returned by GetViewedList.
            /// </summary>
            private class _Viewed : SDK.Result
            {
                public List<string> DocumentTitles;
            }

            /// <summary>
            /// Shape of the JSON stored in the LegalCache file, read by GetViewedList and rewritten
            /// by MarkAsViewed.
            /// </summary>
            private class _DiskViewed
            {
                public List<string> Documents;
            }

            private class _legalViewedResponse : _defaultHTTPBody
            {
                public string[] viewed;
            }

            /// <summary>
            /// Gets the privacy policy in the given language, or in the configured language if none is given.
            /// </summary>
            public async Task<Result.Get> GetPrivacyPolicy(ISO.Language? lang)
            {
                // Example: passing null uses InternalContext.Config.Language.Value, so the
                // configured language must have a value when no language is given.
                var all = await GetAllOfType(DocumentType.Privacy, lang == null ? InternalContext.Config.Language.Value : lang.Value);
                // On a failed request or an empty list, the result is cast and returned without a
                // Document being assigned.
                if (!all.Success || all.Documents.Count == 0)
                    return CastResult<Result.Get>(all);

                var result = CastResult<Result.Get>(all);
                // Only the first returned document is used; any further privacy documents are
                // dropped.
                result.Document = all.Documents[0];

                return result;
            }

            /// <summary>
            /// Gets the terms of use in the given language, or in the configured language if none is given.
            /// </summary>
            public async Task<Result.Get> GetTermsOfUse(ISO.Language? lang)
            {
                // Same fallback as for the privacy policy: a null language uses the configured
                // language's value.
                var all = await GetAllOfType(DocumentType.TermsOfUse, lang == null ? InternalContext.Config.Language.Value : lang.Value);
                if (!all.Success || all.Documents.Count == 0)
                    return CastResult<Result.Get>(all);

                var result = CastResult<Result.Get>(all);
                result.Document = all.Documents[0];

                return result;
            }

            /// <summary>
            /// Gets all game notices in the given language, or in the configured language if none is given.
            /// </summary>
            public async Task<Result.GetAll> GetNotices(ISO.Language? lang)
            {
                // Unlike the single-document getters, notices return the whole list, which may be
                // empty on success.
                return await GetAllOfType(DocumentType.Notice, lang == null ? InternalContext.Config.Language.Value : lang.Value);
            }
            
            private async Task<Result.GetAll> GetAllOfType(DocumentType type, ISO.Language lang)
            {
                // The path is legal/documents followed by the segment GetDocumentType produces for
                // the requested type, with the language added through AddParameterToPath.
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.GET)
                    .SetPath("legal/documents")
                    .AddToPath(GetDocumentType(type))
                    .AddParameterToPath("language", lang.ToString())
                    .Send();

                var Response = Parse<_legalGetAllResponse>(response);

                var result = Response.ParseResponse();
                var returnResult = Response.GetResultObject<Result.GetAll>();

                // On failure the result is returned with Documents left unset, so callers must
                // check Success before reading the list.
                if (!returnResult.Success)
                    return returnResult;

                // On success Documents is always a non-null list, and it stays empty when the
                // server sends no documents array.
                returnResult.Documents = new List<Result.Document>();
                if (result.documents != null)
                    foreach (var item in result.documents)
                    {
                        var doc = new Result.Document();

                        doc.Title = item.title;
                        doc.Type = GetDocumentType(item.type);
                        doc.Text = item.text;
                        doc.Language = ISO.GetLanguage(item.language);
                        doc.URL = item.url;

                        returnResult.Documents.Add(doc);
                    }

                return returnResult;
            }

            /// <summary>
            /// Fetches one document's full text by appending its title after the type segment; a
            /// null language falls back to the configured language.
            /// </summary>
            private async Task<Result.Get> DownloadDocument(string title, DocumentType type, ISO.Language? lang)
            {
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.GET)
                    .SetPath("legal/documents")
                    .AddToPath(GetDocumentType(type))
                    .AddToPath(title)
                    .AddParameterToPath("language", (lang == null ? InternalContext.Config.Language : lang.Value).ToString())
                    .Send();

                var Response = Parse<_legalGetResponse>(response);

                var result = Response.ParseResponse();
                var returnResult = Response.GetResultObject<Result.Get>();

                if (!returnResult.Success)
                    return returnResult;

                var doc = new Result.Document();
                // When the server returns no document, the caller still gets a non-null Document
                // with default field values.
                if (result.document != null)
                {
                    var item = result.document;
                    doc.Title = item.title;
                    doc.Type = GetDocumentType(item.type);
                    doc.Text = item.text;
                    doc.Language = ISO.GetLanguage(item.language);
                    doc.URL = item.url;
                }
                returnResult.Document = doc;

                return returnResult;
            }

            /// <summary>
            /// Downloads the full text of a document in the given language, or in the configured language if none is given.
            /// </summary>
            public async Task<Result.Get> GetDocument(Result.Document document, ISO.Language? lang)
            {
                return await DownloadDocument(document.Title, document.Type, lang);
            }

            /// <summary>
            /// Returns the full text of every listed document whose title is not in the viewed set,
            /// downloading each one in the configured language. The first failed download ends the
            /// whole call with that error, and no partial list is returned.
            /// </summary>
            internal async Task<Result.ListUnviewed> ListUnviewedDocuments()
            {
                var docList = await ListAll();
                if (!docList.Success || docList.Documents == null)
                    return CastResult<Result.ListUnviewed>(docList);

                var alreadyViewed = await GetViewedList();
                if (!alreadyViewed.Success)
                {
                    return CastResult<Result.ListUnviewed>(alreadyViewed);
                }
                // On success GetViewedList always sets DocumentTitles, so this list is never null
                // here.
                var viewedDocuments = alreadyViewed.DocumentTitles;

                var notAlreadyViwed = new List<Result.Document>();
                foreach (var document in docList.Documents)
                {
                    // Documents are matched by exact title only, without regard to type. Example:
                    // listed titles A and B with viewed titles B means only A is downloaded and
                    // returned.
                    if (!viewedDocuments.Exists(t => t == document.Title))
                    {
                        var get = await DownloadDocument(document.Title, document.Type, null);
                        if (!get.Success)
                            return CastResult<Result.ListUnviewed>(get);

                        notAlreadyViwed.Add(get.Document);
                    }
                }

                var result = CastResult<Result.ListUnviewed>(docList);
                result.Documents = notAlreadyViwed;
                return result;
            }

            /// <summary>
            /// Lists every legal document's title and type from legal/documents/list, without any
            /// text.
            /// </summary>
            private async Task<_listAll> ListAll()
            {
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.GET)
                    .SetPath("legal/documents/list")
                    .Send();

                var Response = Parse<Response.List>(response);

                var result = Response.ParseResponse();
                var returnResult = Response.GetResultObject<_listAll>();

                // If the server sends no documents array, Documents stays null;
                // ListUnviewedDocuments treats that case as nothing to report.
                if (!returnResult.Success || result.documents == null)
                    return returnResult;

                returnResult.Documents = new List<_documentFrontpage>();
                foreach (var item in result.documents)
                {
                    var doc = new _documentFrontpage();

                    doc.Title = item.title;
                    doc.Type = GetDocumentType(item.type);

                    returnResult.Documents.Add(doc);
                }

                return returnResult;
            }

            private async Task<_Viewed> GetViewedList()
            {

                // The result starts as a success with an empty list, so with no cache file and no
                // login the call still succeeds with no viewed titles.
                var cache = new _Viewed();
                cache.Success = true;
                cache.DocumentTitles = new List<string>();

                var disk = InternalContext.FileIO.ReadJSON<_DiskViewed>(FileIO.FilePath.LegalCache);
                // Disk titles are copied as stored, with any repeats kept.
                if (disk != null)
                    cache.DocumentTitles.AddRange(disk.Documents);

                // When the player is not logged in, only the local file is consulted.
                if (InternalContext.LoggedIn)
                {
                    var response = await new _RequestBuilder(InternalContext)
                        .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.GET)
                        .SetPath("legal/documents/viewed")
                        .SetAuthHeader()
                        .Send();

                    var Response = Parse<_legalViewedResponse>(response);

                    var result = Response.ParseResponse();
                    var returnResult = Response.GetResultObject<_Viewed>();
                    if (!returnResult.Success)
                    {
                        // This is safe enough to ignore. This userid might not have an account, or hasn't been logged in, and so doesn't have a stored cookie.
                        if (returnResult.Error != Error.BaseCategory.NotAuthorized) 
                            return returnResult;
                    }
                    else
                    {
                        // Merge with cache.
                        if (result.viewed != null)
                        {
                            foreach (var doc in result.viewed)
                            {
                                // Server titles are added only if absent. Example: disk A with
                                // server A and C gives A and C.
                                if (!cache.DocumentTitles.Exists(e => e == doc))
                                    cache.DocumentTitles.Add(doc);
                            } 
                        }
                    }
                }
    
                // A NotAuthorized failure falls through to here, so the disk-only list is returned
                // as a success.
                return cache;
            }

            /// <summary>
            /// Marks a document as viewed, locally and, when logged in, on the server.
            /// </summary>
            public async Task<SDK.Result> MarkDocumentAsViewed(Result.Document document)
            {
                return await MarkAsViewed(document.Title, document.Type);
            }

            /// <summary>
            /// Records the title locally before contacting the server, so the local record remains
            /// even if the server call fails. The type argument does not affect either record.
            /// </summary>
            private async Task<SDK.Result> MarkAsViewed(string title, DocumentType type)
            {
                var disk = InternalContext.FileIO.ReadJSON<_DiskViewed>(FileIO.FilePath.LegalCache);
                if (disk == null)
                {
                    disk = new _DiskViewed();
                    disk.Documents = new List<string>();
                }
                // The title is appended without checking for an existing entry; readers only test
                // membership, so repeats don't change which documents count as viewed.
                disk.Documents.Add(title);

                InternalContext.FileIO.WriteJSON(FileIO.FilePath.LegalCache, disk);

                if (InternalContext.LoggedIn)
                {
                    var response = await new _RequestBuilder(InternalContext)
                        .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT)
                        .SetPath("legal/documents/viewed")
                        .AddParameterToPath("title", title)
                        .SetAuthHeader()
                        .Send();

                    // This uses the non-generic parser because the PUT response body is not read,
                    // only its success status.
                    var Response = Parse(response);

                    var returnResult = Response.GetResultObject();

                    // A server failure is reported even though the local file has already been
                    // updated.
                    if (!returnResult.Success)
                        return returnResult;
                }

                return new SDK.Result() { Success = true };
            }
            #endregion
        }
    }
}
