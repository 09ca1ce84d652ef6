/*
 * Holds a scroll's id, key, used flag and summoned entity id. The Id, Used and SummonedId setters
 * call SetDirty, while Key only stores its value. The hash string comes from the id, which
 * PlayerDataParser also uses as the store key.
 */
using System.Text;

public class PlayerData_Scroll : PlayerData_Base
{
	private string _id;
	private string _key;
	private bool _used;
	private string _summonedId;

	public string Id
	{
		get
		{
			return _id;
		}
		set
		{
			_id = value;
			SetDirty();
		}
	}

	public bool Used
	{
		get
		{
			return _used;
		}
		set
		{
			_used = value;
			SetDirty();
		}
	}

	public string SummonedId
	{
		get
		{
			return _summonedId;
		}
		set
		{
			_summonedId = value;
			SetDirty();
		}
	}

	public string Key
	{
		get
		{
			return _key;
		}
		set
		{
			_key = value;
		}
	}

	protected override string GetHashString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(_id);
		return stringBuilder.ToString();
	}
}
