/*
 * Holds a world's key, unlocked flag and last started level. Each setter calls SetDirty, and the
 * hash string is the key.
 */
using System.Text;

public class PlayerData_WorldProgress : PlayerData_Base
{
	private string _key;
	private bool _unlocked;
	private string _lastStartedLevel;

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

	public bool Unlocked
	{
		get
		{
			return _unlocked;
		}
		set
		{
			_unlocked = value;
			SetDirty();
		}
	}

	public string LastStartedLevel
	{
		get
		{
			return _lastStartedLevel;
		}
		set
		{
			_lastStartedLevel = value;
			SetDirty();
		}
	}

	protected override string GetHashString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(_key);
		return stringBuilder.ToString();
	}
}
