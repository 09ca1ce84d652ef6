using Prilalio.Json;
using UnityEngine;

/// <summary>
/// Records the asset bundle variant chosen for each bundle.
/// </summary>
public class PlayerDataParser_AssetBundleVariants
{
	public static void ParseFlags(JSONObject variantList, PlayerData player)
	{
		if (variantList.IsNull || !variantList.IsArray)
		{
			Debug.LogError(string.Format("Failed to parse asset bundle AB test"));
			return;
		}
		for (int i = 0; i < variantList.list.Count; i++)
		{
			JSONObject jSONObject = variantList.list[i];
			// Entries missing bundle or variant are skipped silently.
			if (jSONObject.HasField("bundle") && jSONObject.HasField("variant"))
			{
				player.AddAssetBundleVariant(jSONObject.GetField("bundle").str, jSONObject.GetField("variant").str);
			}
		}
	}
}
