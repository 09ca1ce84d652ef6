// Left out of the build (see README.md): an older Profile API (Config.GameSandboxName/SocialSandboxName, "profile/{namespace}"), moved here from Profile.cs.
using System;
using System.Threading.Tasks;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Profile : Service
        {
            #region External

            /// <summary>
            /// All Profiles have a diplay name, and may have more than one, within specific game sandboxes.
            /// This function sets the display name globally, or for a specific sandbox, if that game isn't useing the social club sandbox.
            /// </summary>
            /// <param name="displayName">The desired display name.</param>
            /// <returns></returns>
            public async Task<SDK.Result> CreateGameDisplayName(string displayName)
            {
                return await CreateDisplayName(displayName, InternalContext.Config.GameSandboxName);
            }

            /// <summary>
            /// All Profiles have a diplay name, and may have more than one, within specific game sandboxes.
            /// This function sets the display name in the social club sandbox.
            /// </summary>
            /// <param name="displayName">The desired display name.</param>
            /// <returns></returns>
            public async Task<SDK.Result> CreateSocialDisplayName(string displayName)
            {
                return await CreateDisplayName(displayName, InternalContext.Config.SocialSandboxName);
            }

            /// <summary>
            /// Gets your profile. Gives you social and game specific information about your profile.
            /// </summary>
            /// <returns></returns>
            public async Task<Result.Get> Get()
            {
                // When the game and social sandboxes share a name, only one profile is fetched and
                // Game is left null.
                var willGetNamespace = InternalContext.Config.GameSandboxName != InternalContext.Config.SocialSandboxName;

                var resultForSocial = await GetProfileForNamespace(InternalContext.Config.SocialSandboxName);
                if(!resultForSocial.Success)
                {
                    // A missing social profile is tolerated only when a separate game profile will
                    // be fetched; any other error ends the call.
                    if (!willGetNamespace || (willGetNamespace && resultForSocial.Error != Error.BaseCategory.NotFound))
                        return CastResult<Result.Get>(resultForSocial);
                    else if (willGetNamespace && resultForSocial.Error == Error.BaseCategory.NotFound)
                    {
                        // if it's not found, the userid representing it potentially doesn't have a social profile.
                        // if this is the case, since we want the profile. We set the result up manually to avoid failure, we will later fail on requesting the game profile, if that doesn't exist
                        // as well.
                        resultForSocial = new _profile();
                        // This placeholder lets a user who has only a game profile succeed, with
                        // an empty social name and both flags false.
                        resultForSocial.DisplayName = "";
                        resultForSocial.Developer = false;
                        resultForSocial.IsBanned = false;
                    }
                        
                }

                _profile resultForGame = null;
                if (willGetNamespace)
                {
                    resultForGame = await GetProfileForNamespace(InternalContext.Config.GameSandboxName);
                    // Once the game profile is requested, its failure fails the whole call, even
                    // when the social profile was found.
                    if (!resultForGame.Success)
                        return CastResult<Result.Get>(resultForGame);
                }

                var result = new Result.Get();
                result.Success = true;

                result.Social = new Result.Profile();
                result.Social.DisplayName = resultForSocial.DisplayName;
                result.Social.IsBanned = resultForSocial.IsBanned;
                result.Social.Developer = resultForSocial.Developer;

                // Game is non-null only when the sandboxes differ and that fetch succeeded.
                if (resultForGame != null)
                {
                    result.Game = new Result.Profile();
                    result.Game.DisplayName = resultForGame.DisplayName;
                    result.Game.IsBanned = resultForGame.IsBanned;
                    result.Game.Developer = resultForGame.Developer;
                }

                return result;
            }
            #endregion
            private async Task<_profile> GetProfileForNamespace(string @namespace)
            {
                var response = await new _RequestBuilder(InternalContext)
                    .SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.GET)
                    .SetPath("profile")
                    .AddToPath(@namespace)
                    .Send();

                var Response = Parse<_response._get>(response);

                var result = Response.ParseResponse();
                var returnResult = Response.GetResultObject<_profile>();

                if (!returnResult.Success)
                    return returnResult;

                returnResult.DisplayName = result.username;
                // The server sends these flags as strings, so only the exact lowercase "true"
                // counts; "True" or null reads as false.
                returnResult.IsBanned = result.isBanned == "true";
                returnResult.Developer = result.developer == "true";

                return returnResult;
            }
        }
    }
}
