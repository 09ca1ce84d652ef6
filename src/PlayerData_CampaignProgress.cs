/*
 * Stores one campaign's unlock state and last started world under its key; setters mark the
 * inherited hash dirty.
 */
using System.Text;

public class PlayerData_CampaignProgress : PlayerData_Base
{
    #region Data
    public string Key
    {
        get { return _key; }
        set { _key = value; SetDirty(); }
    }

    public bool Unlocked
    {
        get { return _unlocked; }
        set { _unlocked = value; SetDirty(); }
    }

    public string LastStartedWorld
    {
        get { return _lastStartedWorld; }
        set { _lastStartedWorld = value; SetDirty(); }
    }
    #endregion

    #region Data Implementation
    private string _key = null;
    private bool _unlocked = false;
    private string _lastStartedWorld = null;

    /// <summary>
    /// Only the key feeds the hash, so changes to unlock state or last world leave the hash
    /// unchanged.
    /// </summary>
    protected override string GetHashString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(_key);
        return builder.ToString();
    }
    #endregion
}
