/*
 * Starts real battles from the loaded test content and checks the rules they follow: turn order by
 * speed, element damage, debuff duration, taunt, room changes, AI targeting and player-action
 * validation. Every battle uses the shared ClientState.Instance.Game, so StartBattle fills it
 * again before each test. A battle is driven in two steps per turn: Tick1 starts the next unit's
 * turn and sets CurrentEntityId, and Tick2 carries out that unit's action. The consequences both
 * steps log are filtered afterwards by type and by entity id through IdOf. Player input goes
 * through Select, which stores an action only when IsValidAction accepts it. StartTurnOf and
 * PlayTurnOf step turns forward, with player units holding their tile unless a skill is given.
 */
using System.Collections.Generic;
using System.Linq;
using Simulation;
using Xunit;

/// <summary>
/// The rules a battle rests on, played on ClientState.Instance.Game through the simulation's own
/// turn, action, skill and AI helpers, with player input entered as StateObjectInGame enters it.
/// </summary>
public class BattleRuleTests
{
	// Level enemies are named by room and order: in LEVEL_01_01 a green scout and a red striker.
	const string Scout = "Enemy_0_0";
	const string Striker = "Enemy_0_1";

	/// <summary>
	/// Puts the three player units e1, e2 and e3 into the level and builds the shared game from the
	/// player data with the same arguments every time. Because the game object is shared, any state
	/// an earlier test left on it is replaced here.
	/// </summary>
	static GameState StartBattle(string level)
	{
		TestData.LoadContentAndPlayer();
		GameData.Player.CurrentLevel = level;
		GameData.Player.CurrentLevelUnits = new[] { "e1", "e2", "e3" };
		GameState game = ClientState.Instance.Game;
		InitializationHelpers.InitializeGameStateFromPlayerData(game, 1234);
		return game;
	}

	static EntityState Unit(GameState game, string id)
	{
		return EntityHelpers.GetEntityState(game, id);
	}

	/// <summary>
	/// Gives null when the consequence carries no entity id argument, so comparisons against an id
	/// simply fail for such consequences.
	/// </summary>
	static string IdOf(Consequence c)
	{
		return c._arguments.TryGetValue(Consequence.EntityIdString, out object id) ? (string)id : null;
	}

	// A selection as SelectTarget sends it, stored only when valid, as StateObjectInGame.OnSelectTarget does.
	static bool Select(GameState game, string unit, Action.Type type, string skill, string target, int x = -1, int z = -1)
	{
		// Without a tile target, x and z stay at -1. The keys are the strings the selection sends.
		var args = new Dictionary<string, object>
		{
			["entityId"] = unit, ["actionType"] = type, ["skillIdString"] = skill,
			["targetEntityIdString"] = target, ["TargetXString"] = x, ["TargetZString"] = z,
		};
		ActionStruct action = ActionHelpers.CreatePlayerAction(game, 0, args);
		// A refused action returns false and leaves PlayerActions untouched, so a test can try
		// several invalid selections in the same turn before a valid one.
		if (!ActionHelpers.IsValidAction(game, action))
		{
			return false;
		}
		game.PlayerActions.Add(action.ActionId, action);
		return true;
	}

	// A manual player unit that stays on its tile, so only the enemy AI shapes the battle.
	static void Hold(GameState game, EntityState unit)
	{
		// A move onto the unit's own position counts as its action, and the assert shows the
		// simulation accepts it.
		Assert.True(Select(game, unit.Id, Action.Type.Move, "", "", unit.Position.X, unit.Position.Z));
	}

	// Plays whole turns (player units hold) until the unit's turn has started (Tick1 done).
	static void StartTurnOf(GameState game, string id, List<Consequence> log)
	{
		// The limit of 50 turns makes a unit that never comes up fail the test instead of looping
		// forever.
		for (int turn = 0; turn < 50; turn++)
		{
			// After Tick1, CurrentEntityId names the unit whose turn has just begun. Returning
			// here, before Tick2, leaves that turn open for the caller.
			TickHelpers.Tick1(game, null, log);
			EntityState unit = Unit(game, game.CurrentEntityId);
			if (unit.Id == id)
			{
				return;
			}
			// Only player units need an action stored before Tick2; enemy turns are played with
			// nothing added here.
			if (unit.Team == Team.Player)
			{
				Hold(game, unit);
			}
			TickHelpers.Tick2(game, null, log);
		}
		Assert.Fail(id + " never got a turn");
	}

	// Plays until the unit has taken its turn; a player unit uses the skill given, or holds.
	static void PlayTurnOf(GameState game, string id, List<Consequence> log, string skill = null, string target = null)
	{
		StartTurnOf(game, id, log);
		EntityState unit = Unit(game, id);
		// A given skill must pass validation, or the test fails at this point rather than silently
		// holding.
		if (skill != null)
		{
			Assert.True(Select(game, id, Action.Type.Skill, skill, target));
		}
		else if (unit.Team == Team.Player)
		{
			Hold(game, unit);
		}
		// Tick2 closes the turn that StartTurnOf opened.
		TickHelpers.Tick2(game, null, log);
	}

