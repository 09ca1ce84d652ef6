/*
 * Shows the level-complete screen. It keeps the data given at initialization as battle rewards and
 * asks the UI once for the LevelComplete state. On a ResetLevel event it clears the shared game
 * and loads the Menu scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Prilalio.Events;

public class StateObjectLevelComplete : StateObject
{
	enum State
	{
		WaitForInput = 0,

		Count
	}
	private VO_BattleRewards _rewards;

	private bool _requestedScreen;
	private float _time;
	private const float ScreenTimeout = 0f;

	public override void Initialize(object data)
	{
		// Data must be a VO_BattleRewards or null, otherwise the cast throws.
		_rewards = (VO_BattleRewards)data;

		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.ResetLevel, new QueuedEventManager.OnEvent(OnReset));
	}

	public override void Update()
	{
		_time += Time.deltaTime;

		// With a timeout of zero, the request goes out on the first Update; _requestedScreen keeps
		// it to a single request.
		if (!_requestedScreen && _time >= ScreenTimeout)
		{
			System.Collections.Generic.Dictionary<string, object> dataStruct = new System.Collections.Generic.Dictionary<string, object>();
			dataStruct.Add("state", GameFlow.State.LevelComplete);
			dataStruct.Add("data", _rewards);

			Prilalio.Events.ImmediateEventManager.SendEvent(Prilalio.Events.ImmediateEventManager.ImmediateEventType.RequestUIState, dataStruct);
			_requestedScreen = true;
		}
	}

	public override void Destroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.ResetLevel, new QueuedEventManager.OnEvent(OnReset));
	}

	public void OnReset(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		Destroy();
		ClientState.Instance.Game.Clear();
		SceneManager.LoadScene("Menu");
	}
}
