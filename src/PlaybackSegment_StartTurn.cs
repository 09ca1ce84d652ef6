/*
 * Highlights the entity whose turn begins and finishes within Start itself.
 */
using UnityEngine;
using Simulation;


public class PlaybackSegment_StartTurn : PlaybackSegment_Base
{
	private string _entityId;

    public PlaybackSegment_StartTurn(EntityVisualization visualization, EntityPlayback entityPlayback, string entityId)
        : base(visualization, entityPlayback)
    {
		_entityId = entityId;

        WaitMode = EWaitMode.WaitNone;
    }

    public override void Start()
    {
        base.Start();

		// Both flags are set before the highlight call, so the segment counts as done the moment
		// it starts, and Update only forwards to the base.
		_isVisuallyDone = true;
		_isCompletelyDone = true;

        _entityVisualization.ShowTurnHighlight(_entityId);

    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }
}
