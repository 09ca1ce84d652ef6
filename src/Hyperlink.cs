/*
 * Shows a clickable link whose label comes either from a localized text id or from a plain string,
 * and opens the stored URL with Application.OpenURL when clicked.
 */
using Prilalio.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Hyperlink : MonoBehaviour
{
    public LocalizedText LocalizedText;
    public Text Title;

    private String _url;
    private int _localizedDisplayTextId;
    private String _title;

    public void SetUrlAndDisplayText(string url, string title)
    {
        _url = url;
        _title = title;

        // We need to remove the localized text object so it doesn't have continue trying to populate the text.
        if (LocalizedText != null)
        {
            LocalizationManager.GetInstance().RemoveLocalizedText(LocalizedText);
            LocalizedText.enabled = false;
            // Destroy only takes effect later in the frame, so the field is also nulled to make
            // Populate skip the localized branch right away.
            Destroy(LocalizedText);
            LocalizedText = null;
        }

        Populate();
    }

    public void SetUrlAndDisplayTextId(string url, int localizedDisplayText)
    {
        _url = url;
        _localizedDisplayTextId = localizedDisplayText;

        Populate();
    }

    public void Populate()
    {
        Clear();
        // The localized id is used only when a URL is set; otherwise the plain title is written,
        // which is null unless SetUrlAndDisplayText stored one.
        if (LocalizedText != null && !String.IsNullOrEmpty(_url))
        {
            LocalizedText.UniqueId = _localizedDisplayTextId;
        }
        else if (Title != null)
        {
            Title.text = _title;
        }
    }

    private void Clear()
    {
        if (LocalizedText != null)
        {
            LocalizedText.UniqueId = -1;
        }
    }

    public void OnClick()
    {
        if (!String.IsNullOrEmpty(_url))
        {
            Application.OpenURL(_url);
        }
    }
}
