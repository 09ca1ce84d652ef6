/*
 * Holds the simulation's state: the tick count, random source, board size, per-team area and zone
 * tables, the active entities of each team, and enemy rooms that become team 1's entities one at a
 * time. Rooms are set up with SetAmountOfRooms and AddEnemyEntity, then activated with
 * SetActiveRoom or SetNextRoom, which copy a room's array reference into ActiveEntityState[1].
 * Pathfinding scratch data and AI weights are stored here as well. Clear resets per-game fields
 * but leaves board size, the tables, team states, accumulated counters and pathfinding lists
 * untouched.
 */
using System;
using System.Collections.Generic;
using Prilalio.Helpers;

namespace Simulation
{
    public class GameState
    {
        public int TotalTickCount;
        public Randomizer Random;
        private string _levelKey = string.Empty;
        private bool _initialized = false;
        private bool _gameOver = false;
        /// <summary>
        /// Default board is 9 by 6; the team tables use x 1–3 for team 0 and x 5–7 for team 1, both
        /// over z 1–4.
        /// </summary>
        private int _sizeX = 9;
        private int _sizeZ = 6;
        public int _accumulatedXP;
        public int _accumulatedSC;
        public int _accumulatedHC;
        public int _accumulatedEnergy;

        public int CurrentAction;
        public int LocalBuffIdCounter = 100;
        public Dictionary<int, ActionStruct> PlayerActions = new Dictionary<int, ActionStruct>();
        /// <summary>
        /// Indexed by team: team 0 spans (1,1)–(3,4) and team 1 spans (5,1)–(7,4), leaving column 4
        /// between them.
        /// </summary>
        private Pos2d[] _teamAreaMin = { new Pos2d(1, 1), new Pos2d(5, 1) };
        private Pos2d[] _teamAreaMax = { new Pos2d(3, 4), new Pos2d(7, 4) };
        /// <summary>
        /// +1 for team 0 and −1 for team 1, so the two sides step in opposite x directions.
        /// </summary>
        private int[] _teamForwardSignX = { 1, -1 };
        /// <summary>
        /// Indexed [team][zone] to give two corner cells, the lower one first. Each team 1 entry is
        /// the team 0 entry turned half a turn about the board: x becomes 8−x and z becomes 5−z, so
        /// center front (2,2) maps to (6,3).
        /// </summary>
        private Pos2d[][][] _zoneArea = {
            new []
            {
                // left pos 0
                new Pos2d[] { new Pos2d(1, 2), new Pos2d(1, 3) },
                // right pos 1
                new Pos2d[] { new Pos2d(3, 2), new Pos2d(3, 3) },
                // center front pos 2
                new Pos2d[] { new Pos2d(2, 2), new Pos2d(2, 2) },
                // center rear pos 3
                new Pos2d[] { new Pos2d(2, 3), new Pos2d(2, 3) },
                // top side pos 4 (deploy 1)
                new Pos2d[] { new Pos2d(1, 1), new Pos2d(3, 1) },
                // bottom side pos 5 (deploy 2)
                new Pos2d[] { new Pos2d(1, 4), new Pos2d(3, 4) },
            },
            new[] {
                // right pos 0
                new Pos2d[] { new Pos2d(7, 2), new Pos2d(7, 3) },
                // left pos 1
                new Pos2d[] { new Pos2d(5, 2), new Pos2d(5, 3) },
                // center front pos 2
                new Pos2d[] { new Pos2d(6, 3), new Pos2d(6, 3) },
                // center rear pos 3
                new Pos2d[] { new Pos2d(6, 2), new Pos2d(6, 2) },
                // bottom side pos 4 (deploy 1)
                new Pos2d[] { new Pos2d(5, 4), new Pos2d(7, 4) },
                // top side pos 5 (deploy 2)
                new Pos2d[] { new Pos2d(5, 1), new Pos2d(7, 1) },
            }
        };

