/*
 * UI button that asks the immediate event system to play a click sound on each click while the
 * button is interactable and not muted, then runs the standard click handling. The sound name
 * defaults to buttonClick and is replaced in Start by OverrideClickSound when that is non-empty.
 * The pointer enter, exit, down and up overrides only forward to the base.
 */
using Prilalio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Prilalio
{
    public class Button : UnityEngine.UI.Button
    {
			public string OverrideClickSound = null;
			public bool Mute = false;

			private string _clickSound = "buttonClick";
            
			protected override void Start()
			{
				if (!string.IsNullOrEmpty(OverrideClickSound))
				{
					_clickSound = OverrideClickSound;
				}
			}

			public override void OnPointerEnter(PointerEventData eventData)
			{
				base.OnPointerEnter(eventData);
			}

			public override void OnPointerExit(PointerEventData eventData)
			{
				base.OnPointerExit(eventData);
			}

			public override void OnPointerDown(PointerEventData eventData)
			{
				base.OnPointerDown(eventData);
			}

			public override void OnPointerUp(PointerEventData eventData)
			{
				base.OnPointerUp(eventData);
			}

			public override void OnPointerClick(PointerEventData eventData)
			{
				if (interactable)
				{
					if (!Mute)
					{
						ImmediateEventManager.SendEvent(ImmediateEventManager.ImmediateEventType.PlaySFX, "requestId", _clickSound);
					}
				}
				
				// The base click handling runs even when the sound was skipped for being muted or
				// not interactable.
				base.OnPointerClick(eventData);
			}
    }
}
