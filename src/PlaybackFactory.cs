/*
 * Turns the list of simulation consequences for one step into a started Playback, or returns null
 * when the list is empty. The playback is built in three phases: PreAction consequences, then the
 * action's own consequences, then PostAction ones, with a WaitForAll barrier after each of the
 * first two phases. Each consequence becomes one typed segment that carries values from its
 * argument dictionary.
 */
using System.Collections.Generic;
using Simulation;

public class PlaybackFactory {

    public static Playback Create(EntityVisualization visualization, List<Simulation.Consequence> consequences) {
        Playback playback = null;

        if (consequences.Count > 0) {

            playback = new Playback();

            // Standard pre report
            AddStandardConsequences(visualization, playback, consequences, Simulation.Consequence.Context.PreAction);
            // The barrier can start only once no earlier segment is active or finishing. Since
            // segments start in queue order, all action playback waits until every pre-action
            // segment has fully finished.
            playback.AddSegment(CreateWaitForAllSegment());

            PlaybackFactory_Action.AddActionConsequences(visualization, playback, consequences);
            // The same barrier comes before the post-action consequences, so they never overlap
            // the action.
            playback.AddSegment(CreateWaitForAllSegment());

            // Standard post report
            AddStandardConsequences(visualization, playback, consequences, Simulation.Consequence.Context.PostAction);

            playback.Start();
        }

        return playback;
    }

    public static void AddStandardConsequences(EntityVisualization visualization, Playback parent, List<Simulation.Consequence> consequences, Simulation.Consequence.Context context) {
        foreach (Simulation.Consequence consequence in consequences) {
            // Only consequences whose context matches are added, each in its original list order;
            // the other contexts are left to the other phases.
            if (consequence.ContextType == context) {
                AddConsequencePlayback(visualization, parent, consequence);
            }
        }
    }

    public static void AddConsequencePlayback(EntityVisualization visualization, Playback parent, Simulation.Consequence consequence) {
        object entityIdObject = null;
        // The entity id is optional and falls back to an empty string, which is then used for the
        // entity playback lookup.
        string entityId = string.Empty;
        if (consequence._arguments.TryGetValue("entityId", out entityIdObject)) {
            entityId = (string)entityIdObject;
        }

        EntityPlayback playback = visualization.GetEntityPlayback(entityId);
        // Other arguments are read by indexer and unboxed, so a missing key throws
        // KeyNotFoundException and a value boxed as another type throws InvalidCastException.
        // Consequence types without a case add no segment.
        switch (consequence.ConsequenceType) {
            case Simulation.Consequence.Type.TakeDamage:
                parent.AddSegment(new PlaybackSegment_TakeDamage(visualization, playback, (string)consequence._arguments["attackerId"], entityId, (int)consequence._arguments["amount"], (Simulation.HitEfficiency)consequence._arguments["hitEfficiency"]));
            break;
            case Simulation.Consequence.Type.TakeHealing:
                parent.AddSegment(new PlaybackSegment_TakeHealing(visualization, playback, (string)consequence._arguments["attackerId"], entityId, (int)consequence._arguments["amount"]));
            break;
            case Simulation.Consequence.Type.ModifySkillBar:
                parent.AddSegment(new PlaybackSegment_ModifySkillBar(visualization, playback, (int)consequence._arguments["currentFrame"], (int)consequence._arguments["nextFrame"], (int)consequence._arguments["totalLength"]));
            break;
            case Simulation.Consequence.Type.SetCurrentTick:
                parent.AddSegment(new PlaybackSegment_SetCurrentTick(visualization, playback, (int)consequence._arguments["currentFrame"]));
            break;
            case Simulation.Consequence.Type.StartTurn:
                parent.AddSegment(new PlaybackSegment_StartTurn(visualization, playback, entityId));
            break;
            case Simulation.Consequence.Type.ApplyBuff:
                parent.AddSegment(new PlaybackSegment_ApplyBuff(visualization, playback, (int)consequence._arguments["localId"], (Simulation.Buff)consequence._arguments["type"], (int)consequence._arguments["duration"]));
            break;
            case Simulation.Consequence.Type.UpdateBuff:
                parent.AddSegment(new PlaybackSegment_UpdateBuff(visualization, playback, (int)consequence._arguments["localId"], (Simulation.Buff)consequence._arguments["type"], (int)consequence._arguments["duration"]));
            break;
            case Simulation.Consequence.Type.RemoveBuff:
                parent.AddSegment(new PlaybackSegment_RemoveBuff(visualization, playback, (int)consequence._arguments["localId"]));
            break;
            case Simulation.Consequence.Type.ResistBuff:
            // Both resist kinds share one segment that carries no data from the consequence.
            case Simulation.Consequence.Type.ResistStrip:
                parent.AddSegment(new PlaybackSegment_Resist(visualization, playback));
            break;
            case Simulation.Consequence.Type.GlanceBuff:
                parent.AddSegment(new PlaybackSegment_Glance(visualization, playback));
            break;
            case Simulation.Consequence.Type.Death:
                parent.AddSegment(new PlaybackSegment_Death(visualization, playback, entityId));
            break;
            case Simulation.Consequence.Type.Cleanse:
                parent.AddSegment(new PlaybackSegment_Cleanse(visualization, playback));
            break;
            case Simulation.Consequence.Type.Strip:
                parent.AddSegment(new PlaybackSegment_Strip(visualization, playback));
            break;
            case Simulation.Consequence.Type.UpdateCommandBar:
                parent.AddSegment(new PlaybackSegment_UpdateCommandBar(visualization, playback, (Simulation.Team)consequence._arguments["team"], (int)consequence._arguments["currentMana"]));
            break;
            case Simulation.Consequence.Type.ChangeRoom:
                parent.AddSegment(new PlaybackSegment_ChangeRoom(visualization, playback, (string)consequence._arguments["levelTitle"], (int)consequence._arguments["nextRoomIndex"], (int)consequence._arguments["amountOfRooms"]));
            break;
        }
    }

    /// <summary>
    /// WaitForAll waits for all active and finishing segments, WaitForVisuals only for active ones,
    /// and the delay segment waits for all and then lasts the given time.
    /// </summary>
    public static PlaybackSegment CreateWaitForAllSegment() {
        return new PlaybackSegment_WaitForAll();
    }

    public static PlaybackSegment CreateWaitForVisualsSegment() {
        return new PlaybackSegment_WaitForVisuals();
    }

    public static PlaybackSegment CreateDelaySegment(float delay) {
        return new PlaybackSegment_Delay(delay);
    }
}
