/*
 * Maps string keys from data to visual assets and enum values used by entity visualisation: VFX
 * prefabs with a placeholder fallback, icon keys, contextual entities and tank locators.
 */
using Prilalio;
using UnityEngine;

public class EntityVisualizationHelpers
{
    public const string ENTITY_ICON_PREFIX = "ICON";
    public const string VFX_PLACEHOLDER_KEY = "VFX_PLACEHOLDER";

    public static VFXBase LoadVFXOrPlaceholder(string key)
    {
        // When this lookup yields null, the placeholder key is tried; the result can still be null
        // if neither prefab exists.
        VFXBase vfx = AssetLoader.Instance.GetPrefabByKey<VFXBase>(key);

        if (vfx == null)
        {
            vfx = AssetLoader.Instance.GetPrefabByKey<VFXBase>(VFX_PLACEHOLDER_KEY);
        }

        return vfx;
    }

    public static string GetIconKeyFromEntityKey(string key)
    {
        // For example the key TANK gives ICON_TANK.
        return $"{ENTITY_ICON_PREFIX}_{key}";
    }

    public static EntityVisualization.ContextualEntity GetContextualEntityFromString(string s)
    {
        switch (s)
        {
            // Any unrecognised string, including null, falls to default and maps to Attacker.
            default:
            case "ATTACKER":
                return EntityVisualization.ContextualEntity.Attacker;
            case "TARGET":
                return EntityVisualization.ContextualEntity.Target;
            case "GROUND":
                return EntityVisualization.ContextualEntity.Ground;
            case "UI":
                return EntityVisualization.ContextualEntity.UIOverlay;
        }
    }

    public static Tank.Locator GetLocatorFromString(string s)
    {
        switch (s)
        {
            case "BASE":
                return Tank.Locator.Base;
            case "CENTER":
                return Tank.Locator.Center;
            case "TOP":
                return Tank.Locator.Top;
            case "RAYCAST":
                return Tank.Locator.RayCast;
        }

        if (s.StartsWith("GUN"))
        {
            string digit = s.Replace("GUN", string.Empty);
            int i = -1;
            if (int.TryParse(digit, out i))
            {
                // Offsets from Gun0, so GUN2 gives the value two past Gun0; this relies on the gun
                // locators being consecutive enum values.
                return Tank.Locator.Gun0 + i;
            }
        }
        // Unknown names and GUN followed by a non-numeric suffix fall back to Base.
        return Tank.Locator.Base;
    }
}