	[Fact]
	public void FastestUnitActsFirstAndMostOften()
	{
		GameState game = StartBattle("LEVEL_01_01");
		var log = new List<Consequence>();
		// Opening the first turn before any other step shows who moves first. It is then held and
		// closed so the loop below starts from a clean turn boundary.
		TickHelpers.Tick1(game, null, log);
		Assert.Equal("e1", game.CurrentEntityId); // speed 132, the fastest of all
		Hold(game, Unit(game, "e1"));
		TickHelpers.Tick2(game, null, log);

		// Each PlayTurnOf call also plays every other unit's turn that comes before e2's next
		// turn. By the end, the log holds all turns up to e2's fourth.
		for (int turn = 0; turn < 4; turn++)
		{
			PlayTurnOf(game, "e2", log); // speed 90, the slowest
		}
		// Counts StartTurn consequences per unit id. With e2 at exactly 4, e1 must have started
		// more turns than that.
		var turns = log.Where(c => c.ConsequenceType == Consequence.Type.StartTurn).GroupBy(IdOf).ToDictionary(g => g.Key, g => g.Count());
		Assert.Equal(4, turns["e2"]);
		Assert.True(turns["e1"] > turns["e2"], string.Join(", ", turns));
	}

	[Fact]
	public void EqualSpeedGivesThePlayerTheFirstTurn()
	{
		GameState game = StartBattle("LEVEL_01_01");
		EntityState player = Unit(game, "e3"), enemy = Unit(game, Scout);
		// Giving e3 the scout's speed and skill bar leaves team as the only difference between the
		// two units when the turn order is decided.
		player.Stats[(int)Stat.SPD] = enemy.Stats[(int)Stat.SPD];
		player.SkillBar = enemy.SkillBar;
		// Taking e1's turn out of the way first leaves the tied pair next in line for the
		// following Tick1.
		PlayTurnOf(game, "e1", null);

		TickHelpers.Tick1(game);
		// EntityStateSpeedCompare: "If multiple entities have the same speed, prioritize the Player over the Enemy".
		Assert.Equal("e3", game.CurrentEntityId);
	}

	[Fact]
	public void AdvantagedElementDealsMoreAndDisadvantagedLess()
	{
		GameState game = StartBattle("LEVEL_01_01");
		EntityState attacker = Unit(game, "e1"), target = Unit(game, Striker);
		Assert.Equal(Element.Red, target.Element);
		// The damage component of the shot: its first effect's first component, used directly so
		// no turn has to be played.
		SkillState.Component shot = SkillHelpers.GetSkillState(attacker, "SKILL_SHOT").Effects[0].Components[0];
		// Only the attacker's element changes between calls; the skill, the target and the Normal
		// hit efficiency stay the same, so any change in damage comes from the element alone.
		int DamageAs(Element element)
		{
			attacker.Element = element;
			return CombatHelpers.CalculateDamage(shot, attacker, target, HitEfficiency.Normal);
		}

		// A red attacker against the red target is the baseline that the other two elements are
		// measured against.
		int neutral = DamageAs(Element.Red);
		Assert.True(DamageAs(Element.Blue) > neutral); // blue beats red
		Assert.True(DamageAs(Element.Green) < neutral); // red beats green
	}

	[Fact]
	public void DebuffWeakensItsTargetAndExpiresAfterItsDuration()
	{
		GameState game = StartBattle("LEVEL_01_01");
		EntityState target = Unit(game, Striker);
		// Armour is read with modifiers before the debuff, so it can be compared again after the
		// debuff is gone.
		int armour = CombatHelpers.GetModifiedStat(target, Stat.ARM);
		var log = new List<Consequence>();
		PlayTurnOf(game, "e1", log, "SKILL_ARMOR_BREAK", Striker);
		BuffState debuff = BuffHelpers.GetBuffIfExists(target, Buff.DefenseDecrease);
		Assert.NotNull(debuff);
		Assert.Equal(2, debuff.Duration);
		Assert.True(CombatHelpers.GetModifiedStat(target, Stat.ARM) < armour);

		// The duration counts down on the debuffed unit's own turns. It is 2 after the skill,
		// still present after one striker turn and removed after the second.
		PlayTurnOf(game, Striker, log);
		Assert.True(BuffHelpers.HasBuff(target, Buff.DefenseDecrease));
		PlayTurnOf(game, Striker, log);
		Assert.False(BuffHelpers.HasBuff(target, Buff.DefenseDecrease));
		Assert.Equal(armour, CombatHelpers.GetModifiedStat(target, Stat.ARM));
		// Removal is also logged as a RemoveBuff consequence against the striker.
		Assert.Contains(log, c => c.ConsequenceType == Consequence.Type.RemoveBuff && IdOf(c) == Striker);
	}

