/*
 * Builds and resets the simulation's GameState for a battle, either from the saved player and
 * level data or from a fixed hand-made two-against-two setup. InitializeGameStateFromPlayerData
 * drives the full setup in order: the grid and pathfinding buffers are sized first, then counters,
 * AI constants, the seeded Randomizer and team mana are reset, player and enemy entities are built
 * from content data, and only then are positions, action-bar offsets and enemy loot drops filled
 * in. InitializeNextRoom reuses the position, action-bar and loot steps when the state moves on to
 * the next room. All helpers write directly into the shared GameState, so steps that read it, such
 * as placement and action bars, need the steps that fill it to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Simulation
{
    public class InitializationHelpers
    {
        /// <summary>
        /// Rebuilds the whole state from GameData.Player, GameData.Content and GameData.Config,
        /// seeding the Randomizer with the given seed. The order of calls below matters because
        /// later steps read what earlier ones wrote.
        /// </summary>
        public static void InitializeGameStateFromPlayerData(
            GameState game,
            int seed)
        {
            // Clearing first drops entities and rooms left over from a previous battle, so nothing
            // below is added on top of old state.
            game.Clear();

            game.LevelKey = GameData.Player.CurrentLevel;
            // The level record is used below without a null check, so the current level key needs
            // a matching LevelData in content.
            LevelData levelData = GameData.Content.GetData<LevelData>(game.LevelKey);

            string[] unitSelection = GameData.Player.CurrentLevelUnits;

            // The occupancy grid and pathfinding buffers must exist before any entity is placed,
            // because SetPosition indexes into Occupied.
            InitializeLevel(game, GameData.Config.GetLevelSizeX(), GameData.Config.GetLevelSizeZ());

            // Run totals and the tick counter start from zero for each battle; the buff id counter
            // restarts at 100.
            game._accumulatedXP = 0;
            game._accumulatedSC = 0;
            game._accumulatedHC = 0;
            game._accumulatedEnergy = 0;
            game.TotalTickCount = 0;
            game.LocalBuffIdCounter = 100;

            // The battle begins as not yet initialized, not over, and with no winner.
            game.Initialized = false;
            game.GameOver = false;
            game.Winner = Team.None;

            InitializeConstants(game);
            // The Randomizer is rebuilt from the seed on every call, so the same seed gives the
            // same sequence of random draws.
            game.Random = new Randomizer(seed);

            // Team mana states are created before entities are added, so TeamState entries exist
            // by the time entities join.
            InitializeTeamStates(game);
            InitializePlayerEntities(game, levelData, unitSelection);

            // Entities only record their start cells while being created; this call places them
            // and marks their cells in Occupied.
            SetPositionsOfActiveEntities(game);

            // Action bars need the complete entity list, because the start offset for each unit
            // depends on how many units there are.
            InitializeActionBars(game);

            PlayerData_LevelProgress levelProgress = GameData.Player.CurrentLevelProgress;

            // Loot drops are matched to enemies by Id, so this step has to run after the enemies
            // exist.
            InitializeLevelProgress(game, levelProgress);
        }

        /// <summary>
        /// Adds player entities to level slots, registers every room's enemies under their room
        /// index, and then makes room 0 the active room.
        /// </summary>
        public static void InitializePlayerEntities(GameState game, LevelData levelData, string[] unitSelection)
        {
            List<PlayerData_Entity> entities = GameData.Player.GetAllEntityData();

            // With an explicit selection, array position i is the slot index: the entity whose Id
            // equals unitSelection[i] goes to every level slot whose Index is i. Ids that match no
            // entity, and positions with no slot, add nothing.
            if (unitSelection != null)
            {
                for (var slotIndex = 0; slotIndex < unitSelection.Length; slotIndex++)
                {
                    foreach (PlayerData_Entity entityData in entities)
                    {
                        if (entityData.Id == unitSelection[slotIndex])
                        {
                            foreach (LevelPlayerSlotData slot in levelData.PlayerSlots)
                            {
                                if (slot.Index == slotIndex)
                                {
                                    InitializeEntity(game, entityData, Team.Player, slot);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no selection, the player's entities fill slots in list order, so the first
                // entity goes to PlayerSlots[0], the second to PlayerSlots[1], and so on. When
                // there are more entities than slots, the extra ones are left out; for example,
                // five entities and three slots place three.
                int slotIndex = 0;
                foreach (PlayerData_Entity entityData in entities)
                {
                    if (slotIndex >= levelData.PlayerSlots.Count)
                    {
                        break;
                    }

                    LevelPlayerSlotData slot = levelData.PlayerSlots[slotIndex];
                    InitializeEntity(game, entityData, Team.Player, slot);
                    ++slotIndex;
                }
            }

            // The room count is set before any enemy is added, because AddEnemyEntity files each
            // enemy under its room index.
            game.SetAmountOfRooms(levelData.Rooms.Count);

            foreach (LevelRoomData roomData in levelData.Rooms)
            {
                foreach (LevelEnemyInstanceData instanceData in roomData.Enemies)
                {
                    LevelEnemyData enemyData;
                    // An instance whose LevelEnemyKey is not found in levelData.Enemies is skipped
                    // and no entity is created for it.
                    if (levelData.Enemies.TryGetValue(instanceData.LevelEnemyKey, out enemyData))
                    {
                        InitializeEnemyEntity(game, enemyData, Team.Enemy, instanceData, roomData.Index);
                    }
                }
            }

            game.SetActiveRoom(0);
        }

        /// <summary>
        /// Moves on to the next room only when SetNextRoom returns true. When it returns false,
        /// nothing in the state changes.
        /// </summary>
        public static void InitializeNextRoom(GameState state)
        {
            if (state.SetNextRoom())
            {
                // The whole occupancy grid is wiped and then rebuilt from the positions set below,
                // so cells still held by dead entities become free.
                System.Array.Clear(state.Occupied, 0, state.Occupied.Length);

                List<EntityState> players = EntityHelpers.GetAllAliveEntitiesOfTeam(state, Team.Player);
                foreach (EntityState entityState in players)
                {
                    // Surviving players go back to their recorded start cells; each one is then
                    // healed by HealProcentOfMaxHP with 20, has its buffs cleared and has its
                    // skill cooldowns reduced.
                    MovementHelpers.SetPosition(state, entityState, entityState.StartX, entityState.StartZ);
                    EntityHelpers.HealProcentOfMaxHP(entityState, 20);
                    BuffHelpers.ClearAllBuffs(entityState);
                    SkillHelpers.ReduceSkillCooldowns(entityState);
                }

                List<EntityState> enemies = EntityHelpers.GetAllAliveEntitiesOfTeam(state, Team.Enemy);
                foreach (EntityState entityState in enemies)
                {
                    MovementHelpers.SetPosition(state, entityState, entityState.StartX, entityState.StartZ);
                }

                // Only the enemy team's mana goes back to 0; the players keep the mana they have
                // built up.
                state.TeamState[(int)Team.Enemy]._currentManaPoints = 0;

                // Action bars are spread out again for the new set of units, in the same way as at
                // battle start.
                InitializeActionBars(state);

                PlayerData_LevelProgress levelProgress = GameData.Player.CurrentLevelProgress;

                InitializeLevelProgress(state, levelProgress);
            }
        }


        /// <summary>
        /// Builds an enemy from its level template and instance placement. XP always starts at 0,
        /// and the LevelEnemyKey is kept on the entity. The new entity is then filed under
        /// roomIndex.
        /// </summary>
        public static void InitializeEnemyEntity(GameState gameState, LevelEnemyData enemyData, Team team, LevelEnemyInstanceData instanceData, int roomIndex)
        {
            InitializeEntityDataStruct entityData = new InitializeEntityDataStruct()
            {
                EntityId = instanceData.Id,
                EntityKey = enemyData.EntityKey,
                Grade = enemyData.Grade,
                Level = enemyData.Level,
                Xp = 0,
                Team = team,
                StartX = instanceData.StartX,
                StartZ = instanceData.StartZ,
                Facing = instanceData.Facing,
                LevelEnemyKey = instanceData.LevelEnemyKey,
            };

            EntityState newEntity = InitializeEntity(gameState, entityData);
            // Enemies are stored per room through AddEnemyEntity, while players go through
            // AddEntity.
            gameState.AddEnemyEntity(newEntity, roomIndex);
        }

        /// <summary>
        /// Builds a player entity from saved progress: grade, level and XP come from the player
        /// data, while the start cell and facing come from the slot. LevelEnemyKey stays empty for
        /// players.
        /// </summary>
        public static void InitializeEntity(GameState gameState, PlayerData_Entity entity, Team team, LevelPlayerSlotData slot)
        {
            InitializeEntityDataStruct entityData = new InitializeEntityDataStruct()
            {
                EntityId = entity.Id,
                EntityKey = entity.Key,
                Grade = entity.Grade,
                Level = entity.Level,
                Xp = entity.Xp,
                Team = team,
                StartX = slot.StartX,
                StartZ = slot.StartZ,
                Facing = slot.Facing,
                LevelEnemyKey = string.Empty
            };

            EntityState newEntity = InitializeEntity(gameState, entityData);
            gameState.AddEntity(newEntity);
        }

        /// <summary>
        /// Creates the EntityState from the EntityData found under EntityKey and returns it. If
        /// content has no record for that key, it returns null and fills in nothing.
        /// </summary>
        private static EntityState InitializeEntity(GameState gameState, InitializeEntityDataStruct entityDataStruct)
        {
            EntityState retVal = null;

            EntityData entityData = GameData.Content.GetData<EntityData>(entityDataStruct.EntityKey);
            if (entityData != null)
            {
                retVal = new EntityState()
                {
                    Team = entityDataStruct.Team,
                    Id = entityDataStruct.EntityId,
                    EntityKey = entityDataStruct.EntityKey,
                    LevelEnemyKey = entityDataStruct.LevelEnemyKey,
                    BodyDirection = entityDataStruct.Facing,
                    StarLevel = entityDataStruct.Grade,
                    Level = entityDataStruct.Level,
                    Xp = entityDataStruct.Xp,
                    StartX = entityDataStruct.StartX,
                    StartZ = entityDataStruct.StartZ,
                    Element = EnumHelpers.GetElementFromString(entityData.ElementKey),
                };

                // Steps through every Stat value from CON up to, but not including, Stat.Count, so
                // it depends on CON being the first of a contiguous run of values. Each base value
                // from the content is scaled by the entity's level and grade.
                for (Stat statIter = Stat.CON; statIter != Stat.Count; statIter++)
                {
                    int baseValue = EntityHelpers.GetStatBaseValue(statIter, entityData);
                    retVal.Stats[(int)statIter] = ScalingHelpers.GetScaledStat(statIter, baseValue, entityDataStruct.Level, entityDataStruct.Grade);
                }

                // Maximum health comes from the scaled CON value, and the entity starts at full
                // health.
                retVal.MaxHealth = CombatHelpers.GetHealthFromConstitution(retVal.Stats[(int)Stat.CON]);
                retVal.CurrentHealth = retVal.MaxHealth;
                // This zero is a placeholder; InitializeActionBars later overwrites SkillBar with
                // a staggered offset.
                retVal.SkillBar = 0;

                InitializeSkills(entityData, retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Fills state.Skills so that its indices match entityData.Skill one to one. An empty skill
        /// name clears that slot to null. A name with no SkillData leaves the slot as it was.
        /// </summary>
        static void InitializeSkills(EntityData entityData, EntityState state)
        {
            for (int skillIdx = 0; skillIdx < entityData.Skill.Length; ++skillIdx)
            {
                if (!string.IsNullOrEmpty(entityData.Skill[skillIdx]))
                {
                    SkillData skillData = GameData.Content.GetData<SkillData>(entityData.Skill[skillIdx]);
                    if (skillData != null)
                    {
                        SkillState skillState = new SkillState()
                        {
                            Id = skillData.Key,
                            Cooldown = skillData.Cooldown,
                            RemainingCooldown = 0,
                            Type = skillData.SkillType,
                            ManaCost = skillData.ManaCost,
                            TargetTeam = skillData.TargetTeam,
                            TargetType = skillData.TargetType,
                            TargetMinX = skillData.TargetMinX,
                            TargetMaxX = skillData.TargetMaxX,
                            TargetMinZ = skillData.TargetMinZ,
                            TargetMaxZ = skillData.TargetMaxZ,
                        };

                        // Effects, components and damage multipliers are given arrays only when
                        // their source lists have entries; otherwise those arrays are never
                        // assigned.
                        if (skillData.Effects.Count > 0)
                        {
                            skillState.Effects = new SkillState.Effect[skillData.Effects.Count];

                            for (int effectIdx = 0; effectIdx < skillData.Effects.Count; ++effectIdx)
                            {
                                SkillEffectData effectData = skillData.Effects[effectIdx];
                                SkillState.Effect skillEffectState = new SkillState.Effect()
                                {
                                    Target = EnumHelpers.GetSkillEffectTargetFromString(effectData.TargetTypeKey),
                                    TargetTeam = EnumHelpers.GetSkillTargetTeamFromString(effectData.TargetTeamKey),
                                    Hits = effectData.Hits,
                                    MinRange = effectData.MinRange,
                                    MaxRange = effectData.MaxRange,
                                };

                                if (effectData.Components.Count > 0)
                                {
                                    skillEffectState.Components = new SkillState.Component[effectData.Components.Count];
                                    for (int componentIdx = 0; componentIdx < effectData.Components.Count; ++componentIdx)
                                    {
                                        SkillComponentData componentData = effectData.Components[componentIdx];
                                        SkillState.Component component = new SkillState.Component();

                                        component._type = EnumHelpers.GetSkillComponentTypeFromString(componentData.SkillComponentTypeKey);
                                        component._buffDuration = componentData.Duration;
                                        component._activationRate = componentData.ActivationRate;

                                        // For an ApplyBuff component, a buff key that resolves to
                                        // Buff.None is logged as an error, but the component is
                                        // still stored with Buff.None.
                                        if (component._type == SkillState.Component.Type.ApplyBuff)
                                        {
                                            component._buff = EnumHelpers.GetBuffFromString(componentData.SkillComponentBuffTypeKey);
                                            if (component._buff == Buff.None)
                                            {
                                                Debug.LogError(string.Format("Failed to find buff type {0} in skill '{1}' ({2}) for tank '{3}' ({4})", componentData.SkillComponentBuffTypeKey, skillData.Name, skillData.Key, entityData.Name, entityData.Key));
                                            }
                                        }

                                        // A Taunt component always carries Buff.Taunt, whatever
                                        // buff key the data holds.
                                        if (component._type == SkillState.Component.Type.Taunt)
                                        {
                                            component._buff = Buff.Taunt;
                                        }

                                        // Each multiplier pairs one stat, parsed from its name,
                                        // with a scale factor, in the order the data lists them.
                                        if (componentData.DamageMultipliers.Count > 0)
                                        {
                                            component._damageMultipliers = new SkillState.Component.SkillMultiplier[componentData.DamageMultipliers.Count];

                                            for (int multiplierIndex = 0; multiplierIndex < componentData.DamageMultipliers.Count; ++multiplierIndex)
                                            {
                                                SkillState.Component.SkillMultiplier skillMultiplier = new SkillState.Component.SkillMultiplier();
                                                SkillComponentDamageMultiplierData multiplierData = componentData.DamageMultipliers[multiplierIndex];
                                                skillMultiplier._stat = EnumHelpers.GetStatFromString(multiplierData.Stat);
                                                skillMultiplier._multiplier = multiplierData.Multiplier;

                                                component._damageMultipliers[multiplierIndex] = skillMultiplier;
                                            }
                                        }

                                        skillEffectState.Components[componentIdx] = component;

                                    }
                                }

                                skillState.Effects[effectIdx] = skillEffectState;
                            }
                        }

                        state.Skills[skillIdx] = skillState;
                    }
                }
                else
                {
                    state.Skills[skillIdx] = null;
                }
            }
        }

        /// <summary>
        /// Also records the cell as the entity's start cell, so later room changes send the entity
        /// back to this cell.
        /// </summary>
        public static void InitializePostionsAndSetStartPositions(GameState state, EntityState entityState, int positionX, int postionZ, bool clearOld = true)
        {
            entityState.StartX = positionX;
            entityState.StartZ = postionZ;
            MovementHelpers.SetPosition(state, entityState, positionX, postionZ, clearOld);
        }

        /// <summary>
        /// Places every living player and enemy on its start cell, which marks those cells as
        /// occupied.
        /// </summary>
        public static void SetPositionsOfActiveEntities(GameState state)
        {
            List<EntityState> activePlayers = EntityHelpers.GetAllAliveEntitiesOfTeam(state, Team.Player);
            foreach (EntityState entityState in activePlayers)
            {
                MovementHelpers.SetPosition(state, entityState, entityState.StartX, entityState.StartZ);
            }

            List<EntityState> activeEnemies = EntityHelpers.GetAllAliveEntitiesOfTeam(state, Team.Enemy);
            foreach (EntityState entityState in activeEnemies)
            {
                MovementHelpers.SetPosition(state, entityState, entityState.StartX, entityState.StartZ);
            }
        }

        /// <summary>
        /// Gives each unit a different starting action-bar value, spaced by a fixed step, in the
        /// order set by EntityStateSpeedCompare. This spreads out the first turns.
        /// </summary>
        static void InitializeActionBars(GameState game)
        {
            List<EntityState> AllUnits = EntityHelpers.GetAllEntities(game);
            AllUnits.Sort(new EntityStateSpeedCompare());

            // A throwaway entity with SPD 100 serves as the reference for the base action cost.
            EntityState entityState = new EntityState();
            entityState.Stats[(int)Stat.SPD] = 100;
            int baseActionCost = ActionHelpers.GetActionCost(entityState);
            // Integer division: for example, a base cost of 1000 with 4 units gives a step of 250,
            // so the bars start at 0, 250, 500 and 750. There must be at least one entity, since
            // the count is the divisor.
            int step = baseActionCost / AllUnits.Count;
            int accumulatedCost = 0;
            foreach (EntityState entity in AllUnits)
            {
                entity.SkillBar = accumulatedCost;
                // Each unit's LastActionCost is its own action cost, computed from its stats, not
                // the reference cost.
                entity.LastActionCost = ActionHelpers.GetActionCost(entity);
                accumulatedCost += step;
            }
        }

        /// <summary>
        /// Replaces both teams' TeamState objects, so each team starts with 0 mana and the default
        /// recharge rate per tick.
        /// </summary>
        public static void InitializeTeamStates(GameState game)
        {
            game.TeamState[(int)Team.Player] = new TeamState();
            game.TeamState[(int)Team.Player]._manaRechargeRate = Constants.DefaultManaPointRechargeRatePerTick;
            game.TeamState[(int)Team.Player]._currentManaPoints = 0;

            game.TeamState[(int)Team.Enemy] = new TeamState();
            game.TeamState[(int)Team.Enemy]._manaRechargeRate = Constants.DefaultManaPointRechargeRatePerTick;
            game.TeamState[(int)Team.Enemy]._currentManaPoints = 0;
        }

        /// <summary>
        /// Builds a fixed battle with no content lookups: two players and two enemies with hand-set
        /// stats and cells. The grid uses the SizeX and SizeZ already stored in the state.
        /// </summary>
        public static void InitializeGameState(GameState s, int seed)
        {
            s.Random = new Randomizer(seed);
            InitializeLevel(s, s.SizeX, s.SizeZ);
            InitializeConstants(s);

            s.TeamState[(int)Team.Player] = new TeamState();
            s.TeamState[(int)Team.Player]._manaRechargeRate = Constants.DefaultManaPointRechargeRatePerTick;
            s.TeamState[(int)Team.Player]._currentManaPoints = 0;

            s.TeamState[(int)Team.Enemy] = new TeamState();
            s.TeamState[(int)Team.Enemy]._manaRechargeRate = Constants.DefaultManaPointRechargeRatePerTick;
            s.TeamState[(int)Team.Enemy]._currentManaPoints = 0;

            // Each team's active array holds exactly two entities in this setup.
            s.ActiveEntityState[(int)Team.Player] = new EntityState[2];
            s.ActiveEntityState[(int)Team.Enemy] = new EntityState[2];

            s.ActiveEntityState[(int)Team.Player][0] = new EntityState();
            MovementHelpers.SetPosition(s, s.ActiveEntityState[(int)Team.Player][0], 2, 1);
            s.ActiveEntityState[(int)Team.Player][0].Team = Team.Player;
            s.ActiveEntityState[(int)Team.Player][0].Id = "One";
            s.ActiveEntityState[(int)Team.Player][0].StarLevel = 3;
            s.ActiveEntityState[(int)Team.Player][0].Level = 23;
            s.ActiveEntityState[(int)Team.Player][0].Xp = 1200;
            s.ActiveEntityState[(int)Team.Player][0].SkillBar = 0;
            s.ActiveEntityState[(int)Team.Player][0].Element = Element.Red;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.CON] = 50;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.ATK] = 50;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.TAC] = 50;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.CRI] = 50;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.SPD] = 178;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.ARM] = 15;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.PEN] = 50;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.CRD] = 30;
            s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.GRI] = 15;
            // Here maximum health is 15 times CON, so CON 50 gives 750 health. Other paths get
            // health from CombatHelpers instead.
            s.ActiveEntityState[(int)Team.Player][0].MaxHealth = 15 *
                s.ActiveEntityState[(int)Team.Player][0].Stats[(int)Stat.CON];
            s.ActiveEntityState[(int)Team.Player][0].CurrentHealth = s.ActiveEntityState[(int)Team.Player][0].MaxHealth;

            s.ActiveEntityState[(int)Team.Player][1] = new EntityState();
            MovementHelpers.SetPosition(s, s.ActiveEntityState[(int)Team.Player][1], 2, 3);
            s.ActiveEntityState[(int)Team.Player][1].Team = Team.Player;
            s.ActiveEntityState[(int)Team.Player][1].Id = "Two";
            s.ActiveEntityState[(int)Team.Player][1].SkillBar = 0;
            s.ActiveEntityState[(int)Team.Player][1].StarLevel = 2;
            s.ActiveEntityState[(int)Team.Player][1].Level = 18;
            s.ActiveEntityState[(int)Team.Player][1].Xp = 350;
            s.ActiveEntityState[(int)Team.Player][1].Element = Element.Blue;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.CON] = 50;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.ATK] = 50;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.TAC] = 50;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.CRI] = 50;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.SPD] = 104;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.ARM] = 15;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.PEN] = 50;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.CRD] = 0;
            s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.GRI] = 15;
            s.ActiveEntityState[(int)Team.Player][1].MaxHealth = 15 *
                s.ActiveEntityState[(int)Team.Player][1].Stats[(int)Stat.CON];
            s.ActiveEntityState[(int)Team.Player][1].CurrentHealth = s.ActiveEntityState[(int)Team.Player][1].MaxHealth;

            s.ActiveEntityState[(int)Team.Enemy][0] = new EntityState();
            MovementHelpers.SetPosition(s, s.ActiveEntityState[(int)Team.Enemy][0], 5, 1);
            s.ActiveEntityState[(int)Team.Enemy][0].BodyDirection = Direction.West;
            s.ActiveEntityState[(int)Team.Enemy][0].Team = Team.Enemy;
            s.ActiveEntityState[(int)Team.Enemy][0].Id = "Three";
            s.ActiveEntityState[(int)Team.Enemy][0].SkillBar = 0;
            s.ActiveEntityState[(int)Team.Enemy][0].Element = Element.Green;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.CON] = 50;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.ATK] = 50;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.TAC] = 50;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.CRI] = 50;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.SPD] = 94;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.ARM] = 15;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.PEN] = 50;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.CRD] = 0;
            s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.GRI] = 15;
            s.ActiveEntityState[(int)Team.Enemy][0].MaxHealth = 15 *
                s.ActiveEntityState[(int)Team.Enemy][0].Stats[(int)Stat.CON];
            s.ActiveEntityState[(int)Team.Enemy][0].CurrentHealth = s.ActiveEntityState[(int)Team.Enemy][0].MaxHealth;

            s.ActiveEntityState[(int)Team.Enemy][1] = new EntityState();
            MovementHelpers.SetPosition(s, s.ActiveEntityState[(int)Team.Enemy][1], 6, 3);
            s.ActiveEntityState[(int)Team.Enemy][1].BodyDirection = Direction.West;
            s.ActiveEntityState[(int)Team.Enemy][1].Team = Team.Enemy;
            s.ActiveEntityState[(int)Team.Enemy][1].Id = "Four";
            s.ActiveEntityState[(int)Team.Enemy][1].SkillBar = 0;
            s.ActiveEntityState[(int)Team.Enemy][1].Element = Element.Red;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.CON] = 50;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.ATK] = 50;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.TAC] = 50;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.CRI] = 50;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.SPD] = 101;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.ARM] = 15;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.PEN] = 50;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.CRD] = 0;
            s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.GRI] = 15;
            s.ActiveEntityState[(int)Team.Enemy][1].MaxHealth = 15 *
                s.ActiveEntityState[(int)Team.Enemy][1].Stats[(int)Stat.CON];
            s.ActiveEntityState[(int)Team.Enemy][1].CurrentHealth = s.ActiveEntityState[(int)Team.Enemy][1].MaxHealth;
        }

        /// <summary>
        /// Copies the AI balancing values from the single AiBalancingData record into a fresh
        /// AiConstants.
        /// </summary>
        private static void InitializeConstants(GameState state)
        {
            state.Ai = new GameState.AiConstants();
            AiBalancingData aiData = GameData.Content.GetOneRecord<AiBalancingData>();
            // If no record is found, the AiConstants keep their defaults, and only a warning is
            // logged.
            if (aiData != null)
            {
                state.Ai.NearDeathHealthPercentage = aiData.NearDeathHealthPercentage;
                state.Ai.Randomness = aiData.Randomness;
                state.Ai.SkillDamageMulitplier = aiData.SkillDamageMulitplier;
                state.Ai.SkillHealingMultiplier = aiData.SkillHealingMultiplier;
                state.Ai.SkillKillPotentialMultiplier = aiData.SkillKillPotentialMultiplier;
                state.Ai.SkillEmergencyHealMultiplier = aiData.SkillEmergencyHealMultiplier;
                state.Ai.SkillBuffApplicationMultiplier = aiData.SkillBuffApplicationMultiplier;
                state.Ai.SkillBuffTurnsMultiplier = aiData.SkillBuffTurnsMultiplier;
                state.Ai.SkillDebuffApplicationMultiplier = aiData.SkillDebuffApplicationMultiplier;
                state.Ai.SkillDebuffTurnsMultiplier = aiData.SkillDebuffTurnsMultiplier;
                state.Ai.SkillStripTurnsMultiplier = aiData.SkillStripTurnsMultiplier;
                state.Ai.SkillCleanseTurnsMultiplier = aiData.SkillCleanseTurnsMultiplier;
                state.Ai.MovementDefensivePositionalAdvantageHealingMultiplier = aiData.MovementDefensivePositionalAdvantageHealingMultiplier;
                state.Ai.MovementDefensivePositionalAdvantageBuffMultiplier = aiData.MovementDefensivePositionalAdvantageBuffMultiplier;
                state.Ai.MovementOffensivePositionalAdvantageMultiplier = aiData.MovementOffensivePositionalAdvantageMultiplier;
                state.Ai.MovementEnemyPositionalAdvantageImprovementMultiplier = aiData.MovementEnemyPositionalAdvantageImprovementMultiplier;
            }
            else
            {
                Debug.LogWarning("Failed to initialize ai balancing into simulation - This will cause desync between client and server");
            }
        }

        /// <summary>
        /// Sizes the occupancy grid and the pathfinding buffers to the level dimensions. This
        /// replaces any earlier arrays, comparer and pool.
        /// </summary>
        private static void InitializeLevel(GameState state, int sizeX, int sizeZ)
        {
            state.SizeX = sizeX;
            state.SizeZ = sizeZ;

            // Occupied is indexed as [x, z], so its first dimension is SizeX and its second is
            // SizeZ.
            state.Occupied = new bool[state.SizeX, state.SizeZ];
            for (int i = 0; i < state.Occupied.GetLength(0); ++i)
            {
                for (int j = 0; j < state.Occupied.GetLength(1); ++j)
                {
                    state.Occupied[i, j] = false;
                }
            }

            // Pathfinding nodes are stored in one flat array with one entry per grid cell, for
            // example 8 by 5 gives 40. Each node starts with infinite costs and no parent.
            state.NodeData = new PathfindingNode[state.SizeX * state.SizeZ];
            for (int i = 0; i < state.NodeData.Length; ++i)
            {
                state.NodeData[i] = new PathfindingNode();
            }

            // The comparer holds this same NodeData array, so it sees later cost updates, but it
            // has to be rebuilt whenever NodeData is replaced.
            state.NodeComparer = new PathfindingNodeCostComparer(state.NodeData);
            // The Pos2d pool is sized from SizeX + SizeZ, so a larger level gets a larger pool.
            state.Pos2dPool = new Prilalio.Helpers.ObjectPool<Pos2d>(state.SizeX + state.SizeZ);
        }

        /// <summary>
        /// Adds up the loot amounts promised by the level's drops for each enemy. If several drops
        /// match the same enemy and key, their amounts sum.
        /// </summary>
        private static void InitializeLevelProgress(GameState state, PlayerData_LevelProgress levelProgress)
        {
            // Every enemy-team entity is checked here, not only the living ones.
            List<EntityState> entities = EntityHelpers.GetAllEntitiesOfTeam(state, Team.Enemy);

            foreach (EntityState entity in entities)
            {
                foreach (LootDrop dropData in levelProgress.Drops)
                {
                    // Only RESOURCE drops whose Id matches this entity count; keys other than the
                    // three listed are ignored.
                    if (dropData.Id.Equals(entity.Id) && dropData.DropType == LootDropType.RESOURCE)
                    {
                        switch (dropData.Key)
                        {
                            case "MANA":
                                entity.DropSC += dropData.Amount;
                                break;
                            case "CRYSTALS":
                                entity.DropHC += dropData.Amount;
                                break;
                            case "ENERGY_PVE":
                                entity.DropEnergy += dropData.Amount;
                                break;
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Resets the grid, counters, flags, Randomizer and team mana without creating entities,
        /// loading AI constants or clearing the state.
        /// </summary>
        public static void InitializeBaseData(GameState game, int seed)
        {
            InitializeLevel(game, GameData.Config.GetLevelSizeX(), GameData.Config.GetLevelSizeZ());

            game._accumulatedXP = 0;
            game._accumulatedSC = 0;
            game._accumulatedHC = 0;
            game._accumulatedEnergy = 0;
            game.TotalTickCount = 0;
            game.LocalBuffIdCounter = 100;

            game.Initialized = false;
            game.GameOver = false;
            game.Winner = Team.None;

            game.Random = new Randomizer(seed);
            InitializeTeamStates(game);
        }
    }
}
