/*
 * Shows healing from one entity to another and finishes after a fixed 0.5 s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_TakeHealing : PlaybackSegment_Base
{
    private const float TakeHealingDuration = 0.5f;

    private string _attackerId;
    private string _entityId;
    private int _amount;

    public PlaybackSegment_TakeHealing(EntityVisualization visualization, EntityPlayback entityPlayback, string attackerId, string entityId, int amount)
        : base(visualization, entityPlayback)
    {
        _attackerId = attackerId;
        _entityId = entityId;
        _amount = amount;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // Same shape as TakeDamage but without a hit efficiency; the amount goes through
        // unchanged.
        _entityPlayback.TriggerTakeHealing(_attackerId, _entityId, _amount);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= TakeHealingDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
