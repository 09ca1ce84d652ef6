/*
 * Slides the bar up and down between a shown and a retracted position. Each second it moves a set
 * number of units toward the target chosen by the visibility flag. ShowTopBar and ToggleTopBar
 * queue events, and their handlers change the flag that Update follows.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Events;

#pragma warning disable 0414

public class TopBar_Old : MonoBehaviour
{
    // Amount visible when retracted
    public int RetractedHeight;

    // Speed to hide topbar
    public int ExtractionSpeed;

    // Speed to retract
    public int RetractionSpeed;


    /// <summary>
    /// Height of the RectTransform at Start; stays 0 if there is none.
    /// </summary>
    private int ExtractedHeight;

    private int RetractedPosY;
    /// <summary>
    /// ExtractedPosY keeps its default of 0, so the shown position is anchored Y 0.
    /// </summary>
    private int ExtractedPosY;

    private RectTransform _rectTransform;

    private const string _visibleArgument = "Visible";
    private bool _visible;

    void Start()
    {
        _rectTransform = this.gameObject.GetComponent<RectTransform>();
        if (_rectTransform != null)
        {
            ExtractedHeight = Mathf.RoundToInt(_rectTransform.rect.height);
        }

        RetractedPosY = ExtractedHeight - RetractedHeight;

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ShowTopBar, OnShowTopBar);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ToggleTopBar, OnToggleTopBar);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ShowTopBar, OnShowTopBar);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ToggleTopBar, OnToggleTopBar);
    }

    void Update()
    {
        // Recomputed every frame so that a changed RetractedHeight takes effect. A height of 200
        // with 40 left visible gives a retracted Y of 160.
        RetractedPosY = ExtractedHeight - RetractedHeight;

        if (_rectTransform != null)
        {
            float y = _rectTransform.anchoredPosition.y;

            if (_visible)
            {
                if (y > ExtractedPosY)
                {
                    // Moves down by ExtractionSpeed per second without passing the target; a bar
                    // below the target snaps straight to it.
                    y = Mathf.Max(ExtractedPosY, y - (Time.deltaTime * ExtractionSpeed));
                    _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, y);
                }
                else if (y < ExtractedPosY)
                {
                    _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, ExtractedPosY);
                }
            }
            else
            {
                if (y < RetractedPosY)
                {
                    // Moves up by RetractionSpeed per second, capped at the retracted position. At
                    // a speed of 400 and 0.02 s per frame, that is 8 units per frame.
                    y = Mathf.Min(RetractedPosY, y + (Time.deltaTime * RetractionSpeed));
                    _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, y);
                }
                else if (y > RetractedPosY)
                {
                    _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, RetractedPosY);
                }
            }
        }
    }

    public void OnShowTopBar(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Throws if the Visible argument is missing or is not a bool.
        _visible = (bool)args[_visibleArgument];
    }

    public void OnToggleTopBar(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _visible = !_visible;
    }

    public static void ShowTopBar(bool visible)
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowTopBar, _visibleArgument, visible);
    }

    public static void ToggleTopBar()
    {
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ToggleTopBar);
    }
}
