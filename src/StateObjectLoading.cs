/*
 * Drives loading as a chain of polled steps: the first Update runs the level loader. Once the
 * shared game reports Initialized, it queues one request for visuals and one for the level
 * backdrop. The TanksLoaded and LevelBackdropLoaded events mark those steps done, and when all
 * three steps are done it requests the PlayerDeployment flow state. Initialize shows the loading
 * UI and Destroy queues RemoveLoadingScreen, so the overlay fades only when the flow leaves this
 * state.
 */
using Prilalio.Events;

public class StateObjectLoading : StateObject
{
	private bool _gameStateInitializationRequested;
	private bool _gameStateInitializationDone;
	private bool _tankLoadingRequested;
	private bool _tankLoadingDone;
	private bool _levelLoadingRequested;
	private bool _levelLoadingDone;

	public override void Initialize(object data)
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.TanksLoaded, new QueuedEventManager.OnEvent(OnTanksLoaded));
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.LevelBackdropLoaded, new QueuedEventManager.OnEvent(OnLevelBackdropLoaded));
		ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.RequestUIState, "state", GameFlow.State.Loading);
	}

	public override void Destroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.TanksLoaded, new QueuedEventManager.OnEvent(OnTanksLoaded));
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.LevelBackdropLoaded, new QueuedEventManager.OnEvent(OnLevelBackdropLoaded));
		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RemoveLoadingScreen);
	}

	public override void Update()
	{
		if (!_gameStateInitializationRequested)
		{
			GetLevelLoader().Load();
			_gameStateInitializationRequested = true;
		}

		// Initialized is polled every frame, so a loader may finish over several frames.
		if (ClientState.Instance.Game.Initialized)
		{
			_gameStateInitializationDone = true;
		}

		if (!_tankLoadingRequested && _gameStateInitializationDone)
		{
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestVisuals);
			_tankLoadingRequested = true;
		}

		if (!_levelLoadingRequested && _gameStateInitializationDone)
		{
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestLoadLevelBackdrop);
			_levelLoadingRequested = true;
		}

		// The request is queued on every Update while loading is done, until GameFlow switches
		// state and destroys this object.
		if (IsLoadingDone())
		{
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestFlowState, "state", GameFlow.State.PlayerDeployment);
		}
	}

	private bool IsLoadingDone()
	{
		return _gameStateInitializationDone && _tankLoadingDone && _levelLoadingDone;
	}

	private void OnTanksLoaded(QueuedEventManager.QueuedEventType type, System.Collections.Generic.Dictionary<string, object> args)
	{
		_tankLoadingDone = true;
	}

	private void OnLevelBackdropLoaded(QueuedEventManager.QueuedEventType type, System.Collections.Generic.Dictionary<string, object> args)
	{
		_levelLoadingDone = true;
	}

	public LevelLoader GetLevelLoader()
	{
		return new dummyLevelLoader();
	}
}
