/*
 * Unity component that creates a GameFlow on Start, advances it every frame, and clears it when
 * destroyed.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Prilalio.Events;

public class GameLogic : MonoBehaviour
{	
	private GameFlow _gameFlow;

	void Start()
	{
		_gameFlow = new GameFlow();
	}

	public void OnDestroy()
	{
		_gameFlow.Clear();
		_gameFlow = null;
	}

	void Update()
	{
		if (_gameFlow != null)
		{
			_gameFlow.Update();
		}
	}
}
