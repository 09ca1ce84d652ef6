// Scene part for the collection screen's power-up panel, nested as its prefab would be.
using UnityEngine;

public static partial class Scenes
{
	// The panel is the content of the info panel's PowerUp tab; each of its states shows one sub-panel with its parts.
	static CharacterCollectionPowerUpPanel CollectionPowerUpPanel(CharacterCollectionInfoPanel info)
	{
		// TabContent must already hold an entry at the PowerUp index, because the panel is placed
		// under that tab page.
		var panel = Make.Go<CharacterCollectionPowerUpPanel>("PowerUpPanel", info.TabContent[(int)CharacterCollectionInfoPanel.Tab.PowerUp].transform);
		panel.PowerUpMaterialPanel = Make.Go("PowerUpMaterialPanel", panel.transform);
		panel.PowerUpMaterialList = Make.Go("PowerUpMaterialList", panel.PowerUpMaterialPanel.transform);
		var material = Make.Prefab<CharacterCollectionMaterialUnitEntry>("MaterialUnit");
		material.UnitIconPrefab = UnitIcon().gameObject;
		panel.MaterialUnitEntryPrefab = Filled(material.gameObject);
		// The slot count is the length of the array the panel already holds; each slot gets its
		// own empty prefab and unit icon prefab.
		panel.PowerUpSlot = Children<CharacterCollectionScreenSelectedUnitEntry>(panel.PowerUpMaterialPanel.transform, "PowerUpSlot", panel.PowerUpSlot.Length);
		foreach (var slot in panel.PowerUpSlot)
		{
			slot.EmptyPrefab = Make.Prefab("Empty");
			slot.UnitIconPrefab = UnitIcon().gameObject;
		}
		panel.PowerUpButton = Make.Button("PowerUpButton", panel.PowerUpMaterialPanel.transform, panel, "OnClickPowerUp").GetComponent<UnityEngine.UI.Button>();
		panel.EvolveButton = Make.Button("EvolveButton", panel.PowerUpMaterialPanel.transform, panel, "OnClickEvolve").GetComponent<UnityEngine.UI.Button>();
		panel.PowerUpResultPanel = Make.Go("PowerUpResultPanel", panel.transform);
		Label("Text", Make.Button("OkButton", panel.PowerUpResultPanel.transform, panel, "OnClickOk").transform, "OK");
		panel.PreviewPowerUpPanel = Make.Go("PreviewPowerUpPanel", panel.transform);
		panel.PreviewPowerUpComparisonPanel = Make.Go("PreviewPowerUpComparisonPanel", panel.PreviewPowerUpPanel.transform);
		Filled(panel);
		// Direct children whose names start with "PowerUpResult" or "PreviewPowerUp" move into the
		// result panel or the comparison panel. The loop runs from the last child down because
		// SetParent removes a child from panel.transform and shifts the indices after it. The two
		// panels are skipped because their own names match the prefixes, and the comparison panel
		// is never visited because it is not a direct child.
		for (int i = panel.transform.childCount - 1; i >= 0; i--)
		{
			Transform part = panel.transform.GetChild(i);
			if (part.name.StartsWith("PowerUpResult") && part.gameObject != panel.PowerUpResultPanel)
			{
				// Passing false keeps each moved part's local position, rotation and scale rather
				// than its world placement.
				part.SetParent(panel.PowerUpResultPanel.transform, false);
			}
			else if (part.name.StartsWith("PreviewPowerUp") && part.gameObject != panel.PreviewPowerUpPanel)
			{
				part.SetParent(panel.PreviewPowerUpComparisonPanel.transform, false);
			}
		}
		Listen(panel, PlayerData.DataTypeFlag.Entity);
		return panel;
	}
}
