/*
 * Drives the summon screen's animator and tank info panel from the OpenScroll and
 * OpenScroll_Completed events. OnShow builds the tank visualization and loads a backdrop whose
 * camera render texture is shown in EntityView. OnHide unloads that backdrop and tears the
 * visualization down, so the two calls must come in pairs. OpenScroll starts the summon animation.
 * The completed event either hands the first new entity to TankInfo and tells the animator the
 * result is in, or cancels the animation. ScrollKeyString is the argument key the other summon
 * components use to read scroll selections.
 */
using System.Collections.Generic;
using Prilalio.Events;
using Prilalio.Json;
using UnityEngine;
using UnityEngine.UI;

public class SummonScreen : NavigationScreen
{
	public static string ScrollKeyString = "key";
	public static string ScrollOpeningResultIdString = "id";
	public static string ScrollOpeningResultScrollKey = "scrollKey";

	/// <summary>
	/// Optional OpenScroll argument naming the animator trigger to fire; SummonScreenTankInfo sets
	/// it to "SummonAgain".
	/// </summary>
	public const string OpenScrollAnimationTrigger = "eventTrigger";

	public Animator SummonAnimator;

	public SummonScreenTankInfo TankInfo;

	public RawImage EntityView;

	[Header("Sounds")] 
    public string SummonSuccesSound;

	/// <summary>
	/// Handle returned by LoadBackdrop in OnShow and passed back to UnloadBackdrop in OnHide.
	/// </summary>
	private int _backdropUid;
	private string _entityId;
	
