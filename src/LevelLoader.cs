/*
 * Base for level loaders; StateObjectLoading calls Load on its first Update.
 */
using UnityEngine;

public abstract class LevelLoader
{
    public abstract void Load();
}
