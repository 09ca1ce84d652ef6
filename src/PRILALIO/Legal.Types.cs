/*
 * Holds the Legal service's shared pieces: the table between wire type strings and DocumentType,
 * the context set by the constructor, the result shapes returned to callers and the JSON shape of
 * the document listing. GetDocumentType converts in both directions using that one table.
 */
using System;
using System.Collections.Generic;

namespace PRILALIO
{
  public static partial class SDK
  {
    public partial class Legal : Service
    {
      /// <summary>
      /// Keys use the default case-sensitive comparer, so "notice" maps to Notice but "Notice" does
      /// not.
      /// </summary>
      private static Dictionary<string, DocumentType> typesKVs = new Dictionary<string, DocumentType>
      {
        { "Undefined", DocumentType.Undefined },
        { "privacy", DocumentType.Privacy },
        { "terms-of-use", DocumentType.TermsOfUse },
        { "notice", DocumentType.Notice }
      };

      private InternalContext InternalContext;

      internal Legal(object context) : base("Legal")
      {
        InternalContext = castContext<InternalContext>(context);
      }

      /// <summary>
      /// A null string and an unknown one both give Undefined; for example, "faq" gives Undefined.
      /// </summary>
      public static DocumentType GetDocumentType(string type)
      {
        if (type == null)
        {
          return DocumentType.Undefined;
        }

        if (typesKVs.ContainsKey(type))
        {
          return typesKVs[type];
        }

        return DocumentType.Undefined;
      }

      /// <summary>
      /// Reverse lookup in table order: Privacy returns "privacy", and a value missing from the
      /// table returns the key stored for Undefined, which is "Undefined".
      /// </summary>
      public static string GetDocumentType(DocumentType type)
      {
        var fallback = "Undefined";

        foreach (var pair in typesKVs)
        {
          if (pair.Value == type)
          {
            return pair.Key;
          }

          if (pair.Value == DocumentType.Undefined)
          {
            fallback = pair.Key;
          }
        }

        return fallback;
      }

      public static class Result
      {
        public class Document
        {
          public string Title { get; set; }
          public DocumentType Type { get; set; }
          public string Text { get; set; }
          public ISO.Language Language { get; set; }
          public string URL { get; set; }
        }

        public class Get : SDK.Result
        {
          public Document Document { get; set; }
        }

        public class GetAll : SDK.Result
        {
          public List<Document> Documents { get; set; }
        }

        public class ListUnviewed : SDK.Result
        {
          public List<Document> Documents { get; set; }
        }
      }

      private class _legalGetAllResponse : _defaultHTTPBody
      {
        /// <summary>
        /// Field names follow the JSON returned by /documents/list.
        /// </summary>
        public _doc[] documents;

        public class _doc
        {
          public string title;
          public string type;
          public string text;
          public string language;
          public string url;
        }
      }
    }
  }
}
