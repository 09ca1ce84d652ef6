/*
 * Holds inspector-filled tables that map string keys or enum values to sprites, textures, prefabs
 * and VFX, and serves them through one persistent instance reached via Instance. Each lookup scans
 * its array from the start and returns the first matching entry, or null when the array is null or
 * nothing matches. GetMuzzleFlashPrefab, GetVFXPrefab and GetEntityPrefab also skip entries with
 * no prefab assigned. GetEntityPrefab falls back to DefaultTankModel and logs a warning. Instance
 * is set only in Awake, so reading it earlier gives null.
 */
using System;
using UnityEngine;

public class LegacyResourceManager : MonoBehaviour
{
    /// <summary>
    /// This is a struct, so each array slot holds its own key and sprite copy. Tables of this type
    /// are matched on Key with an ordinal, case-sensitive string comparison.
    /// </summary>
    [Serializable]
    public struct IconMappingDesc
    {
        // Unique key (For example "ICON_TANK_HORNET")
        public string Key;
        public Sprite Sprite;
    }

    /// <summary>
    /// GetEntityPrefab reads only Key and Prefab from these entries; PrefabName is not consulted in
    /// this class.
    /// </summary>
    [Serializable]
    public class TankMappingDesc
    {
        //public PlayerData key for this tank prefab
        public string Key;

        // filename of the tank prefab
        public string PrefabName;

        // Loaded prefab (cached) for convenience
        public GameObject Prefab;
    }
   
    /// <summary>
    /// The enum-keyed descriptors below are matched with == on their enum field, and the first
    /// matching entry wins.
    /// </summary>
    [Serializable]
    public class BuffIconMappingDesc
    {
        public Simulation.Buff Type;
        public Sprite Icon;
    }

    [Serializable]
    public class BuffNotificationMappingDesc
    {
        public Simulation.Buff Type;
        public GameObject Prefab;
    }

    [Serializable]
    public class MuzzleFlashVFXMappingDesc
    {
        public Tank.MuzzleFlashType Type;
        public GameObject Prefab;
    }

    [Serializable]
    public class FactionSpriteMappingDesc
    {
        public Simulation.Faction Faction;
        public Sprite Sprite;
    }

    [Serializable]
    public class ElementGradientMappingDesc
    {
        public Simulation.Element Element;
        public Texture2D Texture;
    }

    [Serializable]
    public class VFXMappingDesc
    {
        public string Key;
        public VFXBase Prefab;
    }

    // Public fields
    public IconMappingDesc[] ScrollIconMapping;
    /// <summary>
    /// Keys here carry the ICON_ prefix that GetTankSprite adds to the tank key before searching.
    /// </summary>
    public IconMappingDesc[] TankIconMapping;
    public string SkillIconAssetBundleName;
    public IconMappingDesc[] SkillIconMapping;
    public IconMappingDesc[] FeatureImageMapping;
    public IconMappingDesc[] ButtonIconMapping;
    public IconMappingDesc[] CampaignCoverMapping;
	public BuffIconMappingDesc[] BuffIconMapping;
    public BuffNotificationMappingDesc[] BuffNotificationMapping;
    public IconMappingDesc[] StatIconMapping;
	public FactionSpriteMappingDesc[] FactionBGFlagMapping;
	public ElementGradientMappingDesc[] ElementGradientMapping;
    /// <summary>
    /// GetEntityPrefab returns this when no TankModels entry matches. If it is also unassigned, the
    /// caller gets null.
    /// </summary>
    public GameObject DefaultTankModel;
    public string TankAssetBundleName;
    public TankMappingDesc[] TankModels;
    public MuzzleFlashVFXMappingDesc[] MuzzleFlashes;
    public VFXMappingDesc[] VFXMapping;

    // Singleton instance
    private static LegacyResourceManager _instance;

    // Accessors
    public static LegacyResourceManager Instance { get { return _instance; } }

