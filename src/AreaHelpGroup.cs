/*
 * Shows a localized help line and its background while a deployment tile or AoE skill tiles are
 * highlighted, and hides both on the matching disable events. The zone of the highlighted cell,
 * seen from the player side, picks which text id to show. Text appears only when the highlight
 * type is Movement. Both objects start hidden in Start.
 */
using UnityEngine;
using Prilalio.Events;
using Prilalio.Localization;
using Simulation;
using System.Collections.Generic;
using UnityEngine.UI;

public class AreaHelpGroup : MonoBehaviour
{
    public LocalizedText Text;
    public Image Background;

    /// <summary>
    /// Localized text ids: one for the positional advantage zones and one for the support zones.
    /// </summary>
    private const int _posAdvTextId = 140;
    private const int _buffTextId = 141;

    private void Start()
    {
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, ShowAreaHelpText);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.HighlightAoESkillTiles, ShowAreaHelpText);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DisableHighlightDeploymentTile, HideAreaHelpText);
        QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles, HideAreaHelpText);

        if (Text != null)
        {
            Text.gameObject.SetActive(false);
        }

        if (Background != null)
        {
            Background.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HighlightDeploymentTile, ShowAreaHelpText);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.HighlightAoESkillTiles, ShowAreaHelpText);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DisableHighlightDeploymentTile, HideAreaHelpText);
        QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.DisableHighlightAoESkillTiles, HideAreaHelpText);
    }

    private void ShowAreaHelpText(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        Zone helpZone = Zone.None;
        // Defaults to Movement, so events that carry no "skillType" entry show the help text.
        GridVisualization.HighlightType skillType = GridVisualization.HighlightType.Movement;

        // A single "gridPos" takes precedence over "gridPositions"; if neither key is present the
        // zone stays None and the text id becomes −1.
        if (args.ContainsKey("gridPos"))
        {
            Pos2d gridPos = (Pos2d)args["gridPos"];
            helpZone = GridHelpers.GetZoneFromPosition(ClientState.Instance.Game, Team.Player, gridPos);
        }
        else if (args.ContainsKey("gridPositions"))
        {
            List<Pos2d> gridPositions = (List<Pos2d>)args["gridPositions"];
            // Only the first position decides the zone; an empty list throws.
            helpZone = GridHelpers.GetZoneFromPosition(ClientState.Instance.Game, Team.Player, gridPositions[0]);
        }

        if (args.ContainsKey("skillType"))
        {
            skillType = (GridVisualization.HighlightType)args["skillType"];
        }

        // Other highlight types leave the text and background exactly as they were.
        if (Text != null && skillType == GridVisualization.HighlightType.Movement)
        {
            switch (helpZone)
            {
                case Zone.Artillery:
                case Zone.Front:
                case Zone.FlankRight:
                case Zone.FlankLeft:
                    Text.UniqueId = _posAdvTextId;
                    break;
                case Zone.SupportRight:
                case Zone.SupportLeft:
                    Text.UniqueId = _buffTextId;
                    break;
                default:
                    // Zones with no help text still activate the text object, with id −1.
                    Text.UniqueId = -1;
                    break;
            }
            Text.gameObject.SetActive(true);

            if (Background != null)
            {
                Background.gameObject.SetActive(true);
            }
        }
    }

    private void HideAreaHelpText(QueuedEventManager.QueuedEventType eventType, Dictionary<string, object> args)
    {
        // Both disable events hide the text, whatever event showed it.
        if (Text != null)
        {
            Text.gameObject.SetActive(false);
        }

        if (Background != null)
        {
            Background.gameObject.SetActive(false);
        }
    }
}
