// Plain in-process stand-in for the game's GameSparks server: the game's events (battles, scrolls, power-up, evolve, tutorial, cheats).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public static partial class GameServer
	{
		const string SoftCurrency = "MANA";
		const int StateUnlocked = 1, StateInit = 2, StateDeployed = 3, StateFinished = 4;

		static void Require(bool condition, string refusal)
		{
			if (!condition)
			{
				throw new Refusal(refusal);
			}
		}

		static IEnumerable<JObject> Items(JToken list) => list?.Children<JObject>() ?? Enumerable.Empty<JObject>();

		// Spends the level's costs, marks it INIT and in progress, remembers the team.
		static JObject BattleInit(JObject player, JObject request)
		{
			string levelKey = (string)request["levelKey"];
			JObject level = Record("levels", levelKey) ?? throw new Refusal("Unknown level " + levelKey);
			JArray setup = new JArray();
			foreach (JObject slot in Items(request["entities"]))
			{
				string id = (string)slot["id"] ?? string.Empty;
				Require(id.Length == 0 || Entity(player, id) != null, "Unknown unit " + id);
				setup.Add(new JObject { ["index"] = slot["index"], ["id"] = id });
			}
			Require(setup.Any(slot => ((string)slot["id"]).Length > 0), "No unit chosen");
			JObject data = new JObject();
			Pay(player, Items(level["resourceCosts"]).Select(c => ((string)c["key"], (int)c["amount"])), data);
			JObject progress = LevelEntry(player, levelKey);
			progress["state"] = StateInit;
			progress["lastEntities"] = setup.DeepClone();
			WorldEntry(player, (string)request["worldKey"])["lastStartedLevel"] = levelKey;
			CampaignEntry(player, (string)request["campaignKey"])["lastStartedWorld"] = (string)request["worldKey"];
			player["levelInProgress"] = levelKey;
			player["lastLevelSetup"] = setup;
			data["lastLevelSetup"] = setup.DeepClone();
			return Ok(Progress(player, data));
		}

		// Stores where the team was placed; the level becomes DEPLOYED.
		static JObject BattleDeploy(JObject player, JObject request)
		{
			JObject progress = Find(player["levelProgression"], "key", (string)request["levelKey"]) ?? throw new Refusal("Level not started");
			JArray positions = new JArray(Items(request["deploymentList"])
				.Select(d => new JObject { ["index"] = d["index"], ["id"] = d["id"], ["x"] = d["x"], ["z"] = d["z"] }));
			progress["state"] = StateDeployed;
			progress["lastDeploymentPositions"] = positions;
			player["lastLevelDeployment"] = positions.DeepClone();
			return Ok(Progress(player, new JObject { ["lastLevelDeployment"] = positions.DeepClone() }));
		}

		// Level FINISHED; XP to the units sent; on a win the next level/world/campaign is unlocked,
		// the level's optional "rewards" [{key,amount}] are paid and one loot is drawn from the
		// world's drop table.
		static JObject BattleResult(JObject player, JObject request)
		{
			string levelKey = (string)request["levelKey"];
			string worldKey = (string)request["worldKey"];
			JObject level = Record("levels", levelKey) ?? throw new Refusal("Unknown level " + levelKey);
			bool won = (bool?)request["won"] ?? false;
			int xp = (int?)request["rewards"]?["xp"] ?? 0;
			JObject data = new JObject { ["startingResources"] = AllResources(player) };
			JObject progress = LevelEntry(player, levelKey);
			progress["state"] = StateFinished;
			progress["won"] = won || (bool)progress["won"];
			player["levelInProgress"] = string.Empty;
			JArray entities = new JArray();
			JArray scrolls = new JArray();
			foreach (JObject entity in Items(request["entities"]).Select(e => Entity(player, (string)e["id"])).Where(e => e != null))
			{
				AddXp(entity, xp);
				entities.Add(entity.DeepClone());
			}
			if (won)
			{
				UnlockNext(player, (string)request["campaignKey"], worldKey, levelKey);
				foreach (JObject reward in Items(level["rewards"]))
				{
					JObject resource = Resource(player, (string)reward["key"]);
					resource["amount"] = (int)resource["amount"] + (int)reward["amount"];
				}
				data["lootboxContent"] = Loot(player, worldKey, entities, scrolls);
			}
			data["entities"] = entities;
			data["scrolls"] = scrolls;
			data["resources"] = AllResources(player);
			data["xp"] = xp;
			data["won"] = won;
			return Ok(Progress(player, data));
		}

		// One tank or scroll from a random table of the world's drop table.
		static JObject Loot(JObject player, string worldKey, JArray entities, JArray scrolls)
		{
			JObject dropTable = Record("dropTable", (string)Record("worlds", worldKey)?["dropTable"] ?? string.Empty);
			List<JObject> tables = Items(dropTable?["tables"]).Where(t => t["entityList"]?.HasValues == true).ToList();
			if (tables.Count == 0)
			{
				return new JObject { ["success"] = false, ["message"] = "No drop table for " + worldKey };
			}
			JObject table = Pick(tables);
			string key = (string)Pick(table["entityList"].ToList());
			bool isScroll = (string)table["rewardType"] == "SCROLLS";
			JObject item = isScroll ? NewScroll(player, key) : NewEntity(player, key, InitGrade(key));
			(isScroll ? scrolls : entities).Add(item.DeepClone());
			JArray won = new JArray(new JObject { ["id"] = item["id"], ["key"] = key });
			return new JObject { ["success"] = true, ["newScrolls"] = isScroll ? won : new JArray(), ["newEntities"] = isScroll ? new JArray() : won };
		}

		// Uses the scroll, pays its opening costs and adds a tank of a grade in minGrade..maxGrade.
		static JObject OpenScroll(JObject player, JObject request)
		{
			JObject scroll = Find(player["scrolls"], "id", (string)request["scrollId"]);
			Require(scroll != null && (int?)scroll["used"] != 1, "Scroll not available");
			JObject info = Record("scrolls", (string)scroll["key"]) ?? throw new Refusal("Unknown scroll " + scroll["key"]);
			JObject data = new JObject();
			Pay(player, Items(info["openingCosts"]).Select(c => ((string)c["resourceType"], (int)c["amount"])), data);
			int minGrade = (int?)info["minGrade"] ?? 1;
			int grade = _random.Next(minGrade, Math.Max(minGrade, (int?)info["maxGrade"] ?? minGrade) + 1);
			List<string> keys = Records("entities").Where(e => (int?)e["initGrade"] == grade).Select(e => (string)e["key"]).ToList();
			keys = keys.Count > 0 ? keys : Records("entities").Select(e => (string)e["key"]).ToList();
			Require(keys.Count > 0, "No tank to summon");
			JObject entity = NewEntity(player, Pick(keys), grade);
			scroll["used"] = 1;
			scroll["summonedId"] = entity["id"];
			data["entities"] = new JArray(entity.DeepClone());
			data["scrolls"] = new JArray(scroll.DeepClone());
			return Ok(data);
		}

		// Consumes the materials: XP by entityConversion, a subgrade per material of the same
		// grade, MANA by powerupCosts.
		static JObject Powerup(JObject player, JObject request)
		{
			JObject subject = Entity(player, (string)request["subjectEntityId"]) ?? throw new Refusal("Unknown unit");
			List<JObject> materials = new List<JObject>();
			foreach (JToken id in request["resourceEntityIds"] ?? new JArray())
			{
				JObject material = Entity(player, (string)id);
				Require(material != null && !ReferenceEquals(material, subject) && !materials.Contains(material), "Invalid material " + id);
				materials.Add(material);
			}
			Require(materials.Count > 0, "No material chosen");
			int grade = (int)subject["grade"];
			JObject data = new JObject();
			Pay(player, new[] { (SoftCurrency, materials.Sum(m => PowerupCost(grade, (int)m["grade"]))) }, data);
			int xp = materials.Sum(ConversionXp);
			int sameGrade = materials.Count(m => (int)m["grade"] == grade);
			subject["subgrade"] = Math.Min(((int?)subject["subgrade"] ?? 0) + sameGrade, grade);
			AddXp(subject, xp);
			JArray entities = new JArray(subject.DeepClone());
			foreach (JObject material in materials)
			{
				material["consumed"] = true;
				entities.Add(material.DeepClone());
				material.Remove();
			}
			data["entities"] = entities;
			data["eater"] = new JObject { ["key"] = subject["key"] };
			data["xpGained"] = xp;
			return Ok(data);
		}

		// Grade up at max level with full subgrade, paying evolutionCosts in MANA.
		static JObject Evolve(JObject player, JObject request)
		{
			JObject subject = Entity(player, (string)request["subjectEntityId"]) ?? throw new Refusal("Unknown unit");
			int grade = (int)subject["grade"];
			int subgrade = (int?)subject["subgrade"] ?? 0;
			Require(grade < 6 && (int)subject["level"] >= MaxLevel(grade) && subgrade >= grade, "Not ready to evolve");
			JToken cost = Items(Records("evolutionCosts").FirstOrDefault()?["costs"]).FirstOrDefault(c => (int)c["grade"] == grade)?["cost"];
			Require(cost != null, "No evolution cost for grade " + grade);
			JObject data = new JObject();
			Pay(player, new[] { (SoftCurrency, (int)cost) }, data);
			subject["grade"] = grade + 1;
			subject["subgrade"] = grade + 1 == 6 ? subgrade : 0;
			subject["level"] = 1;
			subject["xp"] = 0;
			data["entities"] = new JArray(subject.DeepClone());
			data["eater"] = new JObject { ["key"] = subject["key"] };
			data["xpGained"] = 0;
			return Ok(data);
		}

		static JObject ProgressTutorial(JObject player, JObject request)
		{
			string key = (string)request["key"];
			Require(!string.IsNullOrEmpty(key), "No tutorial key");
			JObject entry = Find(player["tutorialProgression"], "Key", key) ?? Add(player, "tutorialProgression", new JObject { ["Key"] = key });
			entry["Step"] = (int?)request["step"] ?? 0;
			return Ok(new JObject { ["tutorialProgression"] = new JArray(entry.DeepClone()) });
		}

		// cheatType in CheatTypes order: MAX_LEVEL_ALL_CHARACTERS, ADD_SCROLLS, UNLOCK_ALL_LEVELS,
		// MAX_ENERGY, RESET_ACCOUNT, ADD_TANK (args: entity keys).
		static JObject InvokeCheat(JObject player, JObject request)
		{
			JObject data = new JObject();
			switch ((int?)request["cheatType"] ?? -1)
			{
				case 0:
					foreach (JObject entity in Items(player["entities"]))
					{
						entity["level"] = MaxLevel((int)entity["grade"]);
						entity["xp"] = 0;
					}
					data["entities"] = player["entities"].DeepClone();
					break;
				case 1:
					data["scrolls"] = new JArray(Records("scrolls").Select(s => NewScroll(player, (string)s["key"]).DeepClone()));
					break;
				case 2:
					Records("campaigns").ToList().ForEach(c => CampaignEntry(player, (string)c["key"])["unlocked"] = true);
					Records("worlds").ToList().ForEach(w => UnlockWorld(player, (string)w["key"], true));
					Progress(player, data);
					break;
				case 3:
					foreach (JObject info in Records("resources").Where(r => (bool?)r["regen"] == true))
					{
						JObject resource = Resource(player, (string)info["key"]);
						resource["amount"] = (int?)info["baseMaxAmount"] ?? 0;
						resource["lastRegenString"] = Now().ToString();
					}
					data["resources"] = AllResources(player);
					break;
				case 4:
					JObject fresh = NewPlayer((string)player["playerId"], (string)player["displayName"]);
					player.RemoveAll();
					fresh.Properties().ToList().ForEach(p => player[p.Name] = p.Value);
					data = (JObject)player.DeepClone();
					break;
				case 5:
					List<string> keys = (request["args"] ?? new JArray()).Select(k => (string)k).ToList();
					keys.ForEach(k => Require(Record("entities", k) != null, "Unknown tank " + k));
					data["entities"] = new JArray(keys.Select(k => NewEntity(player, k, InitGrade(k)).DeepClone()));
					break;
				default:
					throw new Refusal("Unknown cheat " + request["cheatType"]);
			}
			return Ok(data);
		}

		static JObject Progress(JObject player, JObject data)
		{
			foreach (string field in new[] { "levelInProgress", "levelProgression", "worldProgression", "campaignProgression" })
			{
				data[field] = player[field].DeepClone();
			}
			return data;
		}

		// Next level of the world, else the next world of the campaign, else the next campaign.
		static void UnlockNext(JObject player, string campaignKey, string worldKey, string levelKey)
		{
			List<string> levels = Ordered(Record("worlds", worldKey)?["levels"]);
			List<string> worlds = Ordered(Record("campaigns", campaignKey)?["worlds"]);
			List<string> campaigns = Records("campaigns").Select(c => (string)c["key"]).ToList();
			int i = levels.IndexOf(levelKey), j = worlds.IndexOf(worldKey), k = campaigns.IndexOf(campaignKey);
			if (i >= 0 && i + 1 < levels.Count)
			{
				UnlockLevel(player, levels[i + 1]);
			}
			else if (i >= 0 && j >= 0 && j + 1 < worlds.Count)
			{
				UnlockWorld(player, worlds[j + 1], false);
			}
			else if (i >= 0 && j >= 0 && k >= 0 && k + 1 < campaigns.Count)
			{
				CampaignEntry(player, campaigns[k + 1])["unlocked"] = true;
				Ordered(Record("campaigns", campaigns[k + 1])["worlds"]).Take(1).ToList().ForEach(w => UnlockWorld(player, w, false));
			}
		}

		// Unlocks the world and its first level (or all of its levels).
		static void UnlockWorld(JObject player, string worldKey, bool allLevels)
		{
			WorldEntry(player, worldKey)["unlocked"] = true;
			Ordered(Record("worlds", worldKey)?["levels"]).Take(allLevels ? int.MaxValue : 1).ToList().ForEach(l => UnlockLevel(player, l));
		}

		static void UnlockLevel(JObject player, string levelKey)
		{
			JObject entry = LevelEntry(player, levelKey);
			entry["state"] = Math.Max((int)entry["state"], StateUnlocked);
		}

		static List<string> Ordered(JToken list) => Items(list).OrderBy(e => (int?)e["index"] ?? 0).Select(e => (string)e["key"]).ToList();

		static JObject LevelEntry(JObject player, string key) => Entry(player, "levelProgression", key, FillLevel);

		static JObject WorldEntry(JObject player, string key) => Entry(player, "worldProgression", key,
			e => { Fill(e, "unlocked", false); Fill(e, "lastStartedLevel", string.Empty); });

		static JObject CampaignEntry(JObject player, string key) => Entry(player, "campaignProgression", key,
			e => { Fill(e, "unlocked", false); Fill(e, "lastStartedWorld", string.Empty); });

		static JObject Entry(JObject player, string list, string key, Action<JObject> fill)
		{
			JObject entry = Find(player[list], "key", key);
			if (entry == null)
			{
				entry = Add(player, list, new JObject { ["key"] = key ?? string.Empty });
				fill(entry);
			}
			return entry;
		}

		static JObject Add(JObject player, string list, JObject entry)
		{
			((JArray)player[list]).Add(entry);
			return entry;
		}

		// Regenerating resources are brought up to date as the client counts them: whole
		// baseRegenFrequency periods since lastRegen, up to baseMaxAmount.
		static JObject Resource(JObject player, string key)
		{
			JObject resource = Find(player["resources"], "key", key)
				?? Add(player, "resources", new JObject { ["key"] = key, ["amount"] = 0, ["lastRegenString"] = Now().ToString() });
			JObject info = Record("resources", key);
			int frequency = (int?)info?["baseRegenFrequency"] ?? 0;
			if ((bool?)info?["regen"] == true && frequency > 0)
			{
				long now = Now();
				long last = long.TryParse((string)resource["lastRegenString"], out long stored) ? stored : now;
				int amount = (int)resource["amount"];
				int max = (int?)info["baseMaxAmount"] ?? 0;
				if (amount < max)
				{
					long periods = (now - last) / frequency;
					amount = (int)Math.Min(max, amount + periods * ((int?)info["baseRegenAmount"] ?? 0));
					last += periods * frequency;
				}
				resource["amount"] = amount;
				resource["lastRegenString"] = (amount >= max ? now : last).ToString();
			}
			return resource;
		}

		static JArray AllResources(JObject player)
		{
			Items(player["resources"]).Select(r => (string)r["key"]).ToList().ForEach(key => Resource(player, key));
			return (JArray)player["resources"].DeepClone();
		}

		// Refuses when any cost is short; else pays and writes costs, transactionID and resources.
		static void Pay(JObject player, IEnumerable<(string key, int amount)> costs, JObject data)
		{
			List<(string key, int amount)> list = costs.Where(c => c.amount > 0).ToList();
			list.ForEach(c => Require((int)Resource(player, c.key)["amount"] >= c.amount, "Not enough " + c.key));
			JArray resources = new JArray();
			foreach ((string key, int amount) in list)
			{
				JObject resource = Resource(player, key);
				resource["amount"] = (int)resource["amount"] - amount;
				resources.Add(resource.DeepClone());
			}
			data["costs"] = new JArray(list.Select(c => new JObject { ["key"] = c.key, ["amount"] = c.amount }));
			data["transactionID"] = NewId();
			data["resources"] = resources;
		}

		static JObject Entity(JObject player, string id) => string.IsNullOrEmpty(id) ? null : Find(player["entities"], "id", id);

		static JObject NewEntity(JObject player, string key, int grade) => Add(player, "entities",
			new JObject { ["id"] = NewId(), ["key"] = key, ["xp"] = 0, ["grade"] = grade, ["subgrade"] = 0, ["level"] = 1, ["consumed"] = false });

		static JObject NewScroll(JObject player, string key) => Add(player, "scrolls",
			new JObject { ["id"] = NewId(), ["key"] = key, ["used"] = 0, ["summonedId"] = null });

		static int InitGrade(string key) => (int?)Record("entities", key)?["initGrade"] ?? 1;

		static int MaxLevel(int grade) => (int?)Items(Records("levelScaling").FirstOrDefault()?["scalingByGrade"])
			.FirstOrDefault(g => (int)g["grade"] == grade)?["maxLevel"] ?? 1;

		// XP from one level to the next, read as the client reads it (no table: never).
		static int XpForLevel(int grade, int level)
		{
			JObject table = Record("experienceTable", "GRADE_" + grade);
			return table == null ? int.MaxValue : (int?)Items(table["xp"]).FirstOrDefault(x => (int)x["level"] == level)?["xp"] ?? 0;
		}

		static void AddXp(JObject entity, int xp)
		{
			int grade = (int)entity["grade"];
			int level = (int)entity["level"];
			int max = MaxLevel(grade);
			int total = (int)entity["xp"] + xp;
			while (level < max && total >= XpForLevel(grade, level))
			{
				total -= XpForLevel(grade, level);
				level++;
			}
			entity["level"] = level;
			entity["xp"] = level >= max ? 0 : total;
		}

		// The XP a material gives, as the client's ProgressionHelpers.GetXPFromEntityConversion.
		static int ConversionXp(JObject material)
		{
			int grade = (int)material["grade"];
			int level = (int)material["level"];
			int need = XpForLevel(grade, level);
			float inLevel = need > 0 ? (int)material["xp"] / (float)need : 0f;
			int max = MaxLevel(grade);
			JObject range = Items(Records("entityConversion").FirstOrDefault()?["experience"]).FirstOrDefault(e => (int)e["grade"] == grade);
			int minXp = (int?)range?["min"] ?? 0;
			float along = max > 1 ? (level + inLevel - 1) / (max - 1) : 1f;
			return (int)Math.Floor((((int?)range?["max"] ?? 0) - minXp) * along + minXp + 0.5f);
		}

		static int PowerupCost(int activeGrade, int materialGrade) => (int?)Items(Items(Records("powerupCosts").FirstOrDefault()?["costs"])
			.FirstOrDefault(c => (int)c["activeGrade"] == activeGrade)?["costsPerGrade"]).FirstOrDefault(c => (int)c["grade"] == materialGrade)?["cost"] ?? 0;
	}
}
