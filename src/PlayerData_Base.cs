using Prilalio.Helpers;

/// <summary>
/// Abstract base class that provides hashing and memoization functionality.
/// </summary>
public abstract class PlayerData_Base
{
    #region Hash
    /// <summary>
    /// Gets the hash for the derived class. If the data is marked as dirty, recalculation will occur.
    /// </summary>
    public ulong GetHash()
    {
        // Check for dirty required before accessing hash
        if (hashDirty)
        {
            hash = Hash.CalculateHash(GetHashString());
            hashDirty = false;
        }
        return hash;
    }

    /// <summary>
    /// Marks the entity data stale forcing recalculation.
    /// </summary>
    public void SetDirty()
    {
        hashDirty = true;
    }

    #region Data Implementation
    /// <summary>
    /// Force derived classes to implement a hashing string
    /// </summary>
    protected abstract string GetHashString();

    protected ulong hash = 0;
    /// <summary>
    /// Starts dirty so the first GetHash call always computes.
    /// </summary>
    protected bool hashDirty = true;
    #endregion
    #endregion
}
