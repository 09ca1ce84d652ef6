/*
 * Shows one level's info button on the map pin. SetLevelKeyLevelIndexWorldNumber stores the level
 * id, a one-based level number and the chapter number, turns off the selection visuals and
 * rebuilds the display. The rebuild reads the level name from content data and the unlock state
 * from player data. Locked levels get LockedColor, a lock icon and a non-interactive button. A
 * click queues a SelectLevel event carrying the level id under LevelIdString.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

//=============================================================
// This class controls how the level information 
// button is displayed in the campaign select level screen
//=============================================================
public class LevelInfoWindow : MonoBehaviour
{
    //=============================================================
    // Constants and Static Variables
    //=============================================================
    public const string LevelIdString = "levelId";
    
    //=============================================================
    // Public Variables
    //=============================================================
    public Text LevelName;
    public Text ChapterNumber;
    public Text LevelNumber;
    public Button Button;
    public Image Background;
    public GameObject Lock;
    
    public GameObject SelectedGlow;
    public GameObject SelectedBG;
    
    /// <summary>
    /// Background tint for locked levels, which Clear also uses as its default.
    /// </summary>
    public Color LockedColor;

    /// <summary>
    /// Only toggles the glow and background objects; no selection state is stored, so Populate does
    /// not restore it.
    /// </summary>
    public bool Select
    {
        set
        {
            if (SelectedGlow != null)
            {
                SelectedGlow.SetActive(value);
            }

            if (SelectedBG != null)
            {
                SelectedBG.SetActive(value);
            }
        }
    }
    
    //=============================================================
    // Private Variables
    //=============================================================
    private string _levelId;
    private int _levelNumber;
    private int _worldNumber;

    //=============================================================
    // Public Functions
    //=============================================================
    public void SetLevelKeyLevelIndexWorldNumber(string levelId, int levelIndex, int worldNumber)
    {
        _levelId = levelId;
        // Stored as a display number: index 0 shows as "1".
        _levelNumber = levelIndex + 1;
        _worldNumber = worldNumber;

        // Auto placed buttons can forget their state so we'll always deselect
        // it when it gets placed
        Select = false;

        // Rebuilds after the ids are set, because Populate looks up data by _levelId.
        Populate();
    }

    public void Populate()
    {
        Clear();

        // The name is read from this data without a null check, so LevelName needs valid data for
        // the id.
        LevelData level = GameData.Content.GetData<LevelData>(_levelId);

        if (LevelName != null)
        {
            LevelName.text = level.Name;
        }

        if (LevelNumber != null)
        {
            LevelNumber.text = _levelNumber.ToString();
        }

        if (ChapterNumber != null)
        {
            ChapterNumber.text = _worldNumber.ToString();
        }

        bool isUnlocked = GameData.Player.HasUnlockedLevel(_levelId);

        if (Background != null)
        {
            if (isUnlocked == false)
            {
                Background.color = LockedColor;
            }
            else
            {
                // Unlocked levels get an untinted white background.
                Background.color = Color.white;
            }
        }

        if (Lock != null)
        {
            Lock.SetActive(!isUnlocked);
        }

        if (Button != null)
        {
            Button.interactable = isUnlocked;
        }
    }

    private void Clear()
    {
        if (LevelName != null)
        {
            LevelName.text = "???";
        }

        if (LevelNumber != null)
        {
            LevelNumber.text = "???";
        }

        if (ChapterNumber != null)
        {
            ChapterNumber.text = "???";
        }

        if (Background != null)
        {
            Background.color = LockedColor;
        }

        if (Lock != null)
        {
            // The lock defaults to shown until Populate reads the unlock state.
            Lock.gameObject.SetActive(true);
        }
    }

    //=============================================================
    // Event Functions
    //=============================================================
    public void OnClick()
    {
        Dictionary<string, object> eventArgs = new Dictionary<string, object>();
        eventArgs[LevelIdString] = _levelId;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SelectLevel, eventArgs);
    }
}
