/*
 * Holds a cached JSON object together with the version it was stored at; UnknownVersion (-1) marks
 * an entry with no known version, and Clear returns the entry to that state.
 */
namespace Prilalio.Cache
{
	public class CachedJsonData
	{
		public const int UnknownVersion = -1;

		public int Version
		{
			get { return _version; }
			set { _version = value; }
		}
		public Prilalio.Json.JSONObject JsonData
		{
			get { return _jsonData; }
			set { _jsonData = value; }
		}

		public void Clear()
		{
			_jsonData = null;
			_version = UnknownVersion;
		}

		private Prilalio.Json.JSONObject _jsonData = null;
		private int _version = UnknownVersion;
	}
}
