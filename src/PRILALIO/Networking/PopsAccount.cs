/*
 * Stores an account's user, session and device identifiers in Unity PlayerPrefs under fixed keys
 * and rebuilds an account from them. GetFromPlayerPrefs creates a fresh instance and loads it, and
 * Save writes the values back only when the account counts as created.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Prilalio.Networking
{
    [Serializable]
    public class PopsAccount
    {
        public bool IsCreated;
        public bool IsLoggedIn;
        /// <summary>
        /// Empty defaults let the Length check below work on a fresh instance.
        /// </summary>
        public string UserId = string.Empty;
        public string SessionId = string.Empty;
        public string DeviceId = string.Empty;

        private void LoadFromPlayerPrefs()
        {
            UserId = PlayerPrefs.GetString("POPS_UserId", string.Empty);
            DeviceId = PlayerPrefs.GetString("POPS_DeviceId", string.Empty);
            SessionId = PlayerPrefs.GetString("POPS_SessionId", string.Empty);

            // A missing key reads as an empty string, so IsCreated becomes false.
            IsCreated = UserId.Length > 0;
            Debug.Log("Read some pops pops details " + UserId);
        }

        private void SaveToPlayerPrefs()
        {
            // When IsCreated is false nothing is written, so previously stored keys stay
            // unchanged.
            if (IsCreated)
            {
                PlayerPrefs.SetString("POPS_UserId", UserId);
                PlayerPrefs.SetString("POPS_SessionId", SessionId);
                PlayerPrefs.SetString("POPS_DeviceId", DeviceId);
                // Writes the preferences to storage right away instead of on application quit.
                PlayerPrefs.Save();
            }
        }

        public void Save()
        {
            SaveToPlayerPrefs();
        }

        public static PopsAccount GetFromPlayerPrefs()
        {
            Debug.Log("Trying getting pops details from prefs");
            PopsAccount popsAccount = new PopsAccount();


            popsAccount.LoadFromPlayerPrefs();
            return popsAccount;
        }
    }
}
