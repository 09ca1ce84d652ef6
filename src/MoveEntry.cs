/*
 * A move-action button. OnClick queues a SelectAction event carrying the Move type and the stored
 * entity id. Each MoveEntry listens to that same event and shows its outline and shine only while
 * the selected action is Move.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Simulation;
using UnityEngine;

public class MoveEntry : MonoBehaviour
{
    public GameObject SelectedOutline;
    public GameObject SelectedShine;

    string _entityId;

    void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
    }

    void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SelectAction, OnSelectAction);
    }

    private void OnSelectAction(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Unless both highlight objects are assigned, the event is ignored.
        if (SelectedOutline != null && SelectedShine != null)
        {
            // A SelectAction without an "actionType" key turns the highlight off.
            if (args.ContainsKey("actionType"))
            {
                // The entity id in the event is not checked, so every entry lights up on any Move
                // selection, including one queued by another entry.
                Action.Type actionType = (Action.Type)args["actionType"];

                if (actionType == Action.Type.Move)
                {
                    SelectedOutline.SetActive(true);
                    SelectedShine.SetActive(true);
                }
                else
                {
                    SelectedOutline.SetActive(false);
                    SelectedShine.SetActive(false);
                }
            }
            else
            {
                SelectedOutline.SetActive(false);
                SelectedShine.SetActive(false);
            }
        }
    }

    public void SetEntityId(string entityId)
    {
        // Setting the id also resets both highlights, each checked for null on its own.
        _entityId = entityId;

        if (SelectedOutline != null)
        {
            SelectedOutline.SetActive(false);
        }
        if (SelectedShine != null)
        {
            SelectedShine.SetActive(false);
        }
    }

    public void OnClick()
    {
        Dictionary<string, object> args = new Dictionary<string, object>();

        args["actionType"] = Action.Type.Move;
        args["entityId"] = _entityId;

        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SelectAction, args);
    }
}
