/*
 * A toggle for pausing the simulation. A click only queues PauseSimulation or ResumeSimulation.
 * The icon changes when those events reach the listeners, which also pick up pauses queued from
 * elsewhere.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

public class PlayPauseButton : MonoBehaviour
{
    public Image IconImage;
    public Sprite PlaySprite;
    public Sprite PauseSprite;

    /// <summary>
    /// This starts false, so Start shows the pause sprite until a PauseSimulation event arrives.
    /// </summary>
    bool _paused;

    void Start()
    {
        UpdateGraphics();

        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.PauseSimulation, OnPause);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ResumeSimulation, OnResume);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.PauseSimulation, OnPause);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ResumeSimulation, OnResume);
    }

    public void OnClick()
    {
        // _paused is not changed here. A second click before the queued event is handled queues
        // the same event again.
        if (_paused)
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ResumeSimulation);
        }
        else
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.PauseSimulation);
        }
    }

    void OnPause(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _paused = true;
        UpdateGraphics();
    }

    void OnResume(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _paused = false;
        UpdateGraphics();
    }

    void UpdateGraphics()
    {
        if (IconImage != null)
        {
            // The icon shows what a click would do: the play sprite while paused, the pause sprite
            // while running.
            if (_paused)
            {
                IconImage.sprite = PlaySprite;
            }
            else
            {
                IconImage.sprite = PauseSprite;
            }
        }
    }
}
