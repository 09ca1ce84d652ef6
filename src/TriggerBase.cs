/*
 * Runs a subclass's Trigger from each Unity lifecycle callback whose flag is set in Conditions,
 * and from OnCallback for outside hookups. Flags combine, so with OnAwake and OnEnable both set,
 * Trigger runs twice when the object starts enabled.
 */
using UnityEngine;

public abstract class TriggerBase : MonoBehaviour
{
    [HideInInspector]
    public TriggerCondition Conditions;

    private void Awake()
    {
        if ((Conditions & TriggerCondition.OnAwake) != 0)
            Trigger();
    }

    private void Start()
    {
        if ((Conditions & TriggerCondition.OnStart) != 0)
            Trigger();
    }

    private void OnEnable()
    {
        if ((Conditions & TriggerCondition.OnEnable) != 0)
            Trigger();
    }

    private void OnDisable()
    {
        if ((Conditions & TriggerCondition.OnDisable) != 0)
            Trigger();
    }

    private void OnDestroy()
    {
        if ((Conditions & TriggerCondition.OnDestroy) != 0)
            Trigger();
    }

    public void OnCallback()
    {
        if ((Conditions & TriggerCondition.OnCallback) != 0)
            Trigger();
    }
	
	protected abstract void Trigger();
}
