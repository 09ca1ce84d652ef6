/*
 * Routes the action phase of a playback by action type. Skill and move consequences go to their
 * own factories, and any other type, including Unknown, uses the standard per-consequence mapping
 * with the Action context.
 */
using System.Collections.Generic;
using Simulation;

public class PlaybackFactory_Action {

    public static void AddActionConsequences(EntityVisualization visualization, Playback playback, List<Simulation.Consequence> consequences) {
        Simulation.Action.Type actionType = GetActionType(consequences);

        switch (actionType) {
            case Simulation.Action.Type.Skill:
                PlaybackFactory_ActionSkill.AddSkillConsequences(visualization, playback, consequences);
                break;
            case Simulation.Action.Type.Move:
                PlaybackFactory_ActionMove.AddMoveConsequences(visualization, playback, consequences);
                break;
            default:
                PlaybackFactory.AddStandardConsequences(visualization, playback, consequences, Simulation.Consequence.Context.Action);
                break;
        }
    }

    private static Simulation.Action.Type GetActionType(List<Simulation.Consequence> consequences) {
        Simulation.Action.Type type = Simulation.Action.Type.Unknown;
        // Only the first Action consequence's actionType is used; with none present the type stays
        // Unknown.
        foreach (Simulation.Consequence consequence in consequences) {
            if (consequence.ConsequenceType == Simulation.Consequence.Type.Action) {
                type = (Simulation.Action.Type)consequence._arguments["actionType"];
                break;
            }
        }

        return type;
    }

}
