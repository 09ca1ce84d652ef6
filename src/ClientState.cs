/*
 * Provides one lazily created ClientState through Instance, which in turn lazily creates and holds
 * a single GameState, so both are built on first access and reused after that.
 */
using Simulation;

public class ClientState
{
	// =======================================================================
	// Singleton Definition
	// =======================================================================
	private static ClientState _instance;

	public static ClientState Instance
	{
		get
		{


			if (_instance == null)
			{
				_instance = new ClientState();

			}

			return _instance;
		}
	}

	// =======================================================================
	GameState _game;
	public GameState Game
	{
		get
		{
			if (_game == null)
			{
				_game = new GameState();
			}
			return _game;
		}
	}
}