        /// <summary>
        /// Same [team][zone] layout and half-turn mirroring as _zoneArea. Entry 0 holds four cells
        /// rather than two, so readers cannot assume every entry is a pair.
        /// </summary>
        private Pos2d[][][] _zoneTargetArea = {
            new []
            {
                // front center pos 0
                new Pos2d[] { new Pos2d(1, 1), new Pos2d(3, 1), new Pos2d(1, 4), new Pos2d(3, 4) },
                // back center pos 1
                new Pos2d[] { new Pos2d(1, 2), new Pos2d(3, 3) },
                // front off pos 2
                new Pos2d[] { new Pos2d(1, 1), new Pos2d(3, 2) },
                // rear off pos 3
                new Pos2d[] { new Pos2d(1, 3), new Pos2d(3, 4) },
                // top side pos 4 
                new Pos2d[] { new Pos2d(1, 1), new Pos2d(3, 2) },
                // bottom side pos 5
                new Pos2d[] { new Pos2d(1, 3), new Pos2d(3, 4) },
            },
            new[] {
                // front center pos 0
                new Pos2d[] { new Pos2d(5, 1), new Pos2d(7, 1), new Pos2d(5, 4), new Pos2d(7, 4) },
                // back center pos 1
                new Pos2d[] { new Pos2d(5, 2), new Pos2d(7, 3) },
                // front off pos 2
                new Pos2d[] { new Pos2d(5, 3), new Pos2d(7, 4) },
                // rear off pos 3
                new Pos2d[] { new Pos2d(5, 1), new Pos2d(7, 2) },
                // top side pos 4
                new Pos2d[] { new Pos2d(5, 3), new Pos2d(7, 4) },
                // bottom side pos 5 
                new Pos2d[] { new Pos2d(5, 1), new Pos2d(7, 2) },
            }
        };

        /// <summary>
        /// One slot per team; the slots stay null until assigned.
        /// </summary>
        public TeamState[] TeamState = new TeamState[(int)Team.Count];

        #region Properties

        public string LevelKey
        {
            get { return _levelKey; }
            set { _levelKey = value; }
        }

        public int SizeX
        {
            get { return _sizeX; }
            set { _sizeX = value; }
        }

        public int SizeZ
        {
            get { return _sizeZ; }
            set { _sizeZ = value; }
        }

        public Pos2d[] TeamAreaMin
        {
            get { return _teamAreaMin; }
        }

        public Pos2d[] TeamAreaMax
        {
            get { return _teamAreaMax; }
        }

        public int[] TeamForwardSignX
        {
            get { return _teamForwardSignX; }
        }

        public Pos2d[][][] ZoneArea
        {
            get { return _zoneArea; }
        }

        public Pos2d[][][] ZoneTargetArea
        {
            get { return _zoneTargetArea; }
        }

        /// <summary>
        /// Each per-team array grows by one slot per AddEntity call; index with (int)Team.
        /// </summary>
        public EntityState[][] ActiveEntityState = new EntityState[(int)Team.Count][]; // 0 = player, 1 = enemy

        /// <summary>
        /// One entity array per room, or null until SetAmountOfRooms runs.
        /// </summary>
        public EntityState[][] EnemyRooms;

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public bool GameOver
        {
            get { return _gameOver; }
            set { _gameOver = value; }
        }

        private Team _winner = Team.None;
        public Team Winner
        {
            get { return _winner; }
            set { _winner = value; }
        }

        private int _currentRoomIndex = 0;
        public int CurrentRoomIndex
        {
            get { return _currentRoomIndex; }
        }

        public int PreviousRoomIndex
        {
            // Clamped to 0 while in the first room.
            get { return (_currentRoomIndex - 1 >= 0) ? _currentRoomIndex - 1 : 0; }
        }

        public int NextRoomIndex
        {
            // No bounds check; this can name a room that does not exist, as can GetNextRoomIndex.
            get { return _currentRoomIndex + 1; }
        }

        #endregion

        public bool IsLastRoom()
        {
            // EnemyRooms must already be allocated.
            return _currentRoomIndex == EnemyRooms.Length - 1;
        }

        public int GetNextRoomIndex()
        {
            return _currentRoomIndex + 1;
        }

        public bool SetNextRoom()
        {
            // The index advances even when no room follows. With 3 rooms, at index 2 it becomes 3,
            // the method returns false, and ActiveEntityState[1] keeps the last room.
            _currentRoomIndex = _currentRoomIndex + 1;
            bool hasNextRoom = _currentRoomIndex >= 0 && _currentRoomIndex < EnemyRooms.Length;

            if (hasNextRoom)
            {
                // Shares the room's array rather than copying it, so changes seen through either
                // reference affect both.
                ActiveEntityState[1] = EnemyRooms[_currentRoomIndex];
            }
            return hasNextRoom;
        }

        public void SetActiveRoom(int roomIndex)
        {
            // Out-of-range indices are ignored, leaving the current room unchanged.
            if (roomIndex >= 0 && roomIndex < EnemyRooms.Length)
            {
                _currentRoomIndex = roomIndex;
                ActiveEntityState[1] = EnemyRooms[roomIndex];
            }
        }

