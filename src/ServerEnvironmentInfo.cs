using UnityEngine;


/**
* Holds the server environment information for the App.
* The most recently created instance is available through Instance.
*/
[System.Serializable]
public class ServerEnvironmentInfo
{
    /// <summary>
    /// Overwritten by every constructor call, including Unity's deserialization, so the last
    /// instance created wins.
    /// </summary>
    private static ServerEnvironmentInfo _instance;

    public string EnvironmentKey;
    public string GamesparksApiKey;
    public string GamesparksApiSecret;
    public string MajorVersion;
    public string MinorVersion;
    public bool IsLive;

	/// <summary>
	/// The constructor publishes this instance as the shared one; the Instance getter returns null
	/// until one has been created.
	/// </summary>
	public ServerEnvironmentInfo ()
    {
        _instance = this;
    }

    public static ServerEnvironmentInfo Instance
    {
        get
        {
            return _instance;
        }
    }
}