    // Called when script has been added to gameObject
    public void Awake()
    {
        // A second manager destroys only its own component, immediately, and returns before
        // touching _instance. The first one to wake therefore stays the singleton.
        if (_instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        _instance = this;
        // Keeps the singleton across scene loads, so later scenes reuse the tables set on the
        // first instance.
        DontDestroyOnLoad(this);
    }

    public Sprite GetScrollSprite(string scrollKey)
    {
        if (ScrollIconMapping != null)
        {
            for (int i = 0; i < ScrollIconMapping.Length; i++)
            {
                // The first match wins, so a duplicate key shadows any later entry. A null
                // scrollKey never matches and yields null.
                if (ScrollIconMapping[i].Key.Equals(scrollKey))
                {
                    return ScrollIconMapping[i].Sprite;
                }
            }
        }
        
        return null;
    }

    public Sprite GetSkillSprite(string skillKey)
    {
        if (SkillIconMapping != null)
        {
            for (int i = 0; i < SkillIconMapping.Length; i++)
            {
                if (SkillIconMapping[i].Key.Equals(skillKey))
                {
                    return SkillIconMapping[i].Sprite;
                }
            }
        }

        return null;
    }

    // ONLY used for the UI, not for tankID , use map to find stuff to load in prefabs
    public Sprite GetTankSprite(string tankKey)
    {
        // For example, tankKey "TANK_HORNET" is looked up as "ICON_TANK_HORNET".
        string keyToUse = "ICON_" + tankKey;
        if (TankIconMapping != null)
        {
            for (int i = 0; i < TankIconMapping.Length; i++)
            {
                if (TankIconMapping[i].Key.Equals(keyToUse))
                {
                    return TankIconMapping[i].Sprite;
                }
            }
        }

        return null;
    }

    public Sprite GetFeatureSprite(string featureKey)
    {
        if (FeatureImageMapping != null)
        {
            for (int i = 0; i < FeatureImageMapping.Length; i++)
            {
                if (FeatureImageMapping[i].Key.Equals(featureKey))
                {
                    return FeatureImageMapping[i].Sprite;
                }
            }
        }

        return null;
    }

	public Sprite GetBuffIcon(Simulation.Buff type)
    {
		if(BuffIconMapping != null)
        {
			for(int i = 0; i < BuffIconMapping.Length; i++)
            {
				if(BuffIconMapping[i].Type == type)
                {
					return BuffIconMapping[i].Icon;
				}
			}
		}

		return null;
	}

    public GameObject GetBuffNotificationPrefab(Simulation.Buff type)
    {
        if (BuffNotificationMapping != null)
        {
            for (int i = 0; i < BuffNotificationMapping.Length; i++)
            {
                if (BuffNotificationMapping[i].Type == type)
                {
                    return BuffNotificationMapping[i].Prefab;
                }
            }
        }

        return null;
    }

    public Sprite GetStatIcon(string statIconKey)
	{
		if(StatIconMapping != null)
        {
			for(int i = 0; i < StatIconMapping.Length; i++)
            {
				if(StatIconMapping[i].Key.Equals(statIconKey))
                {
					return StatIconMapping[i].Sprite;
				}
			}
		}

		return null;
	}

	public Sprite GetFactionBackgroundFlag(Simulation.Faction faction)
	{
		if(FactionBGFlagMapping != null)
		{
			for(int i = 0; i < FactionBGFlagMapping.Length; i++)
			{
				if(FactionBGFlagMapping[i].Faction == faction)
				{
					return FactionBGFlagMapping[i].Sprite;
				}
			}
		}

		return null;
	}

	public Texture GetElementGradient(Simulation.Element element)
	{
		if (ElementGradientMapping != null)
		{
			for(int i = 0; i < ElementGradientMapping.Length; i++)
			{
				if(ElementGradientMapping[i].Element == element)
				{
					return ElementGradientMapping[i].Texture;
				}
			}
		}

		return null;
	}

    public Sprite GetButtonIcon(string iconKey)
    {
        if (ButtonIconMapping != null)
        {
            for (int i = 0; i < ButtonIconMapping.Length; i++)
            {
                // String == compares contents ordinally, the same match rule as the Equals calls
                // in the other key lookups.
                if (ButtonIconMapping[i].Key == iconKey)
                {
                    return ButtonIconMapping[i].Sprite;
                }
            }
        }

        return null;
    }

    public Sprite GetCampaignImage(string iconKey)
    {
        if (CampaignCoverMapping != null)
        {
            for (int i = 0; i < CampaignCoverMapping.Length; i++)
            {
                if (CampaignCoverMapping[i].Key == iconKey)
                {
                    return CampaignCoverMapping[i].Sprite;
                }
            }
        }

        return null;
    }

    // Entities
    public GameObject GetMuzzleFlashPrefab(Tank.MuzzleFlashType type)
    {
        GameObject prefab = null;

        if (MuzzleFlashes != null)
        {
            for (int i = 0; i < MuzzleFlashes.Length; i++)
            {
                // An entry of the right type but with no prefab is skipped rather than returned,
                // so a later entry of the same type can still supply one.
                if (MuzzleFlashes[i].Type == type && MuzzleFlashes[i].Prefab != null)
                {
                    prefab = MuzzleFlashes[i].Prefab;
                    break;
                }
            }
        }

        return prefab;
    }

    public VFXBase GetVFXPrefab(string key)
    {
        VFXBase prefab = null;

        if (VFXMapping != null)
        {
            for (int i = 0; i < VFXMapping.Length; i++)
            {
                // Uses the same skip rule as the muzzle flash lookup: a key match with no prefab
                // keeps the scan going.
                if (VFXMapping[i].Key.Equals(key) && VFXMapping[i].Prefab != null)
                {
                    prefab = VFXMapping[i].Prefab;
                    break;
                }
            }
        }

        return prefab;
    }

    public GameObject GetEntityPrefab(string key)
    {
        GameObject prefab = null;

        if (TankModels != null)
        {
            for (int i = 0; i < TankModels.Length; i++)
            {
                // If no entry with a prefab matches, the loop ends with prefab still null, which
                // triggers the fallback below.
                if (TankModels[i].Key.Equals(key) && TankModels[i].Prefab != null)
                {
                    prefab = TankModels[i].Prefab;
                    break;
                }
            }
        }

        // An unknown key, a null key or only prefab-less matches all end here. The warning names
        // the key, and DefaultTankModel is returned instead.
        if (prefab == null)
        {
            Debug.LogWarning(string.Format("Failed to find prefab for entity type: {0}", key));
            prefab = DefaultTankModel;
        }

        return prefab;
    }
}