        public void SetAmountOfRooms(int amountOfRooms)
        {
            // Only the first call allocates; later calls are ignored until Clear sets EnemyRooms
            // back to null.
            if (EnemyRooms == null)
            {
                EnemyRooms = new EntityState[amountOfRooms][];
            }
        }

        public void AddEnemyEntity(EntityState entity, int room)
        {
            if (entity != null)
            {
                if (EnemyRooms[room] == null)
                {
                    EnemyRooms[room] = new EntityState[1];
                }
                else
                {
                    // Array.Resize swaps in a new array. If this room is already active,
                    // ActiveEntityState[1] keeps the old array, so enemies should be added before
                    // the room is activated.
                    Array.Resize(ref EnemyRooms[room], EnemyRooms[room].Length + 1);
                }
                EnemyRooms[room][EnemyRooms[room].Length - 1] = entity;
            }
        }

        public void AddEntity(EntityState entity)
        {
            if (entity != null)
            {
                // The entity's Team value is used directly as the index, so it must be below
                // Team.Count.
                if (ActiveEntityState[(int)entity.Team] == null)
                {
                    ActiveEntityState[(int)entity.Team] = new EntityState[1];
                }
                else
                {
                    Array.Resize<EntityState>(ref ActiveEntityState[(int)entity.Team], ActiveEntityState[(int)entity.Team].Length + 1);
                }
                ActiveEntityState[(int)entity.Team][ActiveEntityState[(int)entity.Team].Length - 1] = entity;
            }
        }

		/// <summary>
		/// Pathfinding working data kept on the state; Clear resets only Occupied among these
		/// fields.
		/// </summary>
		public List<int> OpenSet = new List<int>();
		public List<int> ClosedSet = new List<int>();
		public PathfindingNode[] NodeData;
        public List<Pos2d> Path = new List<Pos2d>();
        public PathfindingNodeCostComparer NodeComparer;
        public bool[,] Occupied;
		
		public ObjectPool<Pos2d> Pos2dPool;
        /// <summary>
        /// Weights for the AI's scoring; Randomness defaults to 0.
        /// </summary>
        public class AiConstants
        {
            public int Randomness;
            public int NearDeathHealthPercentage = 35;
            public int SkillDamageMulitplier = 70;
            public int SkillHealingMultiplier = 100;
            public int SkillKillPotentialMultiplier = 20000;

            // Should be anything higher than 99999 (MaximumDesirabilityScore)
            public int SkillEmergencyHealMultiplier = 100000;

            public int SkillBuffApplicationMultiplier = 30;
            public int SkillBuffTurnsMultiplier = 2;
            public int SkillDebuffApplicationMultiplier = 20;
            public int SkillDebuffTurnsMultiplier = 1;
            public int SkillStripTurnsMultiplier = 12;
            public int SkillCleanseTurnsMultiplier = 20;
            public int MovementDefensivePositionalAdvantageHealingMultiplier = 1000;
            public int MovementDefensivePositionalAdvantageBuffMultiplier = 1000;
            public int MovementOffensivePositionalAdvantageMultiplier = 3000;
            public int MovementEnemyPositionalAdvantageImprovementMultiplier = 3000;
        }

        public AiConstants Ai;

        public string CurrentEntityId
        {
            get { return _currentEntityId; }
            set { _currentEntityId = value; }
        }

        private string _currentEntityId = "<none>";

        public GameState()
        {
        }

        public void Clear()
        {
            foreach (EntityState[] entities in ActiveEntityState)
            {
                if (entities != null)
                {
                    // The inner arrays are emptied before the outer slots are nulled.
                    // ActiveEntityState[1] shares its array with an EnemyRooms entry, so that
                    // room's entities are nulled too.
                    Array.Clear(entities, 0, entities.Length);
                }
            }
            Array.Clear(ActiveEntityState, 0, ActiveEntityState.Length);

            _currentRoomIndex = 0;
            EnemyRooms = null;
            _gameOver = false;
            _levelKey = string.Empty;
            _currentEntityId = "<none>";
            _initialized = false;
            // Random, Occupied and Ai become null and must be rebuilt before the next game uses
            // them.
            Random = null;
            TotalTickCount = 0;
            CurrentAction = 0;
            PlayerActions.Clear();
            Occupied = null;
            Ai = null;
        }
    }
}
