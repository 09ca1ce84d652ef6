using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level title and the current and maximum level numbers during a room change.
/// </summary>
public class RoomTransition : VFXSelfCleanup
{
    public Text LevelName;
    public Text CurrentLevelNumber;
    public Text MaxLevelNumber;

    // Start is called before the first frame update
	protected override void Start_Internal()
	{
	}

    // Update is called once per frame
	protected override void Update_Internal()
	{
	}

	// To be called via animation utilizing animation events
	public void Done()
	{
		// Both flags are set together, so visual and full completion arrive on the same animation
		// event.
		_isVisuallyDone = true;		// Letting the 'game' know we are done, so that it can initiate the effects on mid-point
		_isCompletelyDone = true;	// Letting the 'game' know we are done, all animations/particles have finished etc.
	}

    /// <summary>
    /// Each label is optional; any that is not assigned is skipped.
    /// </summary>
    public void SetLevelAndLevelNumbers(string levelTitle, int currentLevel, int maxLevels)
	{
		if (LevelName != null)
        	LevelName.text = levelTitle;
		if (CurrentLevelNumber != null)
        	CurrentLevelNumber.text = currentLevel.ToString();
		if (MaxLevelNumber != null)
        	MaxLevelNumber.text = maxLevels.ToString();
    }

}
