/*
 * Holds one entity's id, key, xp, grade, subgrade, level and consumed flag. Every setter stores
 * its value and calls SetDirty. The hash string is built from the id alone, so two records with
 * the same id give the same hash string. Level starts at 1 and the other numbers at 0.
 */
using System.Text;
using Prilalio.Json;
using UnityEngine;

public class PlayerData_Entity : PlayerData_Base
{
	private string _id = string.Empty;
	private string _key = string.Empty;
	private bool _consumed;
	private int _grade;
	private int _subgrade;
	private int _xp;
	private int _level = 1;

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

	public bool Consumed
	{
		get
		{
			return _consumed;
		}
		set
		{
			_consumed = value;
			SetDirty();
		}
	}

	public int Grade
	{
		get
		{
			return _grade;
		}
		set
		{
			_grade = value;
			SetDirty();
		}
	}

	public int Subgrade
	{
		get
		{
			return _subgrade;
		}
		set
		{
			_subgrade = value;
			SetDirty();
		}
	}

	public int Xp
	{
		get
		{
			return _xp;
		}
		set
		{
			_xp = value;
			SetDirty();
		}
	}

	public int Level
	{
		get
		{
			return _level;
		}
		set
		{
			_level = value;
			SetDirty();
		}
	}

	protected override string GetHashString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(_id);
		return stringBuilder.ToString();
	}
}
