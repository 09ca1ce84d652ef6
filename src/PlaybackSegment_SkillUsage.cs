/*
 * Starts the skill-use animation and sets its two finish flags at different times.
 */
using UnityEngine;
using Simulation;


public class PlaybackSegment_SkillUsage : PlaybackSegment_Base
{
    private const float SkillUsageDuration = 0.5f;

    private string _skillKey = string.Empty;

    public PlaybackSegment_SkillUsage(EntityVisualization visualization, EntityPlayback entityPlayback, string skillKey)
        : base(visualization, entityPlayback)
    {
        _skillKey = skillKey;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        _entityPlayback.TriggerUseSkill(_skillKey);

        // Visually done at once so it does not hold visual waits; completely done only after 0.5
        // s.
        _isVisuallyDone = true;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if (_timer >= SkillUsageDuration)
        {
            _isCompletelyDone = true;
        }
    }

}
