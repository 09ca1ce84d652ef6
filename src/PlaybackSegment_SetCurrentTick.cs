/*
 * Sets the visualization's current tick to a simulation frame at Start and ends on the next
 * Update.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_SetCurrentTick : PlaybackSegment_Base
{
    private const float SetCurrentTickDuration = 0.0f;

    private int _currentFrame;

    public PlaybackSegment_SetCurrentTick(EntityVisualization visualization, EntityPlayback entityPlayback, int currentFrame)
        : base(visualization, entityPlayback)
    {
        _currentFrame = currentFrame;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _entityVisualization.SetCurrentTick(_currentFrame);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // With a zero threshold the check passes on the first Update for any non-negative _timer.
        if (_timer >= SetCurrentTickDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
