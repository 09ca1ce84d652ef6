/*
 * Registers asset bundle variant pairs on a PlayerData from a JSON array. A null or non-array
 * value logs an error and adds nothing. Elements lacking "bundle" or "variant" are skipped.
 */
using Prilalio.Json;
using UnityEngine;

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
			JSONObject variantJson = variantList.list[i];
			if (variantJson.HasField("bundle") && variantJson.HasField("variant"))
			{
				player.AddAssetBundleVariant(variantJson.GetField("bundle").str, variantJson.GetField("variant").str);
			}
		}
	}
}
