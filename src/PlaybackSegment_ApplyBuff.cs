/*
 * Shows a buff being applied through the visualization at Start. It reports itself done after a
 * fixed half second, whatever the buff's own visuals are doing.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_ApplyBuff : PlaybackSegment_Base
{
    private const float ApplyBuffDuration = 0.5f;

    /// <summary>
    /// The buff id, type and duration are passed unchanged to EntityVisualization.ApplyBuff.
    /// </summary>
    private int _buffId;
    private Buff _buffType;
    private int _duration;

    public PlaybackSegment_ApplyBuff(EntityVisualization visualization, EntityPlayback entityPlayback, int buffId, Buff buffType, int duration)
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

        _entityVisualization.ApplyBuff(_entityPlayback, _buffId, _buffType, _duration);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= ApplyBuffDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
