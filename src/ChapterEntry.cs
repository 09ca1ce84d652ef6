/*
 * Shows one campaign chapter as a numbered button. The screen sets its world key and zero-based
 * index, and it then reads the player's unlock state to set the number text, colour, padlock and
 * button interactivity. Setting Select re-runs the same refresh so the colour follows selection. A
 * click queues a SelectChapter event carrying the world key under ChapterIdString, which
 * CampaignSelectLevelScreen reads back.
 */
using System.Collections.Generic;
using Prilalio.Events;
using UnityEngine;
using UnityEngine.UI;

//=============================================================
// This class displays chapters in the campaign select
//=============================================================
public class ChapterEntry : MonoBehaviour
{
    //=============================================================
    // Constants and Static Variables
    //=============================================================
    public const string ChapterIdString = "ChapterId";
    
    //=============================================================
    // Public Variables
    //=============================================================
    public Text ChapterNumberText;
    /// <summary>
    /// Shown while the chapter is locked, and also as the default in Clear.
    /// </summary>
    public Image ChapterPadlock;
    public Button Button;
    
    public Color SelectedColor;
    public Color NeutralColor;
    public Color LockedColor;

    /// <summary>
    /// Write-only: the flag is stored and Populate runs again, which also reloads the unlock state
    /// from player data.
    /// </summary>
    public bool Select
    {
        set
        {
            _isSelected = value;
            Populate();
        }
    }

    public int ChapterNumber
    {
        // Index 0 displays as chapter 1.
        get { return _chapterIndex + 1; }
    }
    
    public int ChapterIndex
    {
        get { return _chapterIndex; }
    }

    /// <summary>
    /// Cached by the last Populate; the arrow buttons read it to refuse locked chapters.
    /// </summary>
    public bool IsUnlocked
    {
        get { return _isUnlocked; }
    }
    
    //=============================================================
    // Private Variables
    //============================================================= 
    private string _chapterId;
    private bool _isSelected;
    
    private int _chapterIndex;
    private bool _isUnlocked;
    
    //=============================================================
    // Public Functions
    //=============================================================
    public void SetChapterIdAndChapterIndex(string chapterId, int chapterIndex)
    {
        _chapterId = chapterId;
        _chapterIndex = chapterIndex;
        // Populate needs the id first, because unlock state is looked up by it.
        Populate();
    }

    public void Populate()
    {
        // Resets to a placeholder state first, so any component left unset in the fields below
        // keeps that state.
        Clear();

        _isUnlocked = GameData.Player.HasUnlockedWorld(_chapterId);

        if (ChapterNumberText != null)
        {
            ChapterNumberText.text = ChapterNumber.ToString();
            ChapterNumberText.color = GetNumberColor(_isUnlocked);
        }

        if (ChapterPadlock != null)
        {
            ChapterPadlock.gameObject.SetActive(!_isUnlocked);
        }

        if (Button != null)
        {
            Button.interactable = _isUnlocked;
        }
    }
    
    /// <summary>
    /// Selection wins over lock state: a selected locked chapter still gets SelectedColor. The
    /// isUnlocked argument is used only when the chapter is not selected.
    /// </summary>
    private Color GetNumberColor(bool isUnlocked)
    {
        Color color = NeutralColor;

        if (_isSelected == true)
        {
            color = SelectedColor;
        }
        else if (isUnlocked == false)
        {
            color = LockedColor;
        }
        
        return color;
    }

    private void Clear()
    {
        if (ChapterNumberText != null)
        {
            ChapterNumberText.text = "???";
            // Magenta "???" is shown only if Populate fails to overwrite it.
            ChapterNumberText.color = Color.magenta;
        }

        if (ChapterPadlock != null)
        {
            ChapterPadlock.gameObject.SetActive(true);
        }

        if (Button != null)
        {
            Button.interactable = false;
        }
    }
    
    //=============================================================
    // Event Functions
    //=============================================================
    public void OnClick()
    {
        Dictionary<string, object> eventArgs = new Dictionary<string, object>();
        // The key string must match what CampaignSelectLevelScreen.OnSelectChapter reads.
        eventArgs[ChapterIdString] = _chapterId;
        QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SelectChapter, eventArgs);
    }
}