	public void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScroll_Completed);
	}
	
	public void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll, OnOpenScroll);
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.OpenScroll_Completed, OnOpenScroll_Completed);
    }

	
	public override void OnShow()
	{
		if (TankInfo != null)
		{
			TankInfo.Initialize();
		}
		
		if (EntityView != null)
		{
			EntityView.gameObject.SetActive(false);
		}
		
		// EntityView stays hidden from the step above until this callback finds the locator on
		// Main Camera; if the camera or locator is missing, it never becomes visible.
		_backdropUid = BackdropManager.Instance.LoadBackdrop("SummonBackdrop", (bool success) => {
			//after the backdrop loads, apply it to the tank visual RawImage from the backdrop
			var camera = GameObject.Find("Main Camera");
			if (camera != null)
			{
				var locator = camera.GetComponent<SummonScreenBackdropLocatorUpdate>();
				if (locator != null && EntityView != null)
				{
					EntityView.texture = locator.GetRenderTarget();
					EntityView.gameObject.SetActive(true);
				}
			}
		});
	}

	public override void OnHide()
	{
		// Clearing TankInfo destroys the visualization made by Initialize in OnShow, so each show
		// builds a fresh one.
		BackdropManager.Instance.UnloadBackdrop(_backdropUid, null);
		
		if (TankInfo != null)
		{
			TankInfo.Clear();
		}
	}
	

	private void OnOpenScroll(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		if (SummonAnimator != null)
		{
			object triggerOut;
			// Events queued with only a scroll id, as from SummonScreenOpen, have no trigger key
			// and fall back to StartSummon.
			if (args.TryGetValue(OpenScrollAnimationTrigger, out triggerOut))
			{
				var triggerName = (string)triggerOut;
				SummonAnimator.SetTrigger(triggerName);			
			}
			else
			{
				SummonAnimator.SetTrigger("StartSummon");			
			}

			// Both flags are reset so the animation waits for OpenScroll_Completed to set them for
			// this new result.
			SummonAnimator.SetBool("Sparks", false);
			SummonAnimator.SetBool("ResultReceived", false);
		}
	}

	private void OnOpenScroll_Completed(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Hides the overlay that SummonScreenOpen shows when it queues OpenScroll, on both success
		// and failure.
		ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.HideNetworkActivityOverlay);
		
		// "success" must be present, and "data" too on success; the indexer throws if a key is
		// missing, and the cast throws if the value has another type.
		var success = (bool)args["success"];
		if (success)
		{
			var newEntities = ResponseDataHelpers.GetNewEntities((JSONObject)args["data"]);
			var openedScrollKeys = ResponseDataHelpers.GetOpenedScrollKeys((JSONObject)args["data"]);
			
			// Only the first new entity and the first opened scroll key are used; if either list
			// is empty, the animation is cancelled as on failure.
			if (newEntities.Length > 0 && openedScrollKeys.Length > 0)
			{
				ResponseDataHelpers.RaiseResourceCostTelementryEvent((JSONObject)args["data"], "production_cost", openedScrollKeys[0]);
				
				_entityId = newEntities[0];

				// Stays false unless both scroll and entity data are found, so missing data gives
				// a plain result without sparks.
				bool isExceptional = false;
				var scrollData = GameData.Content.GetData<ScrollData>(openedScrollKeys[0]);
				var entityPlayerData = GameData.Player.GetEntityData(newEntities[0]);
				if (scrollData != null && entityPlayerData != null)
				{
					var entityData = GameData.Content.GetData<EntityData>(entityPlayerData.Key);
					if (entityData != null)
					{
						// The scroll decides from the entity's natural star count whether the
						// grade counts as exceptional.
						isExceptional = scrollData.IsGradeExceptional(entityData.NatStars);
					}

					if (TankInfo != null)
					{
						// The panel is deactivated while it is filled with the new entity and this
						// scroll's key.
						TankInfo.gameObject.SetActive(false);
						TankInfo.SetEntityId(_entityId, scrollData.Key);
					}
				}
				
				if (SummonAnimator != null)
				{
					// Sparks and ResultReceived let the animator finish the summon; Sparks is true
					// only for an exceptional grade.
					SummonAnimator.SetBool("Sparks", isExceptional);
					SummonAnimator.SetBool("ResultReceived", true);
				}
			}
			else if (SummonAnimator != null)
			{
				SummonAnimator.SetTrigger("CancelSummon");
			}
		}
		else
		{
			//reset scroll
			if (SummonAnimator != null)
			{
				SummonAnimator.SetTrigger("CancelSummon");
			}

			ShowNetworkErrorMessage();
		}
	}

	/// <summary>
	/// Static, so it can be called without a screen instance. It queues a ShowStandardPopup with a
	/// header, body text chosen by string uid, one button with no callback and no close button.
	/// </summary>
	public static void ShowNetworkErrorMessage()
	{
		bool popupShowHeader = true;		
		bool popupShowCloseButton = false;

		int headerUid = 168;
		int textUid = 169;
	    
		List<PopupStandard.ButtonDesc> popupButtons = new List<PopupStandard.ButtonDesc>();
		PopupStandard.ButtonDesc buttonOkay = default(PopupStandard.ButtonDesc);
		buttonOkay.Callback = null;
		buttonOkay.ButtonLabelStringUid = 83; // OK
		popupButtons.Add(buttonOkay);
	    
		var popupShowArgs = new Dictionary<string, object>();
		popupShowArgs.Add("ShowHeader", popupShowHeader);
		popupShowArgs.Add("HeaderUid", headerUid);
		popupShowArgs.Add("TextUid", textUid);
		popupShowArgs.Add("Buttons", popupButtons);
		popupShowArgs.Add("ShowCloseButton", popupShowCloseButton);

		QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.ShowStandardPopup, popupShowArgs);
	}
	
	/// <summary>
	/// Makes the visualization held by TankInfo visible.
	/// </summary>
	public void SetTankInfo()
	{
		if (TankInfo != null)
		{
			TankInfo.ShowEntity(true);
		}
		
	}

	public void PlaySummonSuccesSound()
	{
        // Does nothing when no sound name is set; otherwise it sends the name as the PlaySFX
        // requestId.
        if (!string.IsNullOrEmpty(SummonSuccesSound))
            ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", SummonSuccesSound);
    }
	
}
