/*
 * A configurable debug popup: Initialize stores header, body text, close-button and manual-close
 * settings plus button descriptions, and Start calls Populate to build the view from them.
 * Initialize therefore has to run before Start for those values to show. Populate ignores its
 * args, clears the body text and previously spawned buttons, applies header and close-button
 * visibility, and spawns one PopupStandardButton per description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupDebug : Popup
{
    public GameObject HeaderPanel;
    public Text HeaderText;
    public Text Text;

    public GameObject ButtonPanel;
    public PopupStandardButton ButtonPrefab;

    public GameObject CloseButton;

    private bool _showHeader;
    private bool _showCloseButton;
    private string _headerText;
    private string _mainText;
    private bool _allowManualClose;

    private List<PopupStandard.ButtonDesc> _buttonDescs;
    /// <summary>
    /// Buttons spawned by the last Populate, destroyed by Clear so that a repopulate doesn't
    /// duplicate them.
    /// </summary>
    private List<GameObject> _buttonInstances = new List<GameObject>();

    public void Initialize(bool showCloseButton, bool showHeader, string headerText, string mainText, List<PopupStandard.ButtonDesc> buttons, bool allowClose)
    {
        _showHeader = showHeader;
        _showCloseButton = showCloseButton;
        _headerText = headerText;
        _mainText = mainText;
        // The list is kept by reference, so later changes to it show up on the next Populate.
        _buttonDescs = buttons;
        _allowManualClose = allowClose;
    }

    public override bool AllowsManualClose()
    {
        return _allowManualClose;
    }

    public void Start()
    {
        Populate();
    }

    private void Clear()
    {
        if (Text != null)
        {
            Text.text = string.Empty;
        }

        foreach (GameObject obj in _buttonInstances)
        {
            Destroy(obj);
        }
        _buttonInstances.Clear();
    }

    public override void Populate(Dictionary<string, object> args=null)
    {
        Clear();

        // Shows CloseButton when it is assigned; its real
        // visibility is set further down.
        if (CloseButton != null) CloseButton.SetActive(true);

        if (HeaderPanel != null)
        {
            HeaderPanel.SetActive(_showHeader);
        }

        // Header text is written only when the header is shown; a hidden header keeps its previous
        // text.
        if (_showHeader && HeaderText != null)
        {
            HeaderText.text = _headerText;
        }

        if (Text != null)
        {
            Text.text = _mainText;
        }

        if (CloseButton != null)
        {
            CloseButton.SetActive(_showCloseButton);
        }

        // A null description list spawns no buttons, and so does an empty one.
        if (ButtonPrefab != null && ButtonPanel != null && _buttonDescs != null)
        {
            foreach (PopupStandard.ButtonDesc desc in _buttonDescs)
            {
                PopupStandardButton logicInstance = Instantiate(ButtonPrefab, ButtonPanel.transform);
                if (logicInstance != null)
                {
                    logicInstance.Initialize(desc);
                    _buttonInstances.Add(logicInstance.gameObject);
                }
            }
        }
    }
}
