using System.Collections.Generic;
using UnityEngine;

namespace Prilalio.Localization
{
    /// <summary>
    /// Lazily created singleton that keeps live LocalizedText components and re-texts them whenever
    /// the language loads.
    /// </summary>
    public class LocalizationManager
    {
        private const string DefaultUnlocalizedString = "???";

        private bool _langLoaded;

        private List<LocalizedText> _activeText = new List<LocalizedText>();

        private Dictionary<int, string> _loadedEditorText = new Dictionary<int, string>();

        public bool LangLoaded
        {
            get
            {
                return _langLoaded;
            }
            set
            {
                _langLoaded = value;
                // Any assignment refreshes every registered text, including setting it to false.
                InternalRefreshActiveText();
            }
        }

        #region Singleton

        static LocalizationManager _instance;
        public static LocalizationManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LocalizationManager();
            }

            return _instance;
        }
        #endregion

        #region Public API

        public void AddLocalizedText(LocalizedText localizedText)
        {
            // Guards against double registration, which would update the same text twice per
            // refresh.
            if (!_activeText.Contains(localizedText))
            {
                _activeText.Add(localizedText);
            }
        }

        public void RemoveLocalizedText(LocalizedText localizedText)
        {
            _activeText.Remove(localizedText);
        }

        /// <summary>
        /// Get a localized string from the database
        /// </summary>
        /// <param name="localizationUniqueId">Unique ID used in the database</param>
        /// <param name="localizedString">Found string, or "???" otherwise</param>
        /// <returns>True if the string was found in the db, false otherwise </returns>
        public bool GetLocalizedString(int localizationUniqueId, out string localizedString)
        {
            // The lookup result is ignored; ValidateString recomputes it and swaps a null or empty
            // value for "???".
            GetLocalizedStringInternally(localizationUniqueId, out localizedString);
            return ValidateString(ref localizedString, localizationUniqueId);
        }
        #endregion

        #region Core Functionality

        /// <summary>
        /// This function will try to get a localized string using the unique ID, and saves the localized result into
        /// localizedString, as well as returning a bool as to whether or not the string was found
        /// </summary>
        /// <param name="localizationUniqueID">The unique ID that the string is stored at</param>
        /// <param name="localizedString">The location that the function will save the localized result into</param>
        /// <returns>A boolean that represents if the localized text was found</returns>
        private bool GetLocalizedStringInternally(int localizationUniqueID, out string localizedString)
        {
            // A missing id comes back null or empty and is treated as not found.
            localizedString = GameData.Language.GetLocalizedText(localizationUniqueID);

            return !string.IsNullOrEmpty(localizedString);
        }


        private bool ValidateString(ref string localizedString, int localizedStringId)
        {
            bool found = false;

            if (string.IsNullOrEmpty(localizedString))
            {
                localizedString = DefaultUnlocalizedString;
            }
            else
            {
                found = true;
            }

            return found;
        }
        #endregion

        #region Refresh Stuff

        private void InternalRefreshActiveText()
        {
            foreach (LocalizedText localizedText in _activeText)
            {
                // Unity-destroyed components compare equal to null here and are skipped.
                if (localizedText != null)
                {
                    localizedText.UpdateText();
                }
            }
        }
        #endregion

    }
}
