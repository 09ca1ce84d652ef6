/*
 * Triggers the cleanse reaction on the entity at Start and finishes after a fixed 0.5 s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_Cleanse : PlaybackSegment_Base
{
    private const float ResistDuration = 0.5f;

    public PlaybackSegment_Cleanse(EntityVisualization visualization, EntityPlayback entityPlayback)
        : base(visualization, entityPlayback)
    {
        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Requires a non-null entity playback; unlike Aim and Move there is no null guard.
        _entityPlayback.TriggerCleanse();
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
