/*
 * Drives the short display between starting a summon and showing its result, using a small state
 * machine. Initialize resets the fields and enters WaitingForResponse with skip disabled. The
 * SummonScreenShowSummonResult event supplies the summoned entity and the opened scroll, decides
 * whether the result counts as exceptional for that scroll, and enters Anticipation. Update moves
 * on to SparksOrNot once the timer reaches AnticipationTime, and that state shows either the
 * sparks text or the anticipation text. Skip queues SummonScreenSkipSummonAnimation only after a
 * result has arrived.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


using Prilalio.Events;

// ---------------------------------------------------------------------------
public class SummonAnticipation : MonoBehaviour
{
	public Button SkipButton;
	public Text TEMPSparksText;
	public Text TEMPAnticipationText;

	/// <summary>
	/// SetState handles only the first three values; None is the state before Initialize.
	/// </summary>
	private enum State
	{
		WaitingForResponse = 0,

		Anticipation,
		SparksOrNot,

		Count,
		None,
	}

	private State _state = State.None;
	private bool _showSparks = false;

	private string _entityId = string.Empty;
	private string _openedScrollKey = string.Empty;

	/// <summary>
	/// Accumulates frame time from the moment Initialize resets it; nothing else resets it.
	/// </summary>
	private float _anticipationTimer = 0.0f;

	/// <summary>
	/// At zero, the first Update after entering Anticipation moves straight to SparksOrNot.
	/// </summary>
	private const float AnticipationTime = 0.0f;

	// -----------------------------------------------------------------------
	public void Initialize()
	{
		_anticipationTimer = 0f;
		_entityId = string.Empty;
		_openedScrollKey = string.Empty;
		_showSparks = false;

		SetState(State.WaitingForResponse);
	}

	// -----------------------------------------------------------------------
	private void Start()
	{
		QueuedEventManager.AddListener(QueuedEventManager.QueuedEventType.SummonScreenShowSummonResult, OnShowSummonResult);
	}

	// -----------------------------------------------------------------------
	private void OnDestroy()
	{
		QueuedEventManager.RemoveListener(QueuedEventManager.QueuedEventType.SummonScreenShowSummonResult, OnShowSummonResult);
	}

	// =======================================================================
	public void OnShowSummonResult(QueuedEventManager.QueuedEventType type, Dictionary<string, object> args)
	{
		// Only the first element of each result array is read; a missing key or a wrong type
		// throws.
		_entityId = ((string[])args[SummonScreenOld.ScrollOpeningResultIdString])[0];
		_openedScrollKey = ((string[])args[SummonScreenOld.ScrollOpeningResultScrollKey])[0];

		_showSparks = false;

		// Find our scroll Data
		ScrollData scrollData = GameData.Content.GetData<ScrollData>(_openedScrollKey);
		// get our entity data
		PlayerData_Entity entity = GameData.Player.GetEntityData(_entityId);
		if(scrollData != null && entity != null)
		{
			// get our content data so we know grade.
			EntityData content = GameData.Content.GetData<EntityData>(entity.Key);
			if(content != null)
			{
				// The entity content's NatStars is passed to the scroll's IsGradeExceptional; if
				// the scroll, entity or content data is missing, sparks stay off.
				_showSparks = scrollData.IsGradeExceptional(content.NatStars);
			}
		}

		SetState(State.Anticipation);
	}

	// -----------------------------------------------------------------------
	public void Update()
	{
		// The timer runs every frame in any state, but only the Anticipation state reacts to it.
		_anticipationTimer += Time.deltaTime;

		// update state?
		if(_state == State.Anticipation && _anticipationTimer >= AnticipationTime)
		{
			SetState(State.SparksOrNot);
		}
	}

	// -----------------------------------------------------------------------
	private void SetState(State state)
	{
		_state = state;

		// Count and None match no case, so the UI is left unchanged.
		switch(_state)
		{
		case State.WaitingForResponse:
			{
				// disable skip?
				if(SkipButton != null)
				{
					SkipButton.interactable = false;
				}
				// hide sparks
				if(TEMPSparksText != null)
				{
					TEMPSparksText.gameObject.SetActive(false);
				}
				// show anticipation
				if(TEMPAnticipationText != null)
				{
					TEMPAnticipationText.gameObject.SetActive(true);
				}
			}
			break;

		case State.Anticipation:
			{
				// enable skip?
				if(SkipButton != null)
				{
					SkipButton.interactable = true;
				}

				// hide sparks
				if(TEMPSparksText != null)
				{
					TEMPSparksText.gameObject.SetActive(false);
				}
				// enable anticipation
				if(TEMPAnticipationText != null)
				{
					TEMPAnticipationText.gameObject.SetActive(true);
				}
			}
			break;

		case State.SparksOrNot:
			{
				if(SkipButton != null)
				{
					SkipButton.interactable = true;
				}

				// sparks or no sparks?
				if(TEMPSparksText != null)
				{
					TEMPSparksText.gameObject.SetActive(_showSparks);
				}
				// enable anticipation
				if(TEMPAnticipationText != null)
				{
					// In this state exactly one of the two texts is visible, chosen by
					// _showSparks.
					TEMPAnticipationText.gameObject.SetActive(!_showSparks);
				}
			}
			break;
		}
	}

	// =======================================================================
	public void OnClickSkip()
	{
		// Until OnShowSummonResult fills the id, skip does nothing, in line with the button being
		// disabled in WaitingForResponse.
		if (string.IsNullOrEmpty(_entityId) == false)
		{
			QueuedEventManager.QueueEvent(QueuedEventManager.QueuedEventType.SummonScreenSkipSummonAnimation);
		}
	}
}
