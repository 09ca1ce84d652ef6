/*
 * Two factory helpers bind a Legal response to InternalContext. The generic one parses the body as
 * T, which must derive from _defaultHTTPBody.
 */
using PRILALIO;
using static PRILALIO.Network.HTTP;

namespace PRILALIO
{
  public static partial class SDK
  {
    public partial class Legal : Service
    {
			private _PRILALIOResponseParser Parse(Network.HTTP.Response response)
			{
				return new _PRILALIOResponseParser(InternalContext, response);
			}

			private _PRILALIOResponseParser<T> Parse<T>(Network.HTTP.Response response) where T : _defaultHTTPBody
			{
				return new _PRILALIOResponseParser<T>(InternalContext, response);
			}
		}
  }
}
