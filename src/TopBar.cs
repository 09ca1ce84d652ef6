/*
 * Sets up the top bar for each navigation screen: it toggles the corner widgets, spawns the
 * currency widgets from prefabs and sets the title. SetScreen reads the screen's options after
 * destroying the widgets spawned by the previous call. An UpdateTopBarTitle event can change the
 * title between calls. Update also watches for a three-finger touch to open a debug popup with the
 * player's display name, and no new popup opens until a PopupClosed event arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prilalio.Events;

#pragma warning disable 0414

public class TopBar : MonoBehaviour
{
    /// <summary>
    /// Argument keys expected in UpdateTopBarTitle events.
    /// </summary>
    public const string TitleString = "title";
    public const string ShowTitleString = "showTitle";

    public enum TopLeftCornerOption
    {
        None = 0,
        BackButton,
        PlayerProfile,
    }

    public enum TopRightAreaOption
    {
        SoftCurrency = 0,
        HardCurrency,
        PVEEnergy,
        PVPEnergy,
    }

    public enum TopRightCornerOption
    {
        None = 0,
        HomeButton,
        SettingsButton,
    }

    public Text TitleText;

    /// <summary>
    /// Each array is indexed by enum value, so element order must follow the enum. The arrays start
    /// at the enum counts: 3, 4 and 3.
    /// </summary>
    public GameObject[] TopLeftCornerGameObjects = new GameObject[Enum.GetValues(typeof(TopLeftCornerOption)).Length];
    public GameObject[] TopRightAreaPrefabs = new GameObject[Enum.GetValues(typeof(TopRightAreaOption)).Length];
    public GameObject[] TopRightCornerGameObjects = new GameObject[Enum.GetValues(typeof(TopRightCornerOption)).Length];
    public GameObject TopRightAreaGroup;
    public bool ShowDebugPlayerName = true;

    /// <summary>
    /// Currency widgets spawned by the last SetScreen and destroyed by Clear.
    /// </summary>
    private List<GameObject> _instances = new List<GameObject>();
    /// <summary>
    /// Stops the debug popup from being queued again every frame while three fingers stay down.
    /// </summary>
    private bool _showingDebugPopup = false;

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.UpdateTopBarTitle, OnUpdateTitle);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PopupClosed, OnPopupClosed);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.UpdateTopBarTitle, OnUpdateTitle);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PopupClosed, OnPopupClosed);
    }

    void Update()
    {
        if ((Input.touches.Length == 3) && (_showingDebugPopup == false))
        {
            // If any of the three touches has ended or been cancelled this frame, the popup is not
            // triggered.
            bool isNewTouch = true;
            foreach (var touch in Input.touches)
            {
                if ((touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled))
                {
                    isNewTouch = false;
                    break;
                }
            }

            if (isNewTouch == true)
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ShowHeader", true);
                args.Add("HeaderString", "Player ID");
                args.Add("TextString", GameData.Player.GetAccountData().DisplayName);
                QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowDebugPopup, args);
                // Cleared by any PopupClosed event, not only the one for the debug popup.
                _showingDebugPopup = true;
                return;
            }
        }
    }

    void OnPopupClosed(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        _showingDebugPopup = false;
    }

    public void SetScreen(NavigationScreen screen)
    {
        // Clear out existing widgets
        Clear();

        ///////////////////////////////////////////////////////////////////////
        // Top Left Corner

        TopLeftCornerOption topLeftCorner = screen.TopLeftCornerOption;
        for (int i = 0; i < TopLeftCornerGameObjects.Length; ++i)
        {
            if (TopLeftCornerGameObjects[i] != null)
            {
                // Only the object at the chosen enum index stays active. None is index 0, so an
                // object placed there shows when no option is chosen.
                TopLeftCornerGameObjects[i].SetActive((int)topLeftCorner == i);
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Title

        bool showTitle = screen.ShowTitle;
        if (TitleText != null)
        {
            if (showTitle)
            {
                // Only set text if we want to show it
                string title = screen.GetTitle();
                // Titles are shown in upper case; a hidden title keeps its old text.
                TitleText.text = title.ToUpper();
            }

            TitleText.gameObject.SetActive(showTitle);
        }

        ///////////////////////////////////////////////////////////////////////
        // Top Right Currencies

        TopRightAreaOption[] topRightAreaOptions = screen.TopRightAreaOptions;
        if (TopRightAreaGroup != null)
        {
            for (int i = 0; i < topRightAreaOptions.Length; ++i)
            {
                // Options may repeat; each one spawns its own instance, in the screen's order.
                GameObject prefab = TopRightAreaPrefabs[(int)topRightAreaOptions[i]];
                if (prefab != null)
                {
                    GameObject instance = GameObject.Instantiate(prefab, TopRightAreaGroup.transform);
                    if (instance != null)
                    {
                        _instances.Add(instance);
                    }
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // Top Right Corner

        TopRightCornerOption topRightCorner = screen.TopRightCornerOption;
        for (int i = 0; i < TopRightCornerGameObjects.Length; ++i)
        {
            if (TopRightCornerGameObjects[i] != null)
            {
                TopRightCornerGameObjects[i].SetActive((int)topRightCorner == i);
            }
        }
    }

    /// <summary>
    /// Only spawned currency widgets are destroyed; corner objects are toggled, not spawned.
    /// </summary>
    private void Clear()
    {
        foreach (var v in _instances)
        {
            Destroy(v);
        }
        _instances.Clear();
    }

    private void OnUpdateTitle(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Throws if showTitle is missing; the title is only read when it will be shown.
        bool showTitle = (bool)args[ShowTitleString];
        if (TitleText != null)
        {
            if (showTitle)
            {
                // Only set text if we want to show it
                string title = (string)args[TitleString];
                TitleText.text = title.ToUpper();
            }

            TitleText.gameObject.SetActive(showTitle);
        }
    }
}
