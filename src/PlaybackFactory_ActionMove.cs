/*
 * Adds at most one move segment, built from the first MoveTo consequence's entity id and target
 * position.
 */
using System.Collections.Generic;
using Simulation;

public class PlaybackFactory_ActionMove {

    public static void AddMoveConsequences(EntityVisualization visualization, Playback playback, List<Simulation.Consequence> consequences) {
        string entityId = string.Empty;
        Pos2d position = new Pos2d();
        bool movedEntity = false;

        // Later MoveTo consequences are ignored. movedEntity records whether one was found, since
        // entityId and position otherwise keep their empty defaults.
        foreach (Simulation.Consequence consequence in consequences) {
            if (consequence.ConsequenceType == Simulation.Consequence.Type.MoveTo) {
                entityId = (string)consequence._arguments["entityId"];
                position = (Pos2d)consequence._arguments["position"];
                movedEntity = true;
                break;
            }
        }

        // With no MoveTo consequence nothing is added, so the action phase of the playback is
        // empty.
        if (movedEntity) {
            PlaybackSegment segment = CreateMoveSegment(visualization, entityId, position);
            playback.AddSegment(segment);
        }
    }

    private static PlaybackSegment CreateMoveSegment(EntityVisualization visualization, string entityId, Pos2d position) {
        EntityPlayback entityPlayback = visualization.GetEntityPlayback(entityId);

        return new PlaybackSegment_Move(visualization, entityPlayback, entityId, position);
    }
}
