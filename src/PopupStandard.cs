/*
 * A popup that renders a header, body text, optional close button and action buttons from settings
 * passed in beforehand. The manager calls Initialize right after Instantiate, which is before
 * Unity runs Start, so the stored settings are in place when Start calls Populate. Populate first
 * clears earlier button instances and the body text, then applies each setting. It ignores its
 * dictionary argument because every value comes from Initialize.
 */
using Prilalio.Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupStandard : Popup
{
    public delegate void ButtonCallback();

    public struct ButtonDesc
    {
        public string UnLocalizedButtonLabel;
        public int ButtonLabelStringUid;
        public ButtonCallback Callback;
    }
    
    public GameObject HeaderPanel;
    public LocalizedText HeaderText;
    public LocalizedText Text;
    public GameObject ButtonPanel;
    public PopupStandardButton ButtonPrefab;
    public GameObject CloseButton;
   
    private bool _showHeader = false;
    private int _headerStringUid;
    private int _textStringUid;
    private List<ButtonDesc> _buttonDescs;
    /// <summary>
    /// Popups placed without going through Initialize keep these defaults: header hidden, close
    /// button shown, manual close allowed.
    /// </summary>
    private bool _showCloseButton = true;
    private bool _allowManualClose = true;

    private List<GameObject> _buttonInstances = new List<GameObject>();

    public void Initialize(bool showHeader, int headerStringUid, int textStringUid, List<ButtonDesc> buttonDescs, bool showCloseButton, bool allowClose)
    {
        _showHeader = showHeader;
        _headerStringUid = headerStringUid;
        _textStringUid = textStringUid;
        // Only the list reference is stored, so changes to the caller's list before Populate runs
        // affect which buttons are created.
        _buttonDescs = buttonDescs;
        _showCloseButton = showCloseButton;
        _allowManualClose = allowClose;
    }

    public void Start()
    {
        Populate(null);
    }

    private void Clear()
    {
        if (Text != null)
        {
            // Resetting to -1, the same value the manager uses for missing text, leaves no stale
            // text if Populate is called again.
            Text.UniqueId = -1;
        }

        foreach(GameObject go in _buttonInstances)
        {
            Destroy(go);
        }

        _buttonInstances.Clear();
    }

    public override bool AllowsManualClose()
    {
        return _allowManualClose;
    }

    public override void Populate(Dictionary<string, object> args)
    {
        Clear();

        if (HeaderPanel != null)
        {
            HeaderPanel.SetActive(_showHeader);
        }

        if (_showHeader && HeaderText != null)
        {
            // When the header is hidden, HeaderText keeps whatever id it already had.
            HeaderText.UniqueId = _headerStringUid;
        }

        if (CloseButton != null)
        {
            CloseButton.SetActive(_showCloseButton);
        }

        if (Text != null)
        {
            Text.UniqueId = _textStringUid;
        }
        
        // A null descriptor list, which is what the manager passes when the Buttons key is absent,
        // produces no action buttons, and an empty list does the same.
        if (ButtonPrefab != null && ButtonPanel != null && _buttonDescs != null)
        {
            foreach (ButtonDesc desc in _buttonDescs)
            {
                PopupStandardButton button = Instantiate(ButtonPrefab, ButtonPanel.transform);
                if (button != null)
                {
                    button.Initialize(desc);
                    _buttonInstances.Add(button.gameObject);
                }
            }
        }
    }
}
