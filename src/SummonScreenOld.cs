/*
 * Runs a three-step summon flow as a state machine that switches which of the main, anticipation
 * and result groups is active. OpenScroll moves it into the opening animation.
 * OpenScroll_Completed either marks the result as received and forwards the new entity ids and
 * scroll keys as SummonScreenShowSummonResult, or drops back to OpenScroll on failure. Update
 * moves to ShowResult once a result is in and either a skip was requested or OpenTime has passed.
 * SummonScreenAcceptScrollOpening returns the flow to its start.
 */
using Prilalio.Events;
using Prilalio.Json;

using UnityEngine;
using System.Collections.Generic;

public class SummonScreenOld : NavigationScreen
{
    public static string ScrollKeyString = "key";
    public static string ScrollOpeningResultIdString = "id";
    public static string ScrollOpeningResultScrollKey = "scrollKey";

    /// <summary>
    /// Set in Start, so Instance is null until this component's Start has run, and a later instance
    /// replaces it.
    /// </summary>
    private static SummonScreenOld _instance;
    public static SummonScreenOld Instance
    {
        get { return _instance; }
    }

    // Fields

    public GameObject SummonMainGroup;
    public SummonAnticipation SummonAnticipationGroup;
    public GameObject SummonResultGroup;

    private bool _resultReceived = false;
    private bool _skipRequested = false;

    /// <summary>
    /// Seconds since the last entry into ShowOpeningAnimation; Update adds to it every frame in
    /// every state.
    /// </summary>
    private float _openingTimer = 0.0f;
    /// <summary>
    /// Minimum seconds the anticipation plays before the result unless skipped. A result arriving
    /// at 1.2 s is shown at 3 s; one arriving at 4 s is shown on the next Update.
    /// </summary>
    private const float OpenTime = 3.0f;

    // State
    enum State
    {
        OpenScroll,
        ShowOpeningAnimation,
        ShowResult,
        
        Count,
        None
    }
    /// <summary>
    /// Starts at None, which no case handles, so the first SetState(OpenScroll) in Start is not
    /// skipped by the equality check.
    /// </summary>
    private State _state = State.None;

    private void Start()
    {
        _instance = this;
        
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScroll_Completed);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenAcceptScrollOpening, OnAcceptScrollOpening);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenSkipSummonAnimation, OnSkipSummonAnimation);
        
        SetState(State.OpenScroll);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScroll_Completed);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenAcceptScrollOpening, OnAcceptScrollOpening);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenSkipSummonAnimation, OnSkipSummonAnimation);
    }

    private void SetState(State state)
    {
        // Re-entering the current state does nothing, so a second OpenScroll during the animation
        // does not reset the timer or flags.
        if (_state == state)
        {
            return;
        }

        _state = state;

        switch (_state)
        {
            case State.OpenScroll:
            {
                if (SummonMainGroup != null)
                {
                    SummonMainGroup.SetActive(true);
                }
                
                if (SummonResultGroup != null)
                {
                    SummonResultGroup.SetActive(false);
                }

                if (SummonAnticipationGroup != null)
                {
                    SummonAnticipationGroup.gameObject.SetActive(false);
                }
            }
            break;
            
            case State.ShowOpeningAnimation:
            {
                // Flags and timer are reset on entry so a result or skip from an earlier opening
                // cannot end this one early.
                _resultReceived = false;
                _skipRequested = false;
                _openingTimer = 0;
                
                if (SummonMainGroup != null)
                {
                    SummonMainGroup.SetActive(false);
                }

                if (SummonResultGroup != null)
                {
                    SummonResultGroup.SetActive(false);
                }

                if (SummonAnticipationGroup != null)
                {
                    SummonAnticipationGroup.Initialize();
                    SummonAnticipationGroup.gameObject.SetActive(true);
                }
            }
            break;
            
            case State.ShowResult:
            {
                if (SummonMainGroup != null)
                {
                    SummonMainGroup.SetActive(false);
                }

                if (SummonResultGroup != null)
                {
                    SummonResultGroup.SetActive(true);
                }

                if (SummonAnticipationGroup != null)
                {
                    SummonAnticipationGroup.gameObject.SetActive(false);
                }
            }
            break;
        }
    }

    public void Update()
    {
        _openingTimer += Time.deltaTime;
        if (_state == State.ShowOpeningAnimation && _resultReceived)
        {
            // A skip takes effect only after the result has arrived; until then the flag just
            // waits.
            if (_skipRequested || _openingTimer >= OpenTime)
            {
                SetState(State.ShowResult);

            }
        }
    }

    private void OnOpenScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        SetState(State.ShowOpeningAnimation);
    }

    private void OnOpenScroll_Completed(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // A missing "success" key or a non-bool value throws here before any state changes.
        var success = (bool)args["success"];
        if (success)
        {
            // Set before the result event is queued so Update can leave the animation as soon as
            // the timer or a skip allows.
            _resultReceived = true;

            var newEntities = ResponseDataHelpers.GetNewEntities((JSONObject)args["data"]);
            var openedScrollKeys = ResponseDataHelpers.GetOpenedScrollKeys((JSONObject)args["data"]);
            
            var argument = new Dictionary<string, object>();
            // The values are the full arrays from the response, not single items, stored under the
            // keys declared at the top of the class.
            argument.Add(ScrollOpeningResultIdString, newEntities);
            argument.Add(ScrollOpeningResultScrollKey, openedScrollKeys);
            
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenShowSummonResult, argument);
        }
        else
        {
            //reset scroll
            SetState(State.OpenScroll);
        }
    }

    /// <summary>
    /// Returns to the start state, hiding the result group and showing the main group.
    /// </summary>
    private void OnAcceptScrollOpening(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        SetState(State.OpenScroll);
    }

    private void OnSkipSummonAnimation(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Only records the request; Update acts on it once a result is in, and entering
        // ShowOpeningAnimation clears it.
        _skipRequested = true;
    }
}
