/*
 * Sends profile requests through the shared request builder, which carries the auth header. Create
 * and CreateSocial POST a username and namespace to "profiles". GetProfileForNamespace GETs the
 * same path filtered by namespace. GetMe runs that lookup for the context's namespace and then for
 * "social". It stops on any error other than NoProfile and merges both lookups into one successful
 * result.
 */
using System;
using static PRILALIO.Network.HTTP;
using System.Threading.Tasks;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Profile : Service
        {
            /// <summary>
            /// Creates a new game profile for the given player.
            /// </summary>
            /// <param name="displayName">The name you would like to give the display name of the new player profile.</param>
            /// <returns>Returns the result of the profile create attempt.</returns>
            public async Task<SDK.Result> Create(string displayName) {
                // The body holds only the display name, sent as username, and the namespace the
                // profile belongs to.
                var request = new _request._create();
                request.username = displayName;
                // The game namespace comes from the internal context; CreateSocial differs only in
                // using the fixed "social" namespace here.
                request.@namespace = InternalContext.Namespace;

                // POST to "profiles" with the auth header and the serialized body; the call
                // resumes when Send completes.
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(RESTMethod.POST)
                    .SetPath("profiles")
                    .SetAuthHeader()
                    .SetBody(request)
                    .Send();

                // The raw response is wrapped in a parser, which turns it into the SDK.Result
                // handed back to the caller.
                var parsed = Parse(response);
                return parsed.GetResultObject();
            }

            /// <summary>
            /// Creates the player's social profile: the same request as Create, but always in the
            /// "social" namespace, whatever the context's namespace is.
            /// </summary>
            public async Task<SDK.Result> CreateSocial(string displayName) {
                var request = new _request._create();
                request.username = displayName;
                request.@namespace = "social";

                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(RESTMethod.POST)
                    .SetPath("profiles")
                    .SetAuthHeader()
                    .SetBody(request)
                    .Send();

                var parsed = Parse(response);
                return parsed.GetResultObject();
            }

            /// <summary>
            /// Gets the game profile for a certain namespace, without humanized http message.
            /// </summary>
            private async Task<_profile> GetProfileForNamespace(string @namespace) {
                // The namespace goes as a path parameter, so one GET returns the profile for one
                // namespace only.
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("profiles")
                    .SetAuthHeader()
                    .AddParameterToPath("namespace", @namespace)
                    .Send();

                var parsed = Parse<_response._get>(response);
                // The parsed body is read for the profile fields, which are then copied onto the
                // result object from GetResultObject.
                var humanized = parsed.ParseResponse();

                var result = parsed.GetResultObject<_profile>();
                result.DisplayName = humanized.username;
                // isBanned and developer are read through ParseBool, while username is copied
                // unchanged as DisplayName.
                result.IsBanned = ParseBool(humanized.isBanned);
                result.Developer = ParseBool(humanized.developer);

                return result;
            }

            /// <summary>
            /// Gets the game profile for a certain player, using the authenticated access token user_id.
            /// </summary>
            public async Task<Result.Get> GetMe() {
                var gameProfile = await GetProfileForNamespace(InternalContext.Namespace);
                // A missing game profile (NoProfile) is allowed so that GetMe still reports the
                // social profile; any other failure returns at once and the social request is
                // never sent.
                if (!gameProfile.Success && gameProfile.Error != SDK.Error.NotFound.NoProfile) {
                    return CastResult<Result.Get>(gameProfile);
                }

                // Runs only after the game lookup has succeeded or found no profile; the two
                // requests are awaited one after the other, not in parallel.
                var socialProfile = await GetProfileForNamespace("social");
                if (!socialProfile.Success && socialProfile.Error != SDK.Error.NotFound.NoProfile) {
                    return CastResult<Result.Get>(socialProfile);
                }

                // Success is true even when one or both lookups returned NoProfile; the fields of
                // that profile are then whatever the failed lookup's result object carried.
                return new Profile.Result.Get()
                {
                    Success = true,
                    Error = null,
                    Game = new Profile.Result.Profile()
                    {
                        DisplayName = gameProfile.DisplayName,
                        Developer = gameProfile.Developer,
                        IsBanned = gameProfile.IsBanned
                    },

                    Social = new Profile.Result.Profile()
                    {
                        DisplayName = socialProfile.DisplayName,
                        Developer = socialProfile.Developer,
                        IsBanned = socialProfile.IsBanned
                    }
                };
            }
        }
    }
}
