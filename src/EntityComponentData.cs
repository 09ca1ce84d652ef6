/*
 * Builds component data from a string key through a factory that picks the subclass, has it parse
 * its own JSON, and then stamps the key onto it.
 */
using Prilalio.Json;

public class EntityComponentData
{
    public string key;

    public EntityComponentData() { }
    public virtual void Parse(JSONObject json) { }

    /// <summary>
    /// Only "EXAMPLE" is known; any other key returns null and its JSON is not read. The key is set
    /// after Parse, so Parse cannot rely on it.
    /// </summary>
    public static EntityComponentData NewComponentData(string key, JSONObject jsonData)
    {
        EntityComponentData instance = null;
        switch (key)
        {
            case "EXAMPLE":
                instance = new EntityComponentExampleData();
                break;
            default:
                instance = null;
                break;
        }
        if (instance != null)
        {
            instance.Parse(jsonData);
            instance.key = key;
        }
        return instance;
    }
}

public class EntityComponentExampleData : EntityComponentData
{
    public int MaxHp;

    public EntityComponentExampleData() { }
    public override void Parse(JSONObject json)
    {
        if (json.HasField("exampleField"))
        {
            // The JSON number is cast to int, which truncates: 12.9 becomes 12. If the field is
            // absent, MaxHp stays 0.
            MaxHp = (int)json.GetField("exampleField").n;
        }
    }
}
