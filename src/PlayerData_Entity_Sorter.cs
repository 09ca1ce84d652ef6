/*
 * Orders player entities best first: by higher grade, then subgrade, then level, then by key
 * ascending via culture-sensitive string.CompareTo.
 */
using System.Collections.Generic;

public class PlayerData_Entity_Sorter : IComparer<PlayerData_Entity>
{
    // Perform a reverse comparison so that we can sort by elements in order

    public int Compare(PlayerData_Entity e1, PlayerData_Entity e2)
    {
        if (e1.Grade != e2.Grade)
        {
            // Subtracting e1 from e2 gives descending order, e.g. grades 3 and 5 return 2, so the
            // grade-5 entity sorts first.
            return e2.Grade - e1.Grade;
        }
        else if (e1.Subgrade != e2.Subgrade)
        {
            return e2.Subgrade - e1.Subgrade;
        }
        else if (e1.Level != e2.Level)
        {
            return e2.Level - e1.Level;
        }

        int result = e1.Key.CompareTo(e2.Key);
        if (result != 0)
        {
            return result;
        }

        int element1 = GetElementAsInt(e1.Key);
        int element2 = GetElementAsInt(e2.Key);
        if (element1 != element2)
        {
            return (element2 - element1);
        }

        return 0;
    }

    private int GetElementAsInt(string entityKey)
    {
        // Entities with no content data get -1.
        int element = -1;
        EntityData data = GameData.Content.GetData<EntityData>(entityKey);
        if (data != null)
        {
            element = (int)EnumHelpers.GetElementFromString(data.ElementKey);
        }

        return element;
    }
}
