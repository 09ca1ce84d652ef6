/*
 * Plays an audio key for an entity through the visualization and then holds for a duration the
 * caller chooses.
 */
using UnityEngine;

using Simulation;


public class PlaybackSegment_PlayAudio : PlaybackSegment_Base
{
    private float _duration;
    private string _entityId = string.Empty;
    private string _audioKey = string.Empty;

    public PlaybackSegment_PlayAudio(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId, string audioKey, float duration)
        : base(visualization, entityPlayback)
    {
        _entityId = entityId;
        _audioKey = audioKey;
        _duration = duration;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _entityVisualization.PlayAudio(_entityId, _audioKey);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // The duration is only a hold time: with 1.5 s the segment ends once _timer reaches 1.5,
        // whether or not the sound has stopped. A duration of 0 ends it on the first Update.
        if (_timer >= _duration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
