/*
 * Reads and writes a holder's JSON data as a text file under Application.temporaryCachePath, in
 * the directory and file name the holder supplies. Both methods create the directory on demand,
 * return with a warning when the holder or its data is missing, and catch only IOException, which
 * they log. SaveToCache stores the data's Version as a "version" field inside the JSON, and
 * LoadFromCache reads that field back, so the two methods round-trip the version number.
 */
using System;
using System.IO;
using Prilalio.Json;
using UnityEngine;

namespace Prilalio.Cache
{
	public class JsonCacheHelper
	{
		public static void LoadFromCache(CachedJsonDataHolder jsonDataHolder)
		{
			if (jsonDataHolder == null)
			{
				UnityEngine.Debug.LogWarning("JsonCacheHelper::LoadFromCache() - No JSON data holder provided!");
				return;
			}
			CachedJsonData jsonData = jsonDataHolder.GetJsonData();
			if (jsonData == null)
			{
				UnityEngine.Debug.LogWarning("JsonCacheHelper::LoadFromCache() - No cached JSON data found in JSON data holder!");
				return;
			}
			string path = Path.Combine(Application.temporaryCachePath, jsonDataHolder.GetCacheDirectory());
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			string cacheFilename = jsonDataHolder.GetCacheFilename();
			string cacheFilePath = Path.Combine(path, cacheFilename);
			// When no cache file exists, the holder's current data is left untouched.
			if (File.Exists(cacheFilePath))
			{
				// The data is cleared before reading, so if the read fails it stays cleared rather
				// than keeping its earlier content.
				jsonData.Clear();
				try
				{
					string jsonString = File.ReadAllText(cacheFilePath);
					jsonData.JsonData = new JSONObject(jsonString);
					// Version is only updated when the file has a "version" field; otherwise it
					// keeps whatever value it has after Clear.
					if (jsonData.JsonData.HasField("version"))
					{
						jsonData.Version = (int)jsonData.JsonData.GetField("version").n;
					}
					UnityEngine.Debug.Log(string.Format("JsonCacheHelper::LoadFromCache() - Successfully loaded cache file \"{0}\" at version {1}", cacheFilename, jsonData.Version));
				}
				catch (IOException)
				{
					UnityEngine.Debug.LogWarning(string.Format("JsonCacheHelper::LoadFromCache() - Failed to read cache file \"{0}\"", cacheFilePath));
				}
			}
		}

		public static void SaveToCache(CachedJsonDataHolder jsonDataHolder)
		{
			if (jsonDataHolder == null)
			{
				UnityEngine.Debug.LogWarning("JsonCacheHelper::SaveToCache() - No JSON data holder provided!");
				return;
			}
			CachedJsonData jsonData = jsonDataHolder.GetJsonData();
			if (jsonData == null)
			{
				UnityEngine.Debug.LogWarning("JsonCacheHelper::SaveToCache() - No cached JSON data found in JSON data holder!");
				return;
			}
			if (jsonData.JsonData == null)
			{
				UnityEngine.Debug.LogWarning("JsonCacheHelper::SaveToCache() - Trying to cache empty JSON data!");
				return;
			}
			string path = Path.Combine(Application.temporaryCachePath, jsonDataHolder.GetCacheDirectory());
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			string cacheFilename = jsonDataHolder.GetCacheFilename();
			string text = Path.Combine(path, cacheFilename);
			// Any previous file is removed before writing, so a failed write does not leave the
			// older cache in place.
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			try
			{
				using (StreamWriter streamWriter = File.CreateText(text))
				{
					// Adds the version field to the in-memory JSON object itself, not just to the
					// written text.
					jsonData.JsonData.SetField("version", jsonData.Version);
					string value = jsonData.JsonData.ToString();
					streamWriter.Write(value);
					UnityEngine.Debug.Log(string.Format("JsonCacheHelper::SaveToCache() - Successfully saved cache file \"{0}\" at version {1}", cacheFilename, jsonData.Version));
				}
			}
			catch (IOException)
			{
				UnityEngine.Debug.LogWarning(string.Format("JsonCacheHelper::SaveToCache() - Failed to write cache file \"{0}\"", text));
			}
		}
	}
}
