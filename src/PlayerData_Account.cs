/*
 * Stores the player's account identity and last login time. Each setter marks the object dirty so
 * PlayerData_Base recomputes the hash on the next GetHash call.
 */
using System.Text;
using System.ComponentModel;

public class PlayerData_Account : PlayerData_Base
{
    #region Data
    public string UID { 
        get { return _uid;  } 
        set { _uid = value; SetDirty(); } 
    }    
    
    public string DisplayName { 
        get { return _displayName; } 
        set {  _displayName = value; SetDirty(); } 
    }

    public long LastLoginTimestamp { 
        get { return _lastLoginTimestamp; } 
        set { _lastLoginTimestamp = value; SetDirty(); }
    }

    #endregion

    #region Data Implementation
    private long _lastLoginTimestamp = 0;
    private string _uid = string.Empty;
    private string _displayName = string.Empty;

    /// <summary>
    /// Only UID and display name feed the hash, so changing LastLoginTimestamp marks it dirty but
    /// produces the same hash.
    /// </summary>
    protected override string GetHashString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(_uid);
        builder.Append(_displayName);
        return builder.ToString();
    }

    #endregion
}
