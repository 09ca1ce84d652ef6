/*
 * Shows a popup of links to legal documents. Populate reads an optional callback and document list
 * from the args dictionary, destroys links from an earlier call and spawns one Hyperlink per
 * document, titled by a localized text id or by a plain string. OnAcceptLegal runs the callback
 * and then queues a ClosePopup event, and AllowsManualClose returns false.
 */
using Prilalio.Events;
using static PRILALIO.SDK.Legal;
using static PRILALIO.SDK.Legal.Result;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PopupLegal : Popup
{
    public const string CallbackString = "callback";
    public const string LegalDocumentsString = "legalDocuments";

    public GameObject HyperlinkContainer;
    public Hyperlink HyperlinkPrefab;
    public bool LocalizeTitles = false;

    private Action _callback;
    private List<Document> _legalDocuments;

    private List<GameObject> _instances = new List<GameObject>();

    public override void Populate(Dictionary<string, object> args)
    {
        Clear();

        if (args.ContainsKey(CallbackString))
        {
            // The as cast yields null when the value is not an Action, so a value of the wrong
            // type just means no callback.
            _callback = args[CallbackString] as Action;
        }

        if (args.ContainsKey(LegalDocumentsString))
        {
            // A direct cast, so a value of another type throws InvalidCastException; a missing key
            // keeps the list from the previous call.
            _legalDocuments = (List<Document>)args[LegalDocumentsString];
        }
        InternalPopulate();
    }

    private void InternalPopulate()
    {
        if ((_legalDocuments != null) && (HyperlinkPrefab != null))
        {
            foreach (Document document in _legalDocuments)
            {
                Hyperlink logicInstance = Instantiate(HyperlinkPrefab, HyperlinkContainer.transform);
                if (logicInstance != null)
                {
                    _instances.Add(logicInstance.gameObject);
                    int title = GetTitle(document);
                    // The title is localized only when the type has an id and LocalizeTitles is
                    // on; otherwise the plain title is used and the object's name gets an "
                    // Unlocalized" suffix.
                    if ((title != -1) && (LocalizeTitles))
                    {
                        logicInstance.SetUrlAndDisplayTextId(document.URL, title);
                    }
                    else
                    {
                        logicInstance.SetUrlAndDisplayText(document.URL, GetStringTitle(document));
                        logicInstance.name += " Unlocalized";
                    }
                }
            }
        }
    }

    private void Clear()
    {
        foreach (GameObject obj in _instances)
        {
            Destroy(obj);
        }
        _instances.Clear();
    }

    public override bool AllowsManualClose()
    {
        return false;
    }

    public void OnAcceptLegal()
    {
        if (_callback != null)
        {
            // The callback runs before the close event is queued.
            _callback();
        }
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ClosePopup, "SystemClose", true);
    }

    private int GetTitle(Document document)
    {
        switch (document.Type)
        {
            case DocumentType.Privacy:
                return 157;
            case DocumentType.TermsOfUse:
                return 158;
            case DocumentType.Notice:
                return 159;
            default:
                // Other document types get -1, which forces the plain-string title.
                return -1;
        }
    }

    private string GetStringTitle(Document document)
    {
        switch (document.Type)
        {
            case DocumentType.Privacy:
                return "Privacy Policy";
            case DocumentType.TermsOfUse:
                return "Terms Of Use";
            case DocumentType.Notice:
                return "Notice";
            default:
                // For other types, the document's own Title is used.
                return document.Title;
        }
    }
}