	[Fact]
	public void TauntedUnitIsLeftWithItsCooldownFreeSkills()
	{
		GameState game = StartBattle("LEVEL_01_01");
		// Reads the AI's intentions for the striker from the logged AIIntention consequences and
		// keeps only those that are skills.
		List<AIHelpers.Intention> SkillIntentions(List<Consequence> log)
		{
			return log.Where(c => c.ConsequenceType == Consequence.Type.AIIntention && IdOf(c) == Striker)
				.Select(c => (AIHelpers.Intention)c._arguments[Consequence.AIIntention_IntentionString])
				.Where(i => i.actionType == Action.Type.Skill).ToList();
		}
		var before = new List<Consequence>();
		PlayTurnOf(game, Striker, before);
		// Before the taunt, the striker considers at least one skill with a cooldown, so the later
		// check can show that such skills are dropped.
		Assert.Contains(SkillIntentions(before), i => i.skill.Cooldown > 0);

		// e2 taunts the striker, and the buff records e2 as its source.
		PlayTurnOf(game, "e2", null, "SKILL_TAUNT_SHOT", Striker);
		Assert.Equal("e2", BuffHelpers.GetBuffIfExists(Unit(game, Striker), Buff.Taunt)?.SourceEntity);
		var after = new List<Consequence>();
		PlayTurnOf(game, Striker, after);
		// The NotEmpty check keeps the following All from passing on an empty list.
		Assert.NotEmpty(SkillIntentions(after));
		Assert.All(SkillIntentions(after), i => Assert.Equal(0, i.skill.Cooldown));
	}

	[Fact]
	public void ClearingARoomBringsInTheNextAndTheBattleGoesOn()
	{
		GameState game = StartBattle("LEVEL_01_02");
		var log = new List<Consequence>();
		// Ticks until the first room is left or the game ends, with 500 ticks as a cap so a
		// stalled battle fails the asserts below.
		for (int turn = 0; turn < 500 && game.CurrentRoomIndex == 0 && !game.GameOver; turn++)
		{
			TickHelpers.Tick(game, null, log);
		}
		Assert.Equal(1, game.CurrentRoomIndex);
		Assert.False(game.GameOver);
		Assert.Contains(log, c => c.ConsequenceType == Consequence.Type.ChangeRoom);
		// The enemies now active are the second room's, named by room index 1.
		Assert.Equal(new[] { "Enemy_1_0", "Enemy_1_1" }, game.ActiveEntityState[(int)Team.Enemy].Select(e => e.Id));
		// On the room change, each living player unit is back on its start tile.
		Assert.All(EntityHelpers.GetAllAliveEntitiesOfTeam(game, Team.Player), u => Assert.Equal(new Pos2d(u.StartX, u.StartZ), u.Position));

		// With the log cleared, a skill used by a room-1 enemy within ten ticks shows the battle
		// carries on in the new room.
		log.Clear();
		for (int turn = 0; turn < 10; turn++)
		{
			TickHelpers.Tick(game, null, log);
		}
		Assert.Contains(log, c => c.ConsequenceType == Consequence.Type.UseSkill && IdOf(c).StartsWith("Enemy_1_"));
	}

	[Fact]
	public void AiGoesForTheKill()
	{
		GameState game = StartBattle("LEVEL_01_01");
		EntityState striker = Unit(game, Striker);
		// The striker's next choice, or null when the AI picks something other than a skill.
		string Target()
		{
			return (ActionHelpers.ChooseNextAction(game, striker, null) as ActionSkill)?.TargetId;
		}

		Assert.NotEqual("e2", Target()); // the blue guardian is the red striker's worst target
		// With e2 down to 1 health, the AI switches to it even though it was not the preferred
		// target before.
		Unit(game, "e2").CurrentHealth = 1;
		Assert.Equal("e2", Target());
	}

	[Fact]
	public void PlayerActionIsExecutedOnlyWhenValid()
	{
		GameState game = StartBattle("LEVEL_01_01");
		EntityState target = Unit(game, Scout);
		var log = new List<Consequence>();
		// Armour break deals damage as well as applying its debuff, since the scout ends up below
		// full health.
		PlayTurnOf(game, "e1", log, "SKILL_ARMOR_BREAK", Scout);
		Assert.Contains(log, c => c.ConsequenceType == Consequence.Type.UseSkill && IdOf(c) == "e1"
			&& (string)c._arguments[Consequence.UseSkill_SkillIdString] == "SKILL_ARMOR_BREAK" && (string)c._arguments[Consequence.UseSkill_TargetIdString] == Scout);
		Assert.True(target.CurrentHealth < target.MaxHealth);

		// Opens e1's next turn; the selections below are checked against that turn.
		StartTurnOf(game, "e1", log);
		Assert.False(Select(game, "e1", Action.Type.Skill, "SKILL_ARMOR_BREAK", Scout)); // still cooling down
		Assert.False(Select(game, "e1", Action.Type.Skill, "SKILL_REPAIR", "e2")); // not this unit's skill
		Assert.False(Select(game, "e1", Action.Type.Skill, "ULT_BARRAGE", "", 5, 2)); // mana short
		Assert.True(Select(game, "e1", Action.Type.Skill, "SKILL_SHOT", Scout));
		int health = target.CurrentHealth;
		// Only the accepted shot is carried out, and the scout loses health from it.
		TickHelpers.Tick2(game, null, log);
		Assert.True(target.CurrentHealth < health);
	}
}
