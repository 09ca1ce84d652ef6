using System;
using System.Text;
using UnityEngine;

namespace Prilalio.Networking
{
    [Serializable]
    public class GameSparksAccount
    {
        /// <summary>
        /// True if a successfull registration has been completed.
        /// </summary>
        public bool Registered = false;

        /// <summary>
        /// True if a successful authentication has been completed.
        /// </summary>
        public bool Authenticated = false;

        /// <summary>
        /// Constant string for player prefs game sparks device id.
        /// </summary>
        public const string PREFS_KEY_DEVICE_ID = "GG_GSDeviceID";

        /// <summary>
        /// Constant string for player prefs game sparks username.
        /// </summary>
        public const string PREFS_KEY_USERNAME = "GG_GSUserName";

        /// <summary>
        /// Constant string for player prefs game sparks user id.
        /// </summary>
        public const string PREFS_KEY_USER_ID = "GG_GSUserID";

        /// <summary>
        /// Key for player prefs.
        /// </summary>
        static string _playerPrefsKeyPrefix = string.Empty;

        /// <summary>
        /// Returns the prefix used on all player preferences keys.
        /// </summary>
        public static string PlayerPrefsKeyPrefix
        {
            // Built once and cached. A change to the environment or API key later in the session
            // is not picked up.
            get
            {
                if(_playerPrefsKeyPrefix == null || _playerPrefsKeyPrefix.Length < 1)
                {
                    ServerEnvironmentInfo environment = AssetHelpers.LoadServerEnvironmentInfoBuild();

                    StringBuilder sb = new StringBuilder();

                    // Example of a result: "golden_girls_<env>_<api>_sandbox". Data is kept
                    // separate per environment and per live or sandbox build.
                    sb.Append("golden_girls").Append("_");
                    sb.Append(GameSparksSettings.EnvironmentKey).Append("_");
                    sb.Append(GameSparksSettings.ApiKey).Append("_");

                    if (environment.IsLive)
                    {
                        sb.Append("live");
                    }
                    else
                    {
                        sb.Append("sandbox");
                    }

                    _playerPrefsKeyPrefix = sb.ToString();
                }

                return _playerPrefsKeyPrefix;
            }
        }

        /// <summary>
        /// Returns player prefs key, for this particular account, built from prefix and postfix key.
        /// </summary>
        /// <param name="key">Key.</param>
        public static string GetPlayerPrefsKey(string key)
        {
            // Example: prefix "P" and key "GG_GSUserID" give "P_GG_GSUserID".
            return string.Format("{0}_{1}", PlayerPrefsKeyPrefix, key);
        }

        /// <summary>
        /// User ID of the account.
        /// </summary>
        public string UserID = string.Empty;

        /// <summary>
        /// Unique key of the account.
        /// </summary>
        public string UserName = string.Empty;

        /// <summary>
        /// Device ID, true device identifier.
        /// </summary>
        public string DeviceID = string.Empty;

        /// <summary>
        /// Sets all variables based on player preferences for this particular account.
        /// </summary>
        public void LoadFromPlayerPrefs()
        {            
            DeviceID = PlayerPrefs.GetString(GetPlayerPrefsKey(PREFS_KEY_DEVICE_ID), string.Empty);
            UserName = PlayerPrefs.GetString(GetPlayerPrefsKey(PREFS_KEY_USERNAME), string.Empty);
            UserID = PlayerPrefs.GetString(GetPlayerPrefsKey(PREFS_KEY_USER_ID), string.Empty);

            // Registered is set only from a non-empty stored user id. Authenticated is never set
            // by loading.
            if (UserID.Length > 0)
            {
                Registered = true;
            }
        }
        
        /// <summary>
        /// Sets relevant player preferences based on the internal variables in this class.
        /// </summary>
        public void SaveToPlayerPrefs()
        {
            PlayerPrefs.SetString(GetPlayerPrefsKey(PREFS_KEY_DEVICE_ID), DeviceID);
            PlayerPrefs.SetString(GetPlayerPrefsKey(PREFS_KEY_USERNAME), UserName);
            PlayerPrefs.SetString(GetPlayerPrefsKey(PREFS_KEY_USER_ID), UserID);

            // Writes to disk at once, so the account survives a crash or kill.
            PlayerPrefs.Save();
        }
        
        /// <summary>
        /// Creates a new instance of a GameSparks account and loads it with data from player preferences.
        /// </summary>
        public static GameSparksAccount GetFromPlayerPrefs()
        {
            GameSparksAccount account = new GameSparksAccount();
            account.LoadFromPlayerPrefs();

            return account;
        }        
    }
}
