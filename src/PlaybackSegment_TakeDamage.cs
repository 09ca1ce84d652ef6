/*
 * Plays the damage reaction for one hit and holds for a fixed 0.5 s.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_TakeDamage : PlaybackSegment_Base
{
    private const float TakeDamageDuration = 0.5f;

    private string _attackerId;
    private string _entityId;
    private int _amount;
    private HitEfficiency _efficiency;

    public PlaybackSegment_TakeDamage(EntityVisualization visualization, EntityPlayback entityPlayback, string attackerId, string entityId, int amount, HitEfficiency efficiency)
        : base(visualization, entityPlayback)
    {
        _attackerId = attackerId;
        _entityId = entityId;
        _amount = amount;
        _efficiency = efficiency;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        // The attacker id, target id, amount and HitEfficiency go to the entity playback as given.
        // The 0.5 s hold stays the same whatever the amount or efficiency.
        _entityPlayback.TriggerTakeDamage(_attackerId, _entityId, _amount, _efficiency);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        if (_timer >= TakeDamageDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
