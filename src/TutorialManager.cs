/*
 * Runs tutorials from content data against the player's saved progress, starting and ending steps
 * in response to queued events. RefreshTutorialStates keeps one TutorialState per tutorial key in
 * AllStates, then CheckStartConditions walks them: a tutorial becomes Active when its own start
 * conditions pass, and its next step starts only while no other step is running. Starting a step
 * queues telemetry and one RequestTutorialAction per action. A TutorialClicked event ends every
 * running step, which queues teardown, progress and telemetry events, and then re-checks starts.
 * NextStep moves forward only when RefreshTutorialStates reads the saved progress again.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Key in TutorialTrigger event args that holds the trigger id string.
	/// </summary>
	public const string TriggerIdString = "id";

	/// <summary>
	/// These three keys must match the literal keys that TutorialVisualization reads from
	/// RequestTutorialAction and DestroyTutorialActions args.
	/// </summary>
	public const string TutorialActionKeyString = "key";
	public const string TutorialActionStepString = "step";
	public const string TutorialActionActionString = "action";

	/// <summary>
	/// Maps tutorial key to its runtime state. Entries are added by RefreshTutorialStates and are
	/// never removed.
	/// </summary>
	private readonly Dictionary<string, TutorialState> AllStates = new Dictionary<string, TutorialState>();

	private	void Start ()
	{
		// Keeps the manager, and with it AllStates, alive across scene loads.
		DontDestroyOnLoad(gameObject);
		ImmediateEventManager.AddListener(ImmediateEventManager.ImmediateEventType.InitializationReady, OnInitializationReady);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TutorialTrigger, OnTutorialTrigger);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TutorialClicked, OnTutorialClicked);
	}

	public void OnDestroy()
	{
		ImmediateEventManager.RemoveListener(ImmediateEventManager.ImmediateEventType.InitializationReady, OnInitializationReady);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TutorialTrigger, OnTutorialTrigger);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TutorialClicked, OnTutorialClicked);
	}

	void OnInitializationReady(ImmediateEventManager.ImmediateEventType type, Dictionary<string, object> args)
	{
		RefreshTutorialStates();
	}

	private void OnTutorialTrigger(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The indexer throws if the id entry is missing, and the cast throws if it is not a
		// string.
		var triggerId = (string)args[TriggerIdString];
		CheckStartConditions(triggerId);
	}

	private void OnTutorialClicked(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Running steps are ended first. The check with an empty trigger then lets only steps
		// without a Trigger condition start.
		CheckEndConditions();
		CheckStartConditions(string.Empty);
	}

	/// <summary>
	/// Only tutorials that are ReadyToStart and not Completed are considered. Starting a step makes
	/// IsTutorialActive true for every later pair in the loop, so at most one step starts per call,
	/// and none start if a step is already running.
	/// </summary>
	private void CheckStartConditions(string triggerId)
	{
		foreach (var pair in AllStates)
		{
			var state = pair.Value;
			if (state.ReadyToStart && !state.Completed)
			{
				var data = GameData.Content.GetData<TutorialData>(pair.Key);
				if (data != null)
				{
					// Active is evaluated only while it is false, so once a tutorial's start
					// conditions pass it stays active, even if later triggers differ.
					if (!state.Active)
					{
						state.Active = CheckStartConditions(data.StartConditions, triggerId);
					}

					if (state.Active && !state.StepActive)
					{
						var otherActive = IsTutorialActive();
						if (!otherActive)
						{
							var currStep = data.Steps;
							foreach (var step in currStep)
							{
								// Only the step whose Index equals NextStep is tried. The break
								// stops the search even when that step's conditions fail.
								if (step.Index == state.NextStep)
								{
									var stepValid = CheckStartConditions(step.StartConditions, triggerId);
									if (stepValid)
									{
										StartTutorialStep(state);
									}
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates a state for each newly seen tutorial, starting at its lowest step index, and applies
	/// saved progress to every unfinished tutorial. Afterwards it recomputes ReadyToStart for all
	/// states and tries to start steps with no trigger.
	/// </summary>
	private void RefreshTutorialStates()
	{
		var availableData = GameData.Content.GetAllData<TutorialData>();
		var availableProgress = GameData.Player.GetAllTutorialProgress();

		foreach (var dataPair in availableData)
		{
			var data = dataPair.Value;
			// The state is keyed by data.Key, not by the dictionary key of availableData.
			var key = data.Key;
			TutorialState state = null;
			if (!AllStates.TryGetValue(key, out state))
			{
				state = new TutorialState();
				state.Key = key;
				state.NextStep = TutorialHelpers.GetLowestStepIndex(data);
				AllStates.Add(state.Key, state);
			}

			if (state != null)
			{
				if (!state.Completed)
				{
					PlayerData_TutorialProgress prog = null;
					if (availableProgress.TryGetValue(key, out prog))
					{
						state.LastCompletedStep = prog.Value;
						var nextStep = TutorialHelpers.GetNextStep(data, state.LastCompletedStep);

						Debug.Log(string.Format("Tutorial {0} Step {1} completed", key, state.LastCompletedStep));
						// A negative next step is treated as the tutorial being finished, which
						// clears every flag and sets Completed, so the tutorial is skipped from
						// then on.
						if (nextStep < 0)
						{
							state.NextStep = nextStep;
							state.Active = false;
							state.StepActive = false;
							state.ReadyToStart = false;
							state.Completed = true;
							Debug.Log(string.Format("Tutorial {0} completed!", key));
						}
						else
						{
							// When saved progress points at a different step, NextStep jumps there
							// and any running step is marked not running.
							if (state.NextStep != nextStep)
							{
								if (state.StepActive)
								{
									Debug.LogWarning("Tutorial is forcefully stopping a running tutorial step due to GS data change!");
								}
								state.NextStep = nextStep;
								state.StepActive = false;
							}
						}
					}
				}
			}
		}

		foreach (var pair in AllStates)
		{
			var state = pair.Value;
			// Examples: Active true with StepActive true gives false, so a running step is not
			// restarted. Active true with StepActive false gives true. Active false gives true, so
			// the tutorial's start conditions are tried again.
			state.ReadyToStart = !state.Completed && (!state.Active || !state.StepActive);
		}

		CheckStartConditions(string.Empty);
	}

	/// <summary>
	/// Marks the step as running and stamps its start time for the later time_spent value. It then
	/// queues a start telemetry event and one RequestTutorialAction per action of the step that
	/// matches NextStep.
	/// </summary>
	private void StartTutorialStep(TutorialState state)
	{
		state.StepActive = true;
		state.ReadyToStart = false;
		state.TimeStartedStep = Time.time;

		var data = GameData.Content.GetData<TutorialData>(state.Key);
		TutorialDataStep dataStep = null;
		if (data != null)
		{
			var currStep = data.Steps;
			foreach (var step in currStep)
			{
				if (step.Index == state.NextStep)
				{
					dataStep = step;
					var dict = new Dictionary<string, object>();
					dict.Add("tutorial_step", step.Index);
					dict.Add("tutorial_name", data.Key);
					dict.Add("time_spent", 0);
					dict.Add(TutorialActionActionString, "start");
					// The same telemetry event type carries both start and complete; the action
					// entry tells them apart.
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_StartTutorialStep, dict);
					break;
				}
			}
			if (dataStep != null)
			{
				foreach (var action in dataStep.Actions)
				{
					var dict = new Dictionary<string, object>();
					dict.Add(TutorialActionKeyString, state.Key);
					dict.Add(TutorialActionStepString, state.NextStep);
					dict.Add(TutorialActionActionString, action);
					QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestTutorialAction, dict);
				}
			}
		}
	}

	/// <summary>
	/// Queues three events in order: teardown of the step's visuals, progress for the step, then
	/// completion telemetry. NextStep is not advanced here. ReadyToStart stays false until
	/// RefreshTutorialStates sets it again.
	/// </summary>
	private void EndTutorialStep(TutorialState state)
	{
		state.StepActive = false;
		state.ReadyToStart = false;

		// request teardown
		{
			var dict = new Dictionary<string, object>();
			dict.Add(TutorialActionKeyString, state.Key);
			dict.Add(TutorialActionStepString, state.NextStep);
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.DestroyTutorialActions, dict);
		}

		// progress 
		{
			var dict = new Dictionary<string, object>();
			dict.Add(TutorialActionKeyString, state.Key);
			dict.Add(TutorialActionStepString, state.NextStep);
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ProgressTutorial, dict);
		}

		// Queue telemetry event
		{
			var dict = new Dictionary<string, object>();
			dict.Add("tutorial_step", state.NextStep);
			dict.Add("tutorial_name", state.Key);
			// Whole seconds, floored: a step started at 10.2 and ended at 13.9 reports 3.
			dict.Add("time_spent", Mathf.FloorToInt(Time.time - state.TimeStartedStep));
			dict.Add(TutorialActionActionString, "complete");

			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.Telemetry_StartTutorialStep, dict);
		}
	}

	/// <summary>
	/// Every condition must hold, and an empty list passes. A Trigger condition needs a trigger id
	/// equal to its Id. A TutorialCompleted condition needs the named tutorial finished. Other
	/// condition types are ignored. Checking stops at the first failure.
	/// </summary>
	private bool CheckStartConditions(List<TutorialDataStartCondition> conditions, string triggerId)
	{
		var hasTriggerId = !string.IsNullOrEmpty(triggerId);
		var met = true;
		foreach (var condition in conditions)
		{
			if (!met)
			{
				break;
			}
			switch (condition.Type)
			{
				case TutorialData.StartConditionType.Trigger:
					if (!hasTriggerId)
					{
						met = false;
					}
					else
					{
						if (condition.Id.CompareTo(triggerId) != 0)
						{
							met = false;
						}
					}
					break;

				case TutorialData.StartConditionType.TutorialCompleted:
					if (!TutorialHelpers.IsTutorialCompleted(condition.Id))
					{
						met = false;
					}
					break;
			}
		}
		return met;
	}

	/// <summary>
	/// Ends every running step, not just the first one found.
	/// </summary>
	private void CheckEndConditions()
	{
		foreach (var pair in AllStates)
		{
			var state = pair.Value;
			if (state.Active && state.StepActive)
			{
				EndTutorialStep(state);
			}
		}
	}

	/// <summary>
	/// The flags are ignored; any player data change triggers a full refresh.
	/// </summary>
	public void OnPlayerDataChanged(PlayerData.DataTypeFlag flags)
	{
		// we just refresh tutorial states here
		RefreshTutorialStates();
	}

	/// <summary>
	/// True while any tutorial has a step running. CheckStartConditions uses this to keep steps one
	/// at a time.
	/// </summary>
	public bool IsTutorialActive()
	{
		foreach (var pair in AllStates)
		{
			var state = pair.Value;
			if (state.Active && state.StepActive)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Active means the tutorial's own start conditions have passed. StepActive means the NextStep
	/// step is on screen. ReadyToStart gates CheckStartConditions, and Completed excludes the
	/// tutorial permanently.
	/// </summary>
	class TutorialState
	{
		public string Key = string.Empty;

		/// <summary>
		/// -1 means no step recorded yet, until RefreshTutorialStates fills these from content data
		/// or progress.
		/// </summary>
		public int LastCompletedStep = -1;
		public int NextStep = -1;

		public bool Active = false;
		public bool StepActive = false;
		public bool ReadyToStart = false;
		public bool Completed = false;

		public float TimeStartedStep = 0f;
	}
}
