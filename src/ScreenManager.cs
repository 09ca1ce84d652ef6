/*
 * Keeps a navigation stack of screen names and turns screen requests into ShowScreen and
 * RootScreenChanged events. Callers use the static RequestScreen, which only queues a
 * RequestScreen event. The single instance registered in Start handles it in OnRequestScreen,
 * reshapes the stack by traversal type, then announces the screen on top. An empty stack always
 * falls back to StartScreen.
 */
using Prilalio.Events;
using Prilalio;
using System.Collections.Generic;
using UnityEngine;

public class ScreenManager : MonoBehaviour {

    public string StartScreen;

    private Prilalio.Stack<string> _screenStack = new Prilalio.Stack<string>();
    static private ScreenManager _instance;

    public const string ScreenNameString = "Screen";
    public const string TraversalTypeString = "Traversal";

    static public ScreenManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public void Awake()
    {
        // A second ScreenManager destroys itself here, leaving the first one as Instance.
        if (_instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this);
    }
    
    public void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.RequestScreen, OnRequestScreen);
    }

    public void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.RequestScreen, OnRequestScreen);
    }

    public string GetCurrentScreen()
    {
        string currentScreen = null;
        if (!_screenStack.IsEmpty())
        {
            currentScreen = _screenStack.Peek();
        }

        // Reading the current screen can change the stack: when it is empty or its top is null or
        // empty, StartScreen is pushed and returned.
        if (string.IsNullOrEmpty(currentScreen))
        {
            _screenStack.Push(StartScreen);
            currentScreen = _screenStack.Peek();
        }

        return currentScreen;
    }

    public string GetCurrentRoot()
    {
        string rootScreen = _screenStack.PeekRoot();
        return rootScreen;
    }

    public enum Traversal
    {
        Root,       // Go to root (old root discarded)
        Sideways,   // Go to sibling node (old node discarded)
        Down,       // Go to child node or new branch on tree
        Back,        // Go the previous node and popup old node from stack
        PopAllToScreen  //pop all off stack up to a certain screen
    }

    static public void RequestScreen(string screenName, Traversal traversalType = Traversal.Down)
    {
        var args = new Dictionary<string, object>();
        args.Add(ScreenNameString, screenName);
        args.Add(TraversalTypeString, traversalType);

        // The stack is not changed here; it changes only when OnRequestScreen handles the queued
        // event.
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RequestScreen, args);
    }

    public void OnRequestScreen(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
    {
        var origRootScreen = _screenStack.PeekRoot();

        string newScreen = (string)args[ScreenNameString];
        Traversal traversalType = (Traversal)args[TraversalTypeString];

        switch (traversalType)
        {
            case Traversal.Down:
                _screenStack.Push(newScreen);
                break;
            case Traversal.Root:
                _screenStack.Clear();
                _screenStack.Push(newScreen);
                break;
            case Traversal.Sideways:
                if (!_screenStack.IsEmpty())
                    _screenStack.Pop();
                _screenStack.Push(newScreen);
                break;
            case Traversal.Back:
                if (!_screenStack.IsEmpty())
                    _screenStack.Pop();
                break;
            case Traversal.PopAllToScreen:
                // Pops until the named screen is on top, so Home, Shop, Item with Shop gives Home,
                // Shop. If the name is absent, the stack empties and the StartScreen fallback
                // below takes over.
                while (!_screenStack.IsEmpty())
                {
                    if (!_screenStack.Peek().Equals(newScreen))
                    {
                        _screenStack.Pop();
                    }
                    else
                    {
                        break;
                    }
                }
                break;
        }

        // Back on a one-entry stack also empties it, so StartScreen is shown.
        var currentScreen = GetCurrentScreen();

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowScreen, ScreenNameString, currentScreen);

        var rootScreen = _screenStack.PeekRoot();
        // RootScreenChanged is queued only when the root reported by PeekRoot differs from the one
        // before this request, or when there was none before.
        if (origRootScreen == null || !origRootScreen.Equals(rootScreen))
        {
            QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.RootScreenChanged, ScreenNameString, rootScreen);
        }
    }
}
