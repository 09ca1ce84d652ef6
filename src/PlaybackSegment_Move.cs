/*
 * Moves an entity's visual to a grid position and keeps running until its playback stops moving.
 */
using UnityEngine;
using Simulation;


public class PlaybackSegment_Move : PlaybackSegment_Base
{
    private Pos2d _position;
    private string _entityId = string.Empty;

    public PlaybackSegment_Move(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId, Pos2d position)
        : base(visualization, entityPlayback)
    {
        _entityId = entityId;
        _position = position;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

        if (_entityPlayback != null)
        {
            _entityPlayback.TriggerMoveTo(_entityId, _position);
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // A null entity playback, or one not moving by the first Update, ends the segment on that
        // Update.
        if (_entityPlayback == null || !_entityPlayback.IsMoving())
        {
            _isVisuallyDone = true;
            _isCompletelyDone = true;
        }
    }
}
