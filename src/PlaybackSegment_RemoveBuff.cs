/*
 * Removes a buff by id from the entity through the visualization and finishes after 0.1 s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_RemoveBuff : PlaybackSegment_Base
{
    private const float RemoveBuffDuration = 0.1f;

    private int _buffId;

    public PlaybackSegment_RemoveBuff(EntityVisualization visualization, EntityPlayback entityPlayback, int buffId)
        : base(visualization, entityPlayback)
    {
        _buffId = buffId;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Only the buff id is passed here, whereas apply and update also pass the type and
        // duration.
        _entityVisualization.RemoveBuff(_entityPlayback, _buffId);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= RemoveBuffDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
