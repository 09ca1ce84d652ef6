/*
 * Fires the given gun on the entity and finishes after 0.2 s; the factory pairs it with a
 * projectile and a hit effect.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_Shoot : PlaybackSegment_Base
{
    private const float ShootDuration = 0.2f;

    private int _gunIdx;

    public PlaybackSegment_Shoot(EntityVisualization visualization, EntityPlayback entityPlayback, int gunIdx)
        : base(visualization, entityPlayback)
    {
        _gunIdx = gunIdx;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _entityPlayback.TriggerShoot(_gunIdx);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        
        // The 0.2 s covers only this segment; projectile timing is tracked by its own PlayEffect
        // segment.
        if (_timer >= ShootDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
