/*
 * Holds a tutorial key and its step value. The Key setter calls SetDirty, while PlayerDataParser
 * writes the public _value field directly by ref, with no SetDirty. Value exposes it read-only.
 */
using System.Text;

public class PlayerData_TutorialProgress : PlayerData_Base
{
	private string _key;
	public int _value;

	public string Key
	{
		get
		{
			return _key;
		}
		set
		{
			_key = value;
			SetDirty();
		}
	}

	public int Value
	{
		get
		{
			return _value;
		}
	}

	protected override string GetHashString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(_key);
		return stringBuilder.ToString();
	}
}
