/*
 * Plain data record for a menu button, with no parsing logic of its own.
 */
using Prilalio.Json;
using UnityEngine;

public class MenuButtonData
{
    public string Key;
    public int LocalizedTextUID;
    public string Target;
    public string IconKey;
	public bool previewOnly;
}
