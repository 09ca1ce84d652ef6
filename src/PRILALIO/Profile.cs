/*
 * Profile service shell that receives a context object, casts it to InternalContext, and keeps it
 * for building response parsers. The two Parse helpers wrap an HTTP response with that context,
 * and the generic one parses into a _defaultHTTPBody subtype. The nested classes define the create
 * request body, the public profile results, and the raw get response.
 */
using System;
using System.Threading.Tasks;

namespace PRILALIO
{
    /**
     * The sdk is entirely wrapped in the SDK class.
     * All protocol calls are split over services, this is the Profile Service.
     **/

    public static partial class SDK
    {
        /// <summary>
        /// The profile service enables the player to manager/view their Social Club Profile
        /// </summary>
        public partial class Profile : Service
        {
            /// <summary>
            /// Set only by the constructor, and the Parse helpers pass this context to every parser
            /// they create.
            /// </summary>
            private InternalContext InternalContext;

            /// <summary>
            /// The base constructor receives the service name "Profile".
            /// </summary>
            internal Profile(object context) : base("Profile")
            {   
                InternalContext = castContext<InternalContext>(context);
            }

            #region Internal
            private SDK._PRILALIOResponseParser Parse(PRILALIO.Network.HTTP.Response response)
            {
                return new SDK._PRILALIOResponseParser(InternalContext, response);
            }
            /// <summary>
            /// The type parameter is limited to _defaultHTTPBody subtypes, matching the shape the
            /// response parser expects.
            /// </summary>
            private SDK._PRILALIOResponseParser<T> Parse<T>(PRILALIO.Network.HTTP.Response response) where T : _defaultHTTPBody
            {
                return new SDK._PRILALIOResponseParser<T>(InternalContext, response);
            }
            #endregion
            #region JSON resultsets
            private static class _request
            {
                public class _create
                {
                    public string username;
                    /// <summary>
                    /// The @ prefix lets the field use the C# keyword namespace as its name.
                    /// </summary>
                    public string @namespace;
                }
            }
            #endregion
            #region Results
            public static class Result
            {
                public class Profile
                {
                    public string DisplayName { get; set; }
                    public bool IsBanned { get; set; }
                    public bool Developer { get; set; }
                }
                /// <summary>
                /// Holds two separate profiles, Social and Game, each with its own display name,
                /// ban flag and developer flag.
                /// </summary>
                public class Get : SDK.Result
                {
                    public Profile Social { get; set; }
                    public Profile Game { get; set; }
                }
            }
            private class _profile : SDK.Result
            {
                public string DisplayName;
                public bool IsBanned;
                public bool Developer;
            }
            #endregion

            #region JSON Responses
            private static class _response
            {
                /// <summary>
                /// Raw profile response in which isBanned and developer arrive as strings, unlike
                /// the bool fields in Result.Profile and _profile, so they must be converted when
                /// building those results.
                /// </summary>
                public class _get : _defaultHTTPBody
                {
                    public string guid;
                    public string franchise;
                    public string username;
                    public string isBanned;
                    public string developer;
                }
            }
            #endregion
        }
    }
}
