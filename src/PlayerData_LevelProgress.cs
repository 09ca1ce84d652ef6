/*
 * Defines the records kept per level: deployment positions, loot drops, and
 * PlayerData_LevelProgress itself with its key, state, win flag, last deployments, last entity ids
 * and drops. Setters and AddDrop call SetDirty. The lookups scan the deployment array linearly and
 * return the first match, or false or null when the array is unset or nothing matches. The hash
 * string is the level key.
 */
using System.Collections.Generic;
using System.Text;

public class LevelProgressDeploymentData
{
	/// <summary>
	/// Slot number that PlayerDataParser_LevelProgress uses to place this entry in LastDeployments.
	/// x and z are integer positions as read from JSON.
	/// </summary>
	public int index;
	public string id;
	public int x;
	public int z;
}

public class LootDrop
{
	public LootDropType DropType;
	public int Amount;
	public string Id;
	public string Key;

	public LootDrop()
	{
	}
}

public class PlayerData_LevelProgress : PlayerData_Base
{
	private LevelProgressDeploymentData[] _lastDeployments;
	private string[] _lastEntities;
	private List<LootDrop> _drops = new List<LootDrop>();
	private string _key;
	private LevelProgressState _progressState;
	private bool _won;

	public bool HasDeploymentDataForEntity(string id)
	{
		if (_lastDeployments != null)
		{
			LevelProgressDeploymentData[] lastDeployments = _lastDeployments;
			foreach (LevelProgressDeploymentData levelProgressDeploymentData in lastDeployments)
			{
				if (levelProgressDeploymentData.id == id)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Matches on the stored index field, not on array position, although the parser places each
	/// entry at its own index.
	/// </summary>
	public LevelProgressDeploymentData GetLastDeploymentForEntity(int slot)
	{
		if (_lastDeployments != null)
		{
			LevelProgressDeploymentData[] lastDeployments = _lastDeployments;
			foreach (LevelProgressDeploymentData levelProgressDeploymentData in lastDeployments)
			{
				if (levelProgressDeploymentData.index == slot)
				{
					return levelProgressDeploymentData;
				}
			}
		}
		return null;
	}

	public LevelProgressDeploymentData GetLastDeploymentForEntity(string id)
	{
		if (_lastDeployments != null)
		{
			LevelProgressDeploymentData[] lastDeployments = _lastDeployments;
			foreach (LevelProgressDeploymentData levelProgressDeploymentData in lastDeployments)
			{
				if (levelProgressDeploymentData.id == id)
				{
					return levelProgressDeploymentData;
				}
			}
		}
		return null;
	}

	public LevelProgressDeploymentData[] LastDeployments
	{
		get
		{
			return _lastDeployments;
		}
		set
		{
			_lastDeployments = value;
			SetDirty();
		}
	}

	public string[] LastEntities
	{
		get
		{
			return _lastEntities;
		}
		set
		{
			_lastEntities = value;
			SetDirty();
		}
	}

	/// <summary>
	/// Returns the live list. Items added or removed through it do not call SetDirty, unlike
	/// AddDrop.
	/// </summary>
	public List<LootDrop> Drops
	{
		get
		{
			return _drops;
		}
	}

	public void AddDrop(LootDrop newDrop)
	{
		_drops.Add(newDrop);
		SetDirty();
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
			SetDirty();
		}
	}

	public LevelProgressState ProgressState
	{
		get
		{
			return _progressState;
		}
		set
		{
			_progressState = value;
			SetDirty();
		}
	}

	public bool Won
	{
		get
		{
			return _won;
		}
		set
		{
			_won = value;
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
