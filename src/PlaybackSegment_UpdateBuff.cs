/*
 * Updates a buff's type and remaining duration through the visualization, then finishes after 0.1
 * s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_UpdateBuff : PlaybackSegment_Base
{
    private const float UpdateBuffDuration = 0.1f;

    private int _buffId;
    private Buff _buffType;
    private int _duration;

    public PlaybackSegment_UpdateBuff(EntityVisualization visualization, EntityPlayback entityPlayback, int buffId, Buff buffType, int duration)
        : base(visualization, entityPlayback)
    {
        _buffId = buffId;
        _buffType = buffType;
        _duration = duration;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Takes the same id, type and duration as ApplyBuff but calls UpdateBuff, and holds for
        // 0.1 s instead of 0.5 s.
        _entityVisualization.UpdateBuff(_entityPlayback, _buffId, _buffType, _duration);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= UpdateBuffDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
