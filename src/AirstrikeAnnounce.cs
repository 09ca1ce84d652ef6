using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries no per-frame logic; an animation event reports when it is done.
/// </summary>
public class AirstrikeAnnounce : VFXBase
{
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
		// Marks visual and full completion together, so anything waiting on either starts at the
		// same moment.
		_isVisuallyDone = true;		// Letting the 'game' know we are done, so that it can initiate the effects on mid-point
		_isCompletelyDone = true;	// Letting the 'game' know we are done, all animations/particles have finished etc.
	}
}
