/*
 * Triggers the resist reaction on the entity at Start and finishes after a fixed 0.5 s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_Resist : PlaybackSegment_Base
{
    private const float ResistDuration = 0.5f;

    public PlaybackSegment_Resist(EntityVisualization visualization, EntityPlayback entityPlayback)
        : base(visualization, entityPlayback)
    {
        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Requires a non-null entity playback.
        _entityPlayback.TriggerResist();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= ResistDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
