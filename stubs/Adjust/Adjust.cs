// Plain stand-in for the Adjust SDK: AdjustConfig and Adjust.start, which only logs the start.
using System;

namespace com.adjust.sdk
{
	// The AdjustEnvironment/AdjustLogLevel enums live in the game (src/com/adjust/sdk/AdjustEnums.cs),
	// which this project cannot reference, so they are taken as System.Enum.
	public class AdjustConfig
	{
		public string AppToken { get; private set; }
		public Enum Environment { get; private set; }
		public bool AllowSuppressLogLevel { get; private set; }
		public Enum LogLevel { get; private set; }

		public AdjustConfig(string appToken, Enum environment, bool allowSuppressLogLevel)
		{
			this.AppToken = appToken;
			this.Environment = environment;
			this.AllowSuppressLogLevel = allowSuppressLogLevel;
		}

		public void setLogLevel(Enum logLevel)
		{
			this.LogLevel = logLevel;
		}
	}

	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			Console.WriteLine("[adjust] start: app token " + adjustConfig.AppToken + ", environment " + adjustConfig.Environment + ", log level " + adjustConfig.LogLevel);
		}
	}
}
