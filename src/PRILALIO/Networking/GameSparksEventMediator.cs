/*
 * Turns client requests raised on QueuedEventManager into server calls, and turns each server
 * reply into a matching completion event. The constructor subscribes one handler per request type.
 * Each handler unpacks its argument dictionary by casting fixed keys, calls a static server-call
 * helper, and passes a callback that hands the JSON reply to parseServerResponse. That method
 * reduces a reply, including a null one, to a dictionary with "success", "message" and, when the
 * server sent it, "data". It then queues that dictionary under the completion type the handler
 * chose. Dispose removes the same thirteen subscriptions the constructor adds.
 */
using Prilalio.Events;
using Prilalio.Json;
using Prilalio.Networking.Gamesparks.Events;
using Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prilalio.Networking
{
	public class GameSparksEventMediator : IDisposable
	{
		/// <summary>
		/// Set once by the constructor. It gates only the Log shim, not the error log written when
		/// a reply lacks "success".
		/// </summary>
		private bool _debugMode;

		public GameSparksEventMediator(bool DebugMode)
		{
			_debugMode = DebugMode;

			// Each listener here has a matching RemoveListener in Dispose, so a new request type
			// must be added in both places.
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleResult, OnBattleResult);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleDeploy, OnBattleDeploy);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.BattleInit, OnBattleInit);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Powerup, OnPowerup);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.Evolve, OnEvolve);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ProgressTutorial, OnProgressTutorial);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels, OnCheatLevels);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters, OnCheatMaxLevel);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_AddScrolls, OnCheatScrolls);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy, OnCheatEnergy);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_ResetAccount, OnCheatReset);
			QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.CHEAT_AddTanks, OnAddTank);

		}

		/// <summary>
		/// As in every handler here, the casts run before the server call. A missing key throws
		/// KeyNotFoundException and a value of another type throws InvalidCastException, and then
		/// no completion event is queued for that request.
		/// </summary>
		private void OnPowerup(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
		{
			// "resourceEntityIds" must already be a string array; the cast does not convert a
			// list.
			EntityConversion.Powerup((string)args["subjectEntityId"], (string[])args["resourceEntityIds"], (JSONObject response) =>
			{
				parseServerResponse("powerup", response, QueuedEventManager.QueuedEventType.Powerup_Completed);
			});
		}

		private void OnEvolve(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
		{
			EntityConversion.Evolve((string)args["subjectEntityId"], (JSONObject response) =>
			{
				parseServerResponse("powerup", response, QueuedEventManager.QueuedEventType.Evolve_Completed);
			});
		}

		private void OnOpenScroll(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
		{
			Summoning.OpenScroll((string)args["scrollId"], (response) =>
			{
				parseServerResponse("openScroll", response, QueuedEventManager.QueuedEventType.OpenScroll_Completed);
			});
		}

		private void OnProgressTutorial(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
		{
			// "step" must be a boxed int; a boxed long or other numeric type fails the unboxing
			// cast.
			Tutorial.ProgressTutorial((string)args["key"], (int)args["step"], (response) =>
			{
				parseServerResponse("progressTutorial", response, QueuedEventManager.QueuedEventType.ProgressTutorial_Completed);
			});
		}

		/// <summary>
		/// The cheat handlers ignore their arguments, except OnAddTank. Each sends one CheatTypes
		/// value, reports under its own completion type, and is logged with the name "invokeCheat".
		/// </summary>
		public void OnCheatReset(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Cheats.InvokeCheat(CheatTypes.RESET_ACCOUNT, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_ResetAccount_Completed);
			});
		}

		public void OnCheatEnergy(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Cheats.InvokeCheat(CheatTypes.MAX_ENERGY, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy_Completed);
			});
		}

		public void OnCheatLevels(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Cheats.InvokeCheat(CheatTypes.UNLOCK_ALL_LEVELS, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels_Completed);
			});
		}

		public void OnCheatScrolls(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Cheats.InvokeCheat(CheatTypes.ADD_SCROLLS, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_AddScrolls_Completed);
			});
		}
		public void OnCheatMaxLevel(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Cheats.InvokeCheat(CheatTypes.MAX_LEVEL_ALL_CHARACTERS, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters_Completed);
			});
		}

		public void OnAddTank(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			// The ids list is passed as the trailing argument after the callback, and "ids" must
			// be a List<string>.
			Cheats.InvokeCheat(CheatTypes.ADD_TANK, (response) =>
			{
				parseServerResponse("invokeCheat", response, QueuedEventManager.QueuedEventType.CHEAT_AddTank_Completed);
			},
			((List<string>)args["ids"]));
		}

		/// <summary>
		/// The deployment list, level, world and campaign keys are forwarded in that order, and the
		/// reply is reported as BattleDeploy_Complete.
		/// </summary>
		public void OnBattleDeploy(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Battle.BattleDeploy(
				(StateObjectPlayerDeployment.IntermediateDeploymentData[])args["deploymentList"],
				(string)args["levelKey"],
				(string)args["worldKey"],
				(string)args["campaignKey"],
				(response) =>
				{
					parseServerResponse("battleDeploy", response, QueuedEventManager.QueuedEventType.BattleDeploy_Complete);
				});
		}

		public void OnBattleInit(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Battle.BattleInit(
				(string)args["levelKey"],
				(string)args["worldKey"],
				(string)args["campaignKey"],
				(string[])args["entities"],
				(response) =>
				{
					parseServerResponse("battleInit", response, QueuedEventManager.QueuedEventType.BattleInit_Complete);
				});
		}

		/// <summary>
		/// "deadEnemies" must be a List&lt;EntityState&gt; while "entities" must be a string array,
		/// and "won" and "rewardXp" must be a boxed bool and a boxed int.
		/// </summary>
		public void OnBattleResult(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			Battle.BattleResult(
				(List<EntityState>)args["deadEnemies"],
				(string)args["levelKey"],
				(string)args["worldKey"],
				(string)args["campaignKey"],
				(bool)args["won"],
				(string[])args["entities"],
				(int)args["rewardXp"],
				(response) =>
				{
					parseServerResponse("battleResult", response, QueuedEventManager.QueuedEventType.BattleResult_Complete);
				});
		}

		//	This is where we request the name change from the server
		public void OnRequestNameChange(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
		{
			// Casting null to string is allowed, so a null "name" value reaches RequestNameChange;
			// only a missing key throws here.
			string sName = (string)args["name"];

			PlayerUtility.RequestNameChange(sName, (response) =>
			{
				parseServerResponse("requestNameChange", response, QueuedEventManager.QueuedEventType.RequestNameChange_Complete);
			});
		}

		//	All server responses are parsed here to form one message used for Event Completion events
		private void parseServerResponse(string eventName, JSONObject serverResponse, QueuedEventManager.QueuedEventType completionEventType)
		{
			// With these defaults, any reply that does not positively report success is reported
			// as a failure, with an empty message unless one is found.
			bool success = false;
			string message = string.Empty;
			Dictionary<string, object> eventArgs = new Dictionary<string, object>();

			// Three shapes are handled: a reply with scriptData, a reply without it whose "error"
			// object may hold an "error" string, and no reply at all.
			if (serverResponse != null)
			{
				var scriptData = serverResponse.GetField("scriptData");
				if (scriptData != null)
				{
					Log(string.Format("{0}: {1}", eventName, scriptData.ToString()));

					if (scriptData.HasField("success"))
					{
						var jSuccess = scriptData.GetField("success");
						// A "success" field that is present but not a bool leaves success false,
						// yet it still counts as present, so processing continues.
						if (jSuccess.IsBool)
						{
							success = jSuccess.b;
						}
					}
					else
					{
						// This is the only path that returns early. No failure log is written and
						// no completion event is queued, so listeners on the completion type hear
						// nothing for this reply.
						UnityEngine.Debug.LogError(string.Format("'{0}' response.scriptData missing required field 'success' {1}", eventName, scriptData.ToString()));
						return;
					}

					if (scriptData.HasField("message"))
					{
						var jMessage = scriptData.GetField("message");
						if (jMessage.IsString)
						{
							message = jMessage.str;
						}
					}

					// responseData is passed through unparsed as a JSONObject under "data".
					// Listeners must check for the key, because it is absent on errors and
					// whenever the server omits it.
					if (scriptData.HasField("responseData"))
					{
						eventArgs.Add("data", scriptData.GetField("responseData"));
					}

				}
				else
				{
					// In this error shape success stays false. For example, a reply of
					// {"error":{"error":"timeout"}} yields success false and message "timeout".
					var error = serverResponse.GetField("error");
					if (error != null)
					{
						var sError = error.GetField("error");
						if (sError != null && sError.IsString)
						{
							message = sError.str;
						}
					}
				}
			}
			else
			{
				// A null reply still produces a completion event, reported as a failure with this
				// message.
				message = "No server response data";
			}

			if (!success)
			{
				Log(string.Format("{0} failed: {1}", eventName, message));
			}

			// Example: scriptData {"success":true,"message":"ok"} gives eventArgs with success
			// true, message "ok" and no "data" key.
			eventArgs.Add("success", success);
			eventArgs.Add("message", message);

			// Every path except the missing-success return reaches here, each with a freshly built
			// dictionary.
			QueuedEventManager.QueueEvent(completionEventType, eventArgs);
		}

		//	Shim for unity debugging on and off
		private void Log(string message)
		{
			// When debug mode is off, both the scriptData dump and the failure line are dropped.
			if (_debugMode)
			{
				Debug.Log(message);
			}
		}

		public void Dispose()
		{
			// Removes the same thirteen type and handler pairs the constructor added, so the two
			// lists must be kept in step.
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleResult, OnBattleResult);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleDeploy, OnBattleDeploy);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.BattleInit, OnBattleInit);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Powerup, OnPowerup);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.Evolve, OnEvolve);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ProgressTutorial, OnProgressTutorial);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_UnlockAllLevels, OnCheatLevels);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_MaxLevelAllCharacters, OnCheatMaxLevel);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_AddScrolls, OnCheatScrolls);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_RefillEnergy, OnCheatEnergy);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_ResetAccount, OnCheatReset);
			QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.CHEAT_AddTanks, OnAddTank);
		}
	}
}
