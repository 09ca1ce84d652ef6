/*
 * Holds one resource's key, amount and last regeneration time. The Key and Amount setters call
 * SetDirty, but LastRegen only stores its value. The hash string is the key.
 */
using System.Text;

public class PlayerData_Resource : PlayerData_Base
{
	private string _key;
	private int _amount;
	private long _lastRegen;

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

	public int Amount
	{
		get
		{
			return _amount;
		}
		set
		{
			_amount = value;
			SetDirty();
		}
	}

	public long LastRegen
	{
		get
		{
			return _lastRegen;
		}
		set
		{
			_lastRegen = value;
		}
	}

	protected override string GetHashString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(_key);
		return stringBuilder.ToString();
	}
}
