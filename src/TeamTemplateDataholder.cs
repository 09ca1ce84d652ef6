/*
 * Reads a team template's key, name and list of entity keys straight from the JSON without the
 * parser helper, so missing fields are skipped silently and leave earlier values in place.
 */
using System.Collections.Generic;
using UnityEngine;
using Prilalio.Json;

public class TeamTemplateData
{
  public string Key;
  public string Name;
  public List<string> EntityKeys = new List<string>();
}

public class TeamTemplateDataholder : ContentDataHolder<TeamTemplateData>
{
  protected override void SetDataTypeIdentifier(out string identifier)
  {
    identifier = "teamTemplates";
  }

  protected override void ParseData(TeamTemplateData data, JSONObject jsonObject)
  {
    if(jsonObject.HasField("key"))
    {
      data.Key = jsonObject.GetField("key").str;
    }
    
    if(jsonObject.HasField("name"))
    {
      data.Name = jsonObject.GetField("name").str;
    }

    if(jsonObject.HasField("entities"))
    {
      // The list is cleared only when entities exists, then refilled with each element's string
      // value in order.
      data.EntityKeys.Clear();
      JSONObject entityKeysObj =  jsonObject.GetField("entities");

      if(entityKeysObj.IsArray)
      {
        foreach(JSONObject key in entityKeysObj.list)
        {
          data.EntityKeys.Add(key.str);
        }
      }
    }
  }
}
