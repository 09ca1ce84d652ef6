/*
 * Pulls values out of server response JSON: new entity ids, opened scroll keys, and resource costs
 * turned into telemetry events. A missing or non-array list gives null, and list items lacking the
 * id or key field leave a null slot at the same index. Cost telemetry reads the player's current
 * resource totals through GameData.Player and queues one Telemetry_ResourceAmountChanged event per
 * valid cost entry.
 */
using Prilalio.Events;
using Prilalio.Json;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static helper class containing useful functions for parsing and interpertint responses returned from the GameSparks system.
/// </summary>
public class ResponseDataHelpers
{
    /// <summary>
    /// Given a response, checks whether it has the correct field (Entities) and parses out the list of keys for those entities (as an array of strings).
    /// </summary>
    public static string[] GetNewEntities(JSONObject response)
    {
        JSONObject entitiesObj = null;
        // "entities" takes precedence, so "newEntities" is only read when "entities" is absent.
        if (response.HasField("entities"))
        {
            entitiesObj = response.GetField("entities");
        }
        else if (response.HasField("newEntities"))
        {
            entitiesObj = response.GetField("newEntities");
        }

        if (entitiesObj != null && !entitiesObj.IsNull && entitiesObj.IsArray)
        {
            // The array has one slot per list item, so indexes line up with the response even when
            // an item has no "id".
            string[] newEntities = new string[entitiesObj.list.Count];
            for (int i = 0; i < newEntities.Length; i++)
            {
                JSONObject entityObj = entitiesObj.list[i];
                if (entityObj.HasField("id"))
                {
                    newEntities[i] = entityObj.GetField("id").str;
                }
            }

            return newEntities;
        }

        return null;
    }

    public static void RaiseResourceCostTelementryEvent(string resourceKey, int resourceAmount, int resourceTotal, string type, string id, string transactionId)
    {
        Dictionary<string, object> resourceCostArgs = new Dictionary<string, object>();

        resourceCostArgs.Add("in_game_currency_type", GameplayTelemetryEvent.CurrencyTypeConversion(resourceKey));
        // Costs are negated, so a cost of 50 is reported as -50 to mark currency spent.
        resourceCostArgs.Add("in_game_currency_amount", -resourceAmount);
        resourceCostArgs.Add("in_game_currency_total", resourceTotal);
        resourceCostArgs.Add("source_type", type);
        resourceCostArgs.Add("source_id", id);
        resourceCostArgs.Add("transaction_id", transactionId);

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_ResourceAmountChanged, resourceCostArgs);
    }

    public static void RaiseResourceCostTelementryEvent(JSONObject responseData, string type, string id)
    {
        if (responseData.HasField("costs"))
        {
            JSONObject costsObject = responseData.GetField("costs");
            string transactionId = string.Empty;
            // transaction_id stays an empty string when the response has no transactionID.
            if (responseData.HasField("transactionID"))
                transactionId = responseData.GetField("transactionID").str;

            if (!costsObject.IsNull && costsObject.IsArray)
            {
                foreach (JSONObject cost in costsObject.list)
                {
                    // Cost entries missing either "key" or "amount" are skipped without an event.
                    if (cost.HasField("key") && cost.HasField("amount"))
                    {
                        string eaterEntityKey = cost.GetField("key").str;
                        int resourceAmount = (int)cost.GetField("amount").n;
                        // The reported total is the player's stored Amount when present, otherwise
                        // 0. The battle, evolve and powerup handlers call this before parsing
                        // their response, so it reflects the amount held before that response was
                        // applied.
                        int resourceTotal = 0;
                        if (GameData.Player.HasResource(eaterEntityKey))
                        {
                            resourceTotal = GameData.Player.GetResourceData(eaterEntityKey).Amount;
                        }

                        RaiseResourceCostTelementryEvent(eaterEntityKey, resourceAmount, resourceTotal, type, id, transactionId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Given a response, checks whether it has the correct field (Scrolls) and parses out the list of keys for those scrolls (as an array of strings).
    /// </summary>
    public static string[] GetOpenedScrollKeys(JSONObject response)
    {
        JSONObject scrollsObject = null;
        if (response.HasField("scrolls"))
        {
            scrollsObject = response.GetField("scrolls");
        }

        // A missing, null or non-array "scrolls" field yields null rather than an empty array.
        if (scrollsObject != null && !scrollsObject.IsNull && scrollsObject.IsArray)
        {
            string[] scrollKeys = new string[scrollsObject.list.Count];
            for (int i = 0; i < scrollKeys.Length; i++)
            {
                JSONObject scrollObj = scrollsObject.list[i];
                if (scrollObj.HasField("key"))
                {
                    scrollKeys[i] = scrollObj.GetField("key").str;
                }
            }

            return scrollKeys;
        }

        return null;
    }
}
