/*
 * Announces a team's current command points by queuing an UpdateMana event, and finishes within
 * Start.
 */
using System.Collections.Generic;

using UnityEngine;

using Simulation;

public class PlaybackSegment_UpdateCommandBar : PlaybackSegment_Base
{
    Team _team;

    int _currentCommandPoints;

    public PlaybackSegment_UpdateCommandBar(EntityVisualization visualization, EntityPlayback entityPlayback, Team team, int currentCommandPoints)
        : base(visualization, entityPlayback)
    {
        _team = team;
        _currentCommandPoints = currentCommandPoints;
        
        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Listeners read the values under the keys team and points, boxed as object. A fresh
        // dictionary is built on each Start.
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("team", _team);
        args.Add("points", _currentCommandPoints);
        
        Prilalio.Events.QueuedEventManager.QueueEvent(Prilalio.Events.QueuedEventManager.QueuedEventType.UpdateMana, args);
        
        // Both flags are set right after queuing, so the segment ends as soon as it starts, and
        // Update only forwards to the base.
        _isVisuallyDone = true;
        _isCompletelyDone = true;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }
}
