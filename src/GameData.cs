/*
 * Provides one lazily built, process-wide holder for player, config, content and language data,
 * reached only through static properties that each go through the private Instance getter.
 */
using UnityEngine;

public class GameData
{
  private static GameData _instance;

  private PlayerData _playerData;
  private ConfigData _configData;
  private ContentData _contentData;
  private LanguageData _languageData;

  private GameData()
  {
    _playerData = new PlayerData();
    _configData = new ConfigData();
    _contentData = new ContentData();
    _languageData = new LanguageData();
  }

  private static GameData Instance
  {
    get
    {
      // The instance is built on the first read of any public property and kept afterwards, so
      // every caller shares the same four data objects.
      if (_instance == null)
      {
        _instance = new GameData();
      }
      return _instance;
    }
  }

  public static PlayerData Player
  {
    get { return Instance._playerData; }
  }

  public static ConfigData Config
  {
    get { return Instance._configData; }
  }

  public static ContentData Content
  {
    get { return Instance._contentData; }
  }

  public static LanguageData Language
  {
    get { return Instance._languageData; }
  }
}
