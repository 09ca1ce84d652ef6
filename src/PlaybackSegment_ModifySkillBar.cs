/*
 * Pushes the entity's action-bar timing (current frame, next action frame, total length) to its
 * playback at Start.
 */
using UnityEngine;
using Simulation;

using Prilalio.Events;

public class PlaybackSegment_ModifySkillBar : PlaybackSegment_Base
{   
    /// <summary>
    /// With a zero duration the check in Update passes on the first call as long as _timer is not
    /// negative, so the segment ends one update after it starts.
    /// </summary>
    const float  ModifySkillBarDuration = 0.0f;
    private int _currentFrame;
    private int _nextActionFrame;
    private int _totalActionBarLength;

    public PlaybackSegment_ModifySkillBar(EntityVisualization visualization, EntityPlayback entityPlayback, int currentFrame, int nextActionFrame, int totalActionBarLength)
        : base(visualization, entityPlayback)
    {
        _currentFrame = currentFrame;
        _nextActionFrame = nextActionFrame;
        _totalActionBarLength = totalActionBarLength;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _entityPlayback.SetActionBarTimers(_currentFrame,  _nextActionFrame,  _totalActionBarLength);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        if (_timer >= ModifySkillBarDuration)
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
