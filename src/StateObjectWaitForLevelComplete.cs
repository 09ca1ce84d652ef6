/*
 * Runs the flow step after a battle. It reports the result and waits for the reply. Initialize
 * stores the GameState, listens for BattleResult_Complete, asks the UI for the matching state and
 * sends the result right away. SendBattleResult queues two telemetry events and the BattleResult
 * event, then shows the network overlay. OnBattleResultComplete hides that overlay. On success it
 * turns the reply JSON into a VO_BattleRewards and requests the LevelComplete flow state. On
 * failure it shows a popup whose buttons either resend or abandon to the menu. Destroy removes the
 * listener, so a reply arriving after that is not handled here.
 */
using System;
using System.Collections.Generic;
using Prilalio.Events;
using Prilalio.Json;

using Simulation;
using UnityEngine;

public class StateObjectWaitForLevelComplete : StateObject
{
  /// <summary>
  /// Set by Initialize and read by every later send, so Initialize must run first.
  /// </summary>
  private GameState _gameState;

  public StateObjectWaitForLevelComplete() : base()
  {
  }

  public override void Initialize(object data)
  {
    // The data must be a GameState, or the cast throws.
    _gameState = (GameState)data;

    // The listener is registered before the first send so the completion event has a handler.
    QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleResult_Complete, OnBattleResultComplete);

    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.RequestUIState, "state", GameFlow.State.WaitForLevelComplete);
  
    SendBattleResult();
  }

  public override void Update()
  {
  }

  public override void Destroy()
  {
    QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleResult_Complete, OnBattleResultComplete);
  }

  /// <summary>
  /// Can run more than once, through RetrySend. Each run queues fresh telemetry and a new
  /// BattleResult event from the same game state.
  /// </summary>
  void SendBattleResult()
  {
    Dictionary<string, object> data = new Dictionary<string, object>();

    List<EntityState> entities = EntityHelpers.GetAllEntitiesOfTeam(_gameState, Team.Player);

    List<string> justIds = new List<string>();
    List<string> justEntityKeys_player = new List<string>();
    List<string> justEntityKeys_enemy = new List<string>();

    List<EntityState> deadEnemies = EntityHelpers.GetAllDeadEnemyEntitiesInLevel(_gameState);

    foreach (EntityState currentEntityState in deadEnemies)
    {
      justEntityKeys_enemy.Add(currentEntityState.EntityKey);
    }

    foreach (EntityState currentEntityState in entities)
    {
      justIds.Add(currentEntityState.Id);
      justEntityKeys_player.Add(currentEntityState.EntityKey);
    }

    int xpReward = _gameState._accumulatedXP;
    int hcReward = _gameState._accumulatedHC;
    int scReward = _gameState._accumulatedSC;
    int energy = _gameState._accumulatedEnergy;

    // The dead-enemy EntityState list itself is sent, while player entities are sent only as an id
    // array.
    data.Add("deadEnemies", deadEnemies);
    data.Add("levelKey", GameData.Player.CurrentLevel);
    data.Add("worldKey", GameData.Player.CurrentWorld);
    data.Add("campaignKey", GameData.Player.CurrentCampaign);
    data.Add("entities", justIds.ToArray());
    data.Add("rewardXp", xpReward);
    data.Add("rewardHc", hcReward);
    data.Add("rewardSc", scReward);
    data.Add("energy", energy);

    // Telemetry only. It becomes "complete" or "fail" from Winner, and a forfeit overrides either
    // with "quit".
    string battleStatus = string.Empty;

    if (_gameState.Winner == Team.Player)
    {
      data.Add("won", true);
      battleStatus = "complete";
    }
    else
    {
      data.Add("won", false);
      battleStatus = "fail";
    }

    if (StateObjectInGame.LastBattleWasForfeit)
    {
      battleStatus = "quit";
    }

    // Telemetry
    Dictionary<string, object> telemtryDataBattleResult = new Dictionary<string, object>();

    telemtryDataBattleResult.Add("campaign_id", GameData.Player.CurrentCampaign);
    telemtryDataBattleResult.Add("level_id", GameData.Player.CurrentLevel);
    telemtryDataBattleResult.Add("world_id", GameData.Player.CurrentWorld);
    telemtryDataBattleResult.Add("difficulty", "easy");

    telemtryDataBattleResult.Add("action", battleStatus);
    // Whole seconds since the battle started, rounded down.
    telemtryDataBattleResult.Add("time_spent", (int)Mathf.Floor(Time.time - StateObjectInGame.LastBattleStartedTime));

    telemtryDataBattleResult.Add("battle_id", StateObjectInGame.LastBattleTelemetryId);

    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_BattleAction, telemtryDataBattleResult);

    string primaryPlayerUnitIdsList = string.Empty;
    string extraPlayerUnitIdsList = string.Empty;

    string primaryDeadUnitsIdsList = string.Empty;
    string extraDeadUnitsIdsList = string.Empty;

    // Each key list is split into a primary and an overflow string, each kept under 128
    // characters.
    populateUnitKeyList(ref primaryPlayerUnitIdsList, ref extraPlayerUnitIdsList, justEntityKeys_player);
    populateUnitKeyList(ref primaryDeadUnitsIdsList, ref extraDeadUnitsIdsList, justEntityKeys_enemy);

    Dictionary<string, object> telemetryDataBattleTanks = new Dictionary<string, object>();

    telemetryDataBattleTanks.Add("battle_id", StateObjectInGame.LastBattleTelemetryId);
    telemetryDataBattleTanks.Add("player_units", primaryPlayerUnitIdsList);
    telemetryDataBattleTanks.Add("enemy_tanks_destroyed", deadEnemies.Count);
    telemetryDataBattleTanks.Add("tank_types_destroyed", primaryDeadUnitsIdsList);

    telemetryDataBattleTanks.Add("player_units_extra", extraPlayerUnitIdsList);
    telemetryDataBattleTanks.Add("tank_types_destroyed_extra", extraDeadUnitsIdsList);

    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_BattleTanks, telemetryDataBattleTanks);

    // Send battle result
    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.BattleResult, data);
    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.ShowNetworkActivityOverlay);
  }

  /// <summary>
  /// Joins the keys with commas, preferring primaryList. A key goes to primaryList when its length
  /// plus one plus the current length is under 128. Otherwise it goes to extraList, and the loop
  /// stops for good once extraList cannot take it either, dropping the remaining keys. For example,
  /// with primaryList at 120 characters, a 6-character key gives 127 and is appended, leaving 127
  /// characters. The next 6-character key would give 134, so it starts extraList.
  /// </summary>
  private void populateUnitKeyList(ref string primaryList, ref string extraList, List<string> source)
  {
    for (int index = 0; index < source.Count; index++)
    {
      string unitKey = source[index];
      // The +1 reserves room for a comma, even before the first key, when none is written.
      bool usePrimaryList = (((primaryList.Length + 1) + unitKey.Length) < 128);
      // Strings are immutable, so the appended copy is written back through the ref parameters.
      string currentList = usePrimaryList ? primaryList : extraList;

      if (!usePrimaryList)
      {
        if (((extraList.Length + 1) + unitKey.Length) >= 128)
        {
          break;
        }
      }

      if (currentList.Length > 0)
      {
        currentList += ",";
      }

      currentList += unitKey;

      if (usePrimaryList)
      {
        primaryList = currentList;
      }
      else
      {
        extraList = currentList;
      }
    }
  }

  /// <summary>
  /// Expects args to hold a bool "success" and, on success, a JSONObject "data".
  /// </summary>
  public void OnBattleResultComplete(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
  {
    ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);

    bool success = (bool)args["success"];

    if (success)
    {
      VO_BattleRewards battleRewards = new VO_BattleRewards();
      int startingCrystals = 0;
      int startingMana = 0;
      int startingEnergy = 0;

      JSONObject data = (JSONObject)args["data"];

      if (data.HasField("xp"))
      {
        // Stored as an integer, truncating any fraction.
        battleRewards.XP = (int)data.GetField("xp").n;
      }

      // Starting amounts are read first because each reward below is the final total minus this
      // starting value.
      if (data.HasField("startingResources"))
      {
        JSONObject startingResources = data.GetField("startingResources");

        if (!startingResources.IsNull && startingResources.IsArray && startingResources.Count > 0)
        {
          foreach (JSONObject resource in startingResources.list)
          {
            if (resource.HasField("key"))
            {
              string resourceKey = resource.GetField("key").str;

              // Only MANA, CRYSTALS and ENERGY_PVE are recorded; other keys are ignored.
              switch (resourceKey)
              {
                case "MANA":
                  startingMana = (int)resource.GetField("amount").n;
                  break;

                case "CRYSTALS":
                  startingCrystals = (int)resource.GetField("amount").n;
                  break;
                case "ENERGY_PVE":
                  startingEnergy = (int)resource.GetField("amount").n;
                  break;
                default:
                  break;
              }
            }
          }
        }
      }

      if (data.HasField("resources"))
      {
        // Any of the three keys missing from startingResources has a starting value of 0, so its
        // full total counts as the reward.
        JSONObject resources = data.GetField("resources");

        if (!resources.IsNull && resources.IsArray && resources.Count > 0)
        {
          List<string> alreadySentTelemetry = new List<string>();

          foreach (JSONObject resource in resources.list)
          {
            string resourceKey = resource.GetField("key").str;
            int resourceTotal = 0;
            int resourceChange = 0;

            switch (resourceKey)
            {
              case "MANA":
                resourceTotal = (int)resource.GetField("amount").n;
                // For example, a starting MANA of 500 and a final 650 give SoftCurrency 150.
                resourceChange = resourceTotal - startingMana;
                battleRewards.SoftCurrency = resourceChange;
                break;

              case "CRYSTALS":
                resourceTotal = (int)resource.GetField("amount").n;
                resourceChange = resourceTotal - startingCrystals;
                battleRewards.HardCurrency = resourceChange;
                break;

              case "ENERGY_PVE":
                resourceTotal = (int)resource.GetField("amount").n;
                resourceChange = resourceTotal - startingEnergy;
                battleRewards.Energy = resourceChange;
                break;

              default:
                break;
            }

            // Telemetry
            if (resourceChange > 0 && !alreadySentTelemetry.Contains(resourceKey))
            {
              // Reached only for a positive change on one of the three known keys, once per key,
              // since other keys leave resourceChange at 0.
              string transactionId = string.Empty;

              if (resource.HasField("transactionId"))
              {
                transactionId = resource.GetField("transactionId").str;
              }

              Dictionary<string, object> telemetryData = new Dictionary<string, object>();

              telemetryData.Add("in_game_currency_type",
                                GameplayTelemetryEvent.CurrencyTypeConversion(resourceKey));
              telemetryData.Add("in_game_currency_amount", resourceChange);
              telemetryData.Add("in_game_currency_total", resourceTotal);
              telemetryData.Add("source_type", "level_reward");
              telemetryData.Add("source_id", _gameState.LevelKey);
              telemetryData.Add("transaction_id", transactionId);

              QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_ResourceAmountChanged, telemetryData);
              alreadySentTelemetry.Add(resourceKey);
            }
          }
        }
      }

      // -- This is only if won--
      if (data.HasField("won") && data.GetField("won").b)
      {
        // The won flag comes from the server reply, not from the local winner check in
        // SendBattleResult.
        battleRewards.Won = true;
        bool somethingInLootbox = false;

        if (data.HasField("lootboxContent"))
        {
          JSONObject content = data.GetField("lootboxContent");

          if (!content.IsNull && content.HasField("success"))
          {
            if (content.GetField("success").b)
            {
              if (content.HasField("newScrolls"))
              {
                JSONObject scrolls = content.GetField("newScrolls");

                if (!scrolls.IsNull && scrolls.list.Count > 0)
                {
                  // The array is sized to the whole list, so an entry without "key" leaves a null
                  // slot.
                  battleRewards.Scrolls = new string[scrolls.list.Count];

                  for (int i = 0; i < scrolls.list.Count; ++i)
                  {
                    JSONObject scroll = scrolls[i];

                    if (scroll.HasField("key"))
                    {
                      battleRewards.Scrolls[i] = scroll.GetField("key").str;
                      somethingInLootbox = true;
                    }
                  }
                }
              }

              if (content.HasField("newEntities"))
              {
                JSONObject entities = content.GetField("newEntities");

                if (!entities.IsNull && entities.list.Count > 0)
                {
                  battleRewards.Entities = new string[entities.list.Count];

                  for (int i = 0; i < entities.list.Count; ++i)
                  {
                    JSONObject entity = entities[i];

                    if (entity.HasField("id"))
                    {
                      // As with scrolls, entries without "id" stay null in the array.
                      battleRewards.Entities[i] = entity.GetField("id").str;
                      somethingInLootbox = true;
                    }
                  }
                }
              }
            }
            // Handle a fail message getting returned, which probably shouldn't happen
            else
            {
              string failureMessage = string.Empty;

              if (content.HasField("message"))
              {
                failureMessage = content.GetField("message").str;
              }

              Debug.LogError("Failed to get loot info for level reward because:" + failureMessage);
            }
          }
        }

        // Also reached when the lootbox field is missing or reports failure.
        if (!somethingInLootbox)
        {
          // This shouldn't be getting hit
          Debug.LogError("Failed to get loot reward!! (Please report to a programmer if this happens) :)");
        }
      }

      // Request that state change
      Dictionary<string, object> requestState = new Dictionary<string, object>();

      // The rewards object travels to the LevelComplete state as its data.
      requestState["state"] = GameFlow.State.LevelComplete;
      requestState["data"] = battleRewards;

      QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestFlowState, requestState);
    }
    else
    {
      ShowFailedBattleResult();
    }
  }

  void ShowFailedBattleResult()
  {
    bool showHeader = true;
    bool releaseCursor = false;

    int headerUid = 168;
    int textUid = 166;

    List<PopupStandard.ButtonDesc> buttons = new List<PopupStandard.ButtonDesc>();
    PopupStandard.ButtonDesc retryButton = new PopupStandard.ButtonDesc();
    // Retry resends through SendBattleResult while this state stays active, so the same listener
    // hears the next reply.
    retryButton.Callback = RetrySend;
    retryButton.ButtonLabelStringUid = 164;
    buttons.Add(retryButton);

    PopupStandard.ButtonDesc giveupButton = new PopupStandard.ButtonDesc();
    giveupButton.Callback = GiveUpSend;
    giveupButton.ButtonLabelStringUid = 167;
    buttons.Add(giveupButton);

    Dictionary<string, object> arguments = new Dictionary<string, object>();

    arguments.Add("ShowHeader", showHeader);
    arguments.Add("HeaderUid", headerUid);
    arguments.Add("TextUid", textUid);
    arguments.Add("Buttons", buttons);
    // False hides the close button, so the popup offers only retry or give up.
    arguments.Add("ShowCloseButton", releaseCursor);

    QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowStandardPopup, arguments);
  }

  public void RetrySend()
  {
    // Resending shows the network overlay again, and the next OnBattleResultComplete hides it.
    SendBattleResult();
  }

  public void GiveUpSend()
  {
    // Abandons the result without resending. It returns to Home, clears the client game state and
    // loads the Menu scene.
    ScreenManager.RequestScreen("Home", ScreenManager.Traversal.Root);
    // Only the LevelComplete state hears ResetLevel, so the reset it does is done here.
    ClientState.Instance.Game.Clear();
    UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
  }
}
