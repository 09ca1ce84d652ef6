/*
 * A UI Text component that fills itself from the localization database by UniqueId. In Start it
 * registers with the LocalizationManager singleton, which calls UpdateText on each registered
 * instance whenever LangLoaded is set; it unregisters in OnDestroy. UpdateText looks up the
 * string, which falls back to "???" when missing, turns <br> into newlines and passes the result
 * to the virtual SetText so subclasses can format it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Prilalio.Localization
{
    [RequireComponent(typeof(Text))]
    [ExecuteInEditMode]
    public class LocalizedText : MonoBehaviour
    {
        #region Properties

        public string Key = string.Empty;

        /// <summary>
        /// The id is serialized with the object but hidden in the inspector, so it is changed
        /// through UniqueId. In this class, Key appears only in log messages.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int _uniqueId = -1;

        public int UniqueId
        {
            get
            {
                return _uniqueId;
            }

            // Setting the id refreshes the displayed text immediately, so runtime changes need no
            // extra call.
            set
            {
                _uniqueId = value;
                UpdateText();
            }
        }

        #endregion

        #region Text Operations
        public string GetText()
        {
            Text text = GetComponent<Text>();

            if (text == null)
            {
                return string.Empty;
            }

            return text.text;
        }
        #endregion
        #region Monobehavior
        protected void Start()
        {
            LocalizationManager localizationManager = LocalizationManager.GetInstance();
            if (localizationManager == null)
            {
                Debug.LogError(string.Format("LocalizationManager not found when initializing key: \"{0}\"", Key));
                return;
            }

            localizationManager.AddLocalizedText(this);
            UpdateText();
        }

        protected void OnDestroy()
        {
            LocalizationManager localizationManager = LocalizationManager.GetInstance();
            if (localizationManager == null)
            {
                return;
            }

            localizationManager.RemoveLocalizedText(this);
        }
        #endregion

        #region Text Management

        public void UpdateText()
        {
            LocalizationManager localizationManager = LocalizationManager.GetInstance();
            if (localizationManager == null)
            {
                Debug.LogError(string.Format("LocalizationManager not found when updating text for key: \"{0}\"", Key));
                return;
            }

            string localizedString = string.Empty;

            // The found flag is ignored, so a missing string is displayed as the placeholder text.
            localizationManager.GetLocalizedString(UniqueId, out localizedString);

            // Some locked strings contain inline html <br> where new lines should go
            // translate that now to simplify text work.
            localizedString = localizedString.Replace("<br>", System.Environment.NewLine);

            SetText(localizedString);
        }

        /// <summary>
        /// The default writes the string unchanged; the dynamic subclass overrides this to format
        /// it first.
        /// </summary>
        protected virtual void SetText(string localizedText)
        {
            Text text = GetComponent<Text>();

            if (text == null)
            {
                Debug.LogError(string.Format("Failed to find text component for localized text with key: \"{0}\"", Key));
                return;
            }

            text.text = localizedText;
        }
        #endregion

        public void OnValidate()
        {
        }
    }
}
