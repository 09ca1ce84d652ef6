/*
 * Triggers the glance reaction on the entity and reports itself done, visually and completely, 0.5
 * s after Start.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_Glance : PlaybackSegment_Base
{
    private const float GlanceDuration = 0.5f;

    public PlaybackSegment_Glance(EntityVisualization visualization, EntityPlayback entityPlayback)
        : base(visualization, entityPlayback)
    {
        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Requires a non-null entity playback.
        _entityPlayback.TriggerGlance();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= GlanceDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
