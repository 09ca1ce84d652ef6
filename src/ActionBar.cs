/*
 * Shows one marker per living entity along a horizontal bar and places each one by how many ticks
 * remain until that entity's next action. A visuals request rebuilds every marker from the current
 * game state. Death and removal events destroy a single marker. Tick and action-value events
 * update the stored tick or one marker's next action, then lay out all markers again. The layout
 * puts player markers left of the group's centre and all others to the right, numbers them by
 * action order, enlarges the first and draws it on top. Listeners are added in Start and removed
 * in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;
using UnityEngine.UI;

public class ActionBar : MonoBehaviour
{
    public GameObject ActionIndicatorPrefab;
    public GameObject ActionIndicatorGroup;

    /// <summary>
    /// Markers keyed by entity id. Each entry owns an instantiated GameObject, which must be
    /// destroyed whenever its entry is dropped. Dictionary.Add throws if the same id is added
    /// twice.
    /// </summary>
    Dictionary<string, ActionMarker> _actionMarkers = new Dictionary<string, ActionMarker>();
    /// <summary>
    /// Reference tick for the layout; a marker's offset from the centre grows with NextAction minus
    /// this value.
    /// </summary>
    private int _currentTick = 0;

    /// <summary>
    /// Gap in UI units between the centre and a marker whose action is due now; the same amount is
    /// also kept back from each edge.
    /// </summary>
    const float MinDistance = 40f;
    const float NextTurnScale = 1.3f;

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestEntityRemove, OnRequestEntityRemove);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TriggerDeath, OnTriggerDeath);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SetCurrentTick, OnSetCurrentTick);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SetActionBarValues, OnSetActionBarValues);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestVisuals, OnRequestVisuals);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestEntityRemove, OnRequestEntityRemove);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TriggerDeath, OnTriggerDeath);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SetCurrentTick, OnSetCurrentTick);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SetActionBarValues, OnSetActionBarValues);
    }

    private class ActionOrderSorter : IComparer<ActionMarker>
    {
        public int Compare(ActionMarker a1, ActionMarker a2)
        {
            // Sorts ascending, so the entity acting soonest comes first; List.Sort gives no
            // guaranteed order between equal values.
            return a1.NextAction - a2.NextAction;
        }
    }

    private void UpdateAllIndicators(bool snap)
    {
        // The tick span that maps onto a full half-width: the action cost that ActionHelpers
        // returns for speed 80.
        int fastTier = ActionHelpers.GetActionCostFromSpeed(80, Constants.BaseLineActionCost);

        if (ActionIndicatorGroup != null)
        {
            RectTransform r = ActionIndicatorGroup.GetComponent<RectTransform>();
            if (r != null)
            {
                float width = r.rect.width;
                float half = width * 0.5f;
                float edgeOffset = half - MinDistance;
                foreach (var turn in _actionMarkers)
                {
                    // Worked example: width 400 gives half 200 and edgeOffset 160. A marker 50
                    // ticks ahead with fastTier 100 gives 0.5, so a player marker sits at
                    // −160·0.5−40 = −120 and an enemy marker at +120. A marker due now sits at
                    // ±40, and fractions above 1 run past the inset edge.
                    float percentWay = (turn.Value.NextAction - _currentTick) / (float)fastTier;
                    if (turn.Value.Team == Team.Player)
                    {
                        percentWay = -edgeOffset * percentWay - MinDistance;
                    }
                    else
                    {
                        percentWay = edgeOffset * percentWay + MinDistance;
                    }
                    turn.Value.SetDesiredX(percentWay, snap);
                }
            }
        }

        // Runs even when the group or its RectTransform is missing, so numbering, scale and draw
        // order still update.
        List<ActionMarker> list = new List<ActionMarker>();
        foreach (var turn in _actionMarkers)
        {
            list.Add(turn.Value);
        }

        list.Sort(new ActionOrderSorter());

        for (int i = 0; i < list.Count; ++i)
        {
            ActionMarker marker = list[i];

            marker.SetTurnNumber(i + 1);

            float scale = 1f;
            if (i == 0)
            {
                scale = NextTurnScale;
            }
            marker.SetDesiredScale(scale, snap);
            // Reverses sibling order so the earliest marker is the last child and Unity UI draws
            // it above the others.
            marker.gameObject.transform.SetSiblingIndex(list.Count - i - 1);
        }
    }

    /* Need to clear both the dictionary and the actual views in the UI */
    public void OnRequestVisuals(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // Rebuilding without clearing first would call Add with ids that are already stored.
        ClearActionIndicators();

        GameState game = ClientState.Instance.Game;

        List<EntityState> entities = EntityHelpers.GetAllEntities(game);
        foreach (EntityState entity in entities)
        {
            CreateActionIndicator(entity);
        }

        // The tick is set after the markers are created, and the layout snaps so markers appear in
        // place without easing in.
        _currentTick = game.TotalTickCount;

        UpdateAllIndicators(true);
    }

    private void ClearActionIndicators()
    {
        foreach (var marker in _actionMarkers)
        {
            UnityEngine.Object.Destroy(marker.Value.gameObject);
        }
        _actionMarkers.Clear();
    }

    void CreateActionIndicator(EntityState entityState)
    {
        // Dead entities get no marker, so later removal events for them find nothing and do
        // nothing.
        if (!EntityHelpers.IsAlive(entityState))
        {
            return;
        }

        if (ActionIndicatorPrefab != null && ActionIndicatorGroup != null)
        {
            GameObject turn = Instantiate(ActionIndicatorPrefab, ActionIndicatorGroup.transform);
            if (turn != null)
            {
                ActionMarker marker = turn.GetComponent<ActionMarker>();
                if (marker != null)
                {
                    var game = ClientState.Instance.Game;

                    int tick = game.TotalTickCount;
                    // Stores an absolute tick. SkillBar is added to the current TotalTickCount, so
                    // SkillBar 30 at tick 100 gives NextAction 130.
                    marker.Initialize(entityState.Id, entityState.Team, entityState.SkillBar + tick);
                    _actionMarkers.Add(entityState.Id, marker);
                }
            }
        }
    }

    public void OnTriggerDeath(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        // The cast throws if "entityId" is missing or not a string; an id with no marker is
        // ignored by RemoveEntity.
        string entityId = (string)args["entityId"];
        RemoveEntity(entityId);
    }

    public void OnRequestEntityRemove(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        string id = (string)args["id"];
        // Unlike the death handler, this one skips null or empty ids.
        if (!string.IsNullOrEmpty(id))
        {
            RemoveEntity(id);
        }
    }

    void RemoveEntity(string entityId)
    {
        ActionMarker marker = null;
        // Unknown ids are ignored; the entry leaves the dictionary at once, while Unity destroys
        // the object at the end of the frame.
        if (_actionMarkers.TryGetValue(entityId, out marker))
        {
            _actionMarkers.Remove(entityId);
            UnityEngine.Object.Destroy(marker.gameObject);
        }
    }

    public void OnSetCurrentTick(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _currentTick = (int)args["tick"];
        // Passes false so markers ease toward their new positions instead of jumping.
        UpdateAllIndicators(false);
    }

    public void OnSetActionBarValues(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        _currentTick = (int)args["tick"];
        int nextTurn = (int)args["nextAction"];
        string id = (string)args["id"];
        ActionMarker marker = null;

        // An unknown id still updates the tick and re-lays out every marker.
        if (_actionMarkers.TryGetValue(id, out marker))
        {
            marker.NextAction = nextTurn;
        }

        UpdateAllIndicators(false);
    }
}
