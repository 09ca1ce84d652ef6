/*
 * Turns the acting entity toward a target with one gun and counts as finished, both visually and
 * completely, once that gun stops aiming.
 */
using UnityEngine;
using Simulation;


public class PlaybackSegment_Aim : PlaybackSegment_Base
{
    private int _gunIdx;
    private string _targetId = string.Empty;

    public PlaybackSegment_Aim(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId, string targetId, int gunIdx)
        : base(visualization, entityPlayback)
    {
        _targetId = targetId;
        _gunIdx = gunIdx;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        if (_entityPlayback != null)
        {
            _entityPlayback.TriggerAim(_targetId, _gunIdx);
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // A missing entity playback ends the segment on its first Update, just as a gun that has
        // stopped aiming does.
        if (_entityPlayback == null || !_entityPlayback.IsAiming(_gunIdx))
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
