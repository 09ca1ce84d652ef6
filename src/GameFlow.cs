/*
 * Runs the game as a sequence of states, keeping one StateObject alive at a time. Other code asks
 * for a state by queuing a RequestFlowState event, and the handler only records the wanted state
 * and its optional data. The switch happens on the next Update, which destroys the current object,
 * creates the new one, initializes it with that data and then updates it every frame. _nextState
 * starts at Loading and _currentState at Count, so the first Update always enters Loading.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Prilalio.Events;
using Debug = UnityEngine.Debug;

public class GameFlow
{
	public enum State
	{
		Loading = 0,
		PlayerDeployment,
		InGame,
		WaitForLevelComplete,
		LevelComplete,

		Count
	}
	private State _nextState;
	private object _nextStateData;
	private State _currentState = State.Count;
	StateObject _currentStateObject = null;

	public GameFlow()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestFlowState, new QueuedEventManager.OnEvent(OnRequestFlowState));
	}

	public void Clear()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestFlowState, new QueuedEventManager.OnEvent(OnRequestFlowState));
		DestroyState(ref _currentStateObject);
	}

	private void SetNextState(State state)
	{
		_nextState = state;
	}

	public void Update()
	{
		if (_currentState != _nextState)
		{
			SetState(_nextState, _nextStateData);
			// Data is used by one transition only, so a later request without data passes null.
			_nextStateData = null;
		}

		if (_currentStateObject != null)
		{
			_currentStateObject.Update();
		}
	}

	private void SetState(State state, object data)
	{
		DestroyState(ref _currentStateObject);

		_currentState = _nextState;
		
		_currentStateObject = CreateState(_currentState);
		
		if (_currentStateObject != null)
		{
			_currentStateObject.Initialize(data);
		}
	}

	private StateObject CreateState(State state)
	{
		StateObject stateObject = null;
		switch (state)
		{
			case State.Loading:
				stateObject = new StateObjectLoading();
				break;

			case State.PlayerDeployment:
				stateObject = new StateObjectPlayerDeployment();
				break;

			case State.InGame:
				stateObject = new StateObjectInGame();
				break;

			case State.WaitForLevelComplete:
				stateObject = new StateObjectWaitForLevelComplete();
				break;

			case State.LevelComplete:
				stateObject = new StateObjectLevelComplete();
				break;
		}

		return stateObject;
	}

	private void DestroyState(ref StateObject stateObject)
	{
		if (stateObject != null)
		{
			stateObject.Destroy();
			stateObject = null;
		}
	}

	private void OnRequestFlowState(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// The state key is required: a missing key throws, and a value that is not a State fails
		// the cast. Data is optional and defaults to null. Requests arriving between two Updates
		// overwrite each other, so the last one wins.
		_nextState = (State)args["state"];

		object data = null;
		args.TryGetValue("data", out data);
		_nextStateData = data;
	}
}
