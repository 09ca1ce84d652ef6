using Prilalio.Json;
using System;
using System.Collections.Generic;

namespace Prilalio.Networking.Gamesparks.Events
{
    public class Battle : GameSparksEventHandler
    {
        public const string BattleResult_EventName = "battleResult";
        public const string BattleResult_Param_Result = "result";
        public const string BattleInit_EventName = "battleInit";
        public const string BattleInit_Param_Result = "request";
        public const string BattleDeploy_EventName = "battleDeploy";
        /// <summary>
        /// The constants ending in _Param_ name the event attribute that wraps the JSON payload.
        /// </summary>
        public const string BattleDeploy_Param_Result = "deployment";
        
        /// <summary>
        /// This function adds in the deployment of a player's team.  More specifically, it gives an index, entity Id and position.
        /// </summary>
        public static void BattleDeploy(StateObjectPlayerDeployment.IntermediateDeploymentData[] deploymentList, string levelKey, string worldKey, string campaignKey, Action<JSONObject> callback)
        {
            JSONObject data = new JSONObject();
            data.AddField("levelKey", levelKey);
            data.AddField("worldKey", worldKey);
            data.AddField("campaignKey", campaignKey);

            JSONObject list = new JSONObject(JSONObject.Type.ARRAY);

            // Each entry's index is its position in deploymentList, so array order is significant
            // to the server.
            for (int i = 0; i < deploymentList.Length; i++)
            {
                var deploymentData = deploymentList[i];

                JSONObject entityAssign = new JSONObject();
                entityAssign.AddField("index", i);
                entityAssign.AddField("id", deploymentData._id);
                entityAssign.AddField("x", deploymentData._posX);
                entityAssign.AddField("z", deploymentData._posZ);

                list.list.Add(entityAssign);
            }

            data.AddField("deploymentList", list);

            StatelessEventCall(BattleDeploy_EventName, BattleDeploy_Param_Result, data, callback);
        }

        /// <summary>
        /// This function initializes a battle by telling the server we are initiating a battle and the envrionment of said battle.  The server then responds to this condition
        /// by logging the encounter and giving us the enemies of the fight.
        /// </summary>
        public static void BattleInit(string levelKey, string worldKey, string campaignKey, string[] entities, Action<JSONObject> callback)
        {
            JSONObject data = new JSONObject();
            data.AddField("levelKey", levelKey);
            data.AddField("worldKey", worldKey);
            data.AddField("campaignKey", campaignKey);

            JSONObject list = new JSONObject(JSONObject.Type.ARRAY);

            for(int i=0; i < entities.Length; i++)
            {
                JSONObject entityAssign = new JSONObject();
                entityAssign.AddField("index", i);

                // Null and empty slots are both sent as an empty id, which keeps a slot's index in
                // place even when it is unoccupied.
                if(string.IsNullOrEmpty(entities[i]) == true)
                {
                    entityAssign.AddField("id", string.Empty);
                }
                else
                {
                    entityAssign.AddField("id", entities[i]);
                }

                list.list.Add(entityAssign);
            }

            data.AddField("entities", list);

            StatelessEventCall(BattleInit_EventName, BattleInit_Param_Result, data, callback);
        }

        /// <summary>
        /// This function submits the results of the battle for validation and retrieval of rewards.  An inconsistency (only deaths at the time of this writing) is logged.
        /// </summary>
        public static void BattleResult(List<Simulation.EntityState> deadEnemies, string levelKey, string worldKey, string campaignKey, bool won, string[] entityIDs, int rewardXp, Action<JSONObject> callback)
        {
            // Construct the JSON for sending.
            JSONObject root = new JSONObject();
            // Empty lists still go out as empty arrays rather than being left out.
            JSONObject entities = JSONObject.Create(JSONObject.Type.ARRAY);
            JSONObject kills = JSONObject.Create(JSONObject.Type.ARRAY);

            JSONObject xpObj = new JSONObject();
            xpObj.AddField("xp", rewardXp);

            // Unlike BattleInit, entity ids here carry no index, and null ids are passed through
            // unchanged.
            for (int i = 0; i < entityIDs.Length; i++)
            {
                JSONObject entity = new JSONObject();
                entity.AddField("id", entityIDs[i]);
                entities.list.Add(entity);
            }

            foreach (Simulation.EntityState enemy in deadEnemies)
            {
                JSONObject killEntity = new JSONObject();
                // Kills are reported by the enemy's level key, not by an entity id.
                killEntity.AddField("id", enemy.LevelEnemyKey);
                kills.list.Add(killEntity);
            }

            root.AddField("rewards", xpObj);
            root.AddField("entities", entities);
            root.AddField("kills", kills);
            root.AddField("levelKey", levelKey);
            root.AddField("worldKey", worldKey);
            root.AddField("campaignKey", campaignKey);
            root.AddField("won", won);

            // Send the request.
            StatelessEventCall(BattleResult_EventName, BattleResult_Param_Result, root, callback);
        }
    }
}
