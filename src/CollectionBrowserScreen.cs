/*
 * A grid screen that lists every owned unit as a browser entry. On show it reads all player
 * entities, sorts them and builds one entry per entity. Entries are destroyed on hide and on
 * destroy, so each show starts from an empty grid. Nothing is built while the object is inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionBrowserScreen : NavigationScreen
{
	[Header("Title")]
	public string Title;

	[Header("CollectionBrowserScreen")]
	public GameObject CollectionGrid;

	[Header("Prefabs")]
	public GameObject CollectionEntityPrefab;

	private List<GameObject> _instances = new List<GameObject>();

	private void OnDestroy()
	{
		Clear();
	}

	public override void OnShow()
	{
		// Skips work when the screen object itself is inactive; the list is rebuilt on a later
		// show.
		if (!gameObject.activeSelf)
		{
			return;
		}
		List<PlayerData_Entity> entities = GameData.Player.GetAllEntityData();
		entities.Sort(new PlayerData_Entity_Sorter());
		Populate(entities);
	}

	public override void OnHide()
	{
		Clear();
	}

	public override string GetTitle()
	{
		return Title;
	}

	private void Initialize(List<PlayerData_Entity> entities)
	{
		// Difference between wanted and existing entries: 5 entities with 8 instances gives -3,
		// with 3 instances gives 2.
		int numInstances = entities.Count - _instances.Count;
		if (numInstances < 0)
		{
			numInstances = Mathf.Abs(numInstances);
			for (int i = 0; i < numInstances; i++)
			{
				Destroy(_instances[i]);
			}
		}
		else if (numInstances > 0)
		{
			for (int i = 0; i < numInstances; i++)
			{
				GameObject instance = Instantiate(CollectionEntityPrefab, CollectionGrid.transform);
				if (instance != null)
				{
					_instances.Add(instance);
				}
			}
		}
	}

	private void Populate(List<PlayerData_Entity> entities)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		// Full rebuild: old entries are destroyed and new ones created, not reused.
		Clear();
		// Without the prefab or grid, the grid stays empty after Clear.
		if (CollectionEntityPrefab != null && CollectionGrid != null)
		{
			for (int i = 0; i < entities.Count; i++)
			{
				GameObject instance = Instantiate(CollectionEntityPrefab, CollectionGrid.transform);
				if (instance != null)
				{
					_instances.Add(instance);
					CollectionBrowserUnitEntry entry = instance.GetComponent<CollectionBrowserUnitEntry>();
					if (entry != null)
					{
						entry.SetId(entities[i].Id);
					}
				}
			}
		}
	}

	private void Clear()
	{
		foreach (GameObject instance in _instances)
		{
			Destroy(instance);
		}
		_instances.Clear();
	}
}
