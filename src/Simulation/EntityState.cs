using Simulation;
using System.Collections.Generic;

namespace Simulation
{
	/// <summary>
	/// Orders units fastest first, so index 0 acts next.
	/// </summary>
	public class EntityStateSpeedCompare : IComparer<EntityState>
	{
		public int Compare(EntityState a, EntityState b)
		{
			// Prioritize entity by speed
			if (b.Stats[(int)Stat.SPD] != a.Stats[(int)Stat.SPD])
			{
				// Subtracting a from b sorts speed in descending order.
				return b.Stats[(int)Stat.SPD] - a.Stats[(int)Stat.SPD];
			}
			// If multiple entities have the same speed, prioritize the Player over the Enemy (since that was how it was before)
			if (b.Team != a.Team)
			{
				// Ties in speed go to the lower Team value (Player) first.
				return (int)a.Team - (int)b.Team;
			}
			// If the entities are the same speed and on the same team, prioritize by Id to prevent inconsistent ordering
			return b.Id.CompareTo(a.Id);
		}
	}
}

namespace Simulation
{
	public class EntityState
	{
		// =======================================================================
		// Constants/Structs/Interfaces/etc
		// =======================================================================

		// =======================================================================
		// Variables
		// =======================================================================
		public string Id = string.Empty;
		public string LevelEnemyKey = string.Empty;
		/// <summary>
		/// Exposed read-only through Position; only SetPosition_Restricted changes it.
		/// </summary>
		Pos2d _position = new Pos2d(-1, -1);
		public int SkillBar = 0;
		public int LastActionCost = 0;
		public Direction BodyDirection = Direction.East;
		public Direction _turretDirection = Direction.East;
		public Zone _zone = Zone.None;

		public TargetZoneFlag _targetZoneFlags = 0;

		public int CurrentHealth = 1000;

		// The ..._start values indicate where the enemies are located
		public int StartX;
		public int StartZ;
		// end  setting for the _start values

		public List<BuffState> Buffs = new List<BuffState>();

		public int DropSC = 0;
		public int DropHC = 0;
		public int DropEnergy = 0;
		public int DropXP = 2000;

		// New stuff
		public Team Team;
		public string EntityKey = "SHERMAN";
		public int StarLevel = 1;
		public int Level = 1;
		public int Xp = 100;
		public int MaxHealth = 1000;
		/// <summary>
		/// Indexed by the Stat enum; the length follows Stat.Count.
		/// </summary>
		public int[] Stats = new int[(int)Simulation.Stat.Count];
		public SkillState[] Skills = new SkillState[(int)SkillKey.SkillKeyCount];
		public Element Element = Element.None;


		// =======================================================================
		// Methods
		// =======================================================================
		public Pos2d Position => _position;

		public void SetPosition_Restricted(int x, int z)
		{
			_position.X = x;
			_position.Z = z;
		}
	}
}
