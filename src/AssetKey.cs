/*
 * ScriptableObject asset, created from the Assets menu, holding one Path string.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName="NewAssetKey",menuName="Assets/AssetKey", order=1)]
public class AssetKey : ScriptableObject
{
	public string Path;
}
