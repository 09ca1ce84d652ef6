/*
 * Plays the death animation and announces it with a queued TriggerDeath event that carries the
 * entity id under the key entityId, then finishes after 0.1 s.
 */
using UnityEngine;

using Simulation;
using Prilalio.Events;

public class PlaybackSegment_Death : PlaybackSegment_Base
{
    private const float DeathDuration = 0.1f;

    private string _entityId;

    public PlaybackSegment_Death(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId)
        : base(visualization, entityPlayback)
    {
        _entityId = entityId;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // The animation is triggered before the event is queued. The segment's own 0.1 s timing
        // does not depend on how long the animation runs.
        _entityPlayback.TriggerDeath();

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.TriggerDeath, "entityId", _entityId);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= DeathDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
