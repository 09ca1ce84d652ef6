/*
 * A button base that, on click, first runs any registered callbacks with their stored argument
 * dictionaries. It then asks ScreenManager for ScreenName using TraversalType. Subclasses register
 * callbacks by method name through AddDelegate and reset them with ClearBase.
 */
using UnityEngine;

public class NavigationButton : MonoBehaviour
{
    public string ScreenName;
    public ScreenManager.Traversal TraversalType;

    private delegate void OnClickDelegate(System.Collections.Generic.Dictionary<string, object> args);

    private struct DelegateDesc
    {
        public OnClickDelegate DelegateFunction;
        public System.Collections.Generic.Dictionary<string, object> Args;
    }

    private System.Collections.Generic.List<DelegateDesc> _delegates = new System.Collections.Generic.List<DelegateDesc>();

    public void OnClick()
    {
        // Callbacks run in the order they were added, and all of them run before the screen
        // request.
        foreach (DelegateDesc desc in _delegates)
        {
            desc.DelegateFunction(desc.Args);
        }

        ScreenManager.RequestScreen(ScreenName, TraversalType);
    }

    protected void AddDelegate(string method)
    {
        try
        {
            // CreateDelegate binds a method of this instance by name. The method must match
            // OnClickDelegate, returning void and taking one Dictionary<string, object>. Otherwise
            // ArgumentException is logged and nothing is added. This overload stores null Args.
            DelegateDesc desc = new DelegateDesc() { DelegateFunction = (OnClickDelegate)System.Delegate.CreateDelegate(typeof(OnClickDelegate), this, method), Args = null };
            _delegates.Add(desc);
        }
        catch (System.ArgumentException ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    protected void AddDelegate(string method, System.Collections.Generic.Dictionary<string, object> args)
    {
        try
        {
            DelegateDesc desc = new DelegateDesc() { DelegateFunction = (OnClickDelegate)System.Delegate.CreateDelegate(typeof(OnClickDelegate), this, method), Args = args };
            _delegates.Add(desc);
        }
        catch (System.ArgumentException ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    protected void ClearBase()
    {
        // Resets the target to the placeholder name and drops every registered callback.
        ScreenName = "???";
        _delegates.Clear();
    }
}
