/*
 * Holds the Account service's shared state: trust-level name tables, the fixed and sub namespaces,
 * the current trust level, and the active challenges. The constructor builds the reverse
 * trust-level lookup.
 */
namespace PRILALIO
{
	using System.Collections.Generic;
	using System.Linq;

	using SFileIO = UnityEngine.PlayerPrefs;
	using XUnity = UnityEngine;

	public static partial class SDK
	{
		public partial class Account
		{
			private Dictionary<string, TrustLevel> _cashToJSON;
			/// <summary>
			/// Maps each TrustLevel to its JSON name. The names must stay distinct, or the inverse
			/// built in the constructor fails.
			/// </summary>
			private Dictionary<TrustLevel, string> _cashFromJSON =
				new Dictionary<TrustLevel, string>
			{
				{ TrustLevel.Normal, "NORMAL" },
				{ TrustLevel.Trusted, "TRUSTED" },
				{ TrustLevel.Strict, "STRICT" },
			}; 

			public string Namespace {get {return "PRILALIO";} } // of the game
			public string SubNamespace {get;set;} // since groups can have other namespaces within

			public TrustLevel TrustLevel {get;set;}
			 
			private Challenge[] _activeChallenges;
			public Challenge[] ActiveChallenges {get {return this._activeChallenges;} set {this._activeChallenges = value;}}

			public Account(API_Context context) : base(context)
			{
				// Inverts the table, turning for example "TRUSTED" back into TrustLevel.Trusted.
				// ToDictionary throws if two levels share a name.
				this._cashToJSON = _cashFromJSON.ToDictionary(pair => pair.Value, pair => pair.Key);
			}
		}
	}
}
