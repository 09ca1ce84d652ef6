/*
 * Base for states that subclasses must initialize with untyped data and destroy.
 */
using UnityEngine;

public abstract class StateObject {
    public abstract void Initialize(object data);
    public abstract void Destroy();
    /// <summary>
    /// Empty by default, so overriding is optional.
    /// </summary>
    public virtual void Update() {
    }
}
