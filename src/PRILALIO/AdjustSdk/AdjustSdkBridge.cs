/*
 * Starts the Adjust SDK with its logging suppressed, using the production environment when the
 * build's server environment info is marked live and the sandbox environment otherwise.
 */
using com.adjust.sdk;

namespace Prilalio.AdjustSdk
{
	public class AdjustSdkBridge
	{
		#region WindTunnel Properties/Fields
		private const string AppToken = "YOUR_ADJUST_APP_TOKEN";
		#endregion WindTunnel Properties/Fields

		#region Public Methods/Functions
		public static void InitializeAdjustSdk()
		{
			AdjustEnvironment environment = AdjustEnvironment.Sandbox;
			if (IsLive())
				environment = AdjustEnvironment.Production;

			// The true third argument allows the Suppress log level set on the next line to take
			// effect.
			AdjustConfig adjConfig = new AdjustConfig(AppToken, environment, true);
			adjConfig.setLogLevel(AdjustLogLevel.Suppress);
			
			Adjust.start(adjConfig);
		}
		#endregion Public Methods/Functions

		#region Private Methods/Functions
		private static bool IsLive()
		{
			ServerEnvironmentInfo info = AssetHelpers.LoadServerEnvironmentInfoBuild();
			return info.IsLive;
		}
		#endregion Private Methods/Functions
	}
}
