/*
 * Checks the JSON parser on the value shapes the game's parsers read: an object, an array, integer
 * and float numbers, a bool, an escaped string and null. Parsing then printing must give back the
 * same text. A new JSONObject starts as null and becomes an object or a list on the first add, and
 * malformed text parses to a null object.
 */
using Prilalio.Json;
using Xunit;

public class JSONObjectTests
{
	[Fact]
	public void ParsesAndPrintsTheShapesTheParsersRead()
	{
		// The name value holds escaped quotes, which printing must write back escaped.
		string text = "{\"key\":\"LEVEL_01_01\",\"playerSlots\":[{\"index\":0,\"startingX\":3}],\"scale\":1.5,\"won\":true,\"name\":\"a \\\"b\\\"\",\"drops\":null}";
		JSONObject level = new JSONObject(text);

		Assert.True(level.IsObject);
		Assert.Equal("LEVEL_01_01", level.GetField("key").str);
		Assert.Equal(3f, level.GetField("playerSlots")[0].GetField("startingX").n);
		Assert.Equal(1.5f, level.GetField("scale").f);
		Assert.True((bool)level.GetField("won"));
		Assert.True(level.GetField("drops").IsNull);
		// A missing field gives null itself, unlike drops, which is a JSON null object.
		Assert.Null(level.GetField("missing"));
		Assert.Equal(text, level.ToString());
	}

	[Fact]
	public void NullObjectsBecomeWhatIsAddedAndBadTextGivesNull()
	{
		JSONObject data = new JSONObject();
		Assert.True(data.IsNull);
		Assert.False(data.HasField("x"));
		data.AddField("levelKey", "L1");
		data.AddField("won", true);
		Assert.Equal("{\"levelKey\":\"L1\",\"won\":true}", data.ToString());

		// Add on a null object makes it a list, while AddField makes it an object.
		JSONObject list = new JSONObject();
		list.Add(JSONObject.CreateStringObject("e1"));
		Assert.Equal("[\"e1\"]", list.ToString());

		Assert.True(new JSONObject("{not json").IsNull);
	}
}
