/*
 * Holds one entity action: the acting entity, the action type and id, a skill, and a target entity
 * or a grid X/Z cell. The string constants hold key names for these fields. Warning 0649, for
 * fields never assigned, is suppressed around the struct.
 */
using System;

namespace Simulation {
#pragma warning disable 0649
    public struct ActionStruct {
        public const string EntityIdString = "entityId";
        public const string TypeString = "actionType";
        public const string SkillIdString = "skillIdString";
        public const string TargetIdString = "targetEntityIdString";
        public const string TargetXString = "TargetXString";
        public const string TargetZString = "TargetZString";

        public string EntityId;
        public Action.Type Type;
        public int ActionId;
        public string SkillId;
        public string TargetEntityId;
        public int TargetX;
        public int TargetZ;
    }
#pragma warning restore 0649

}
