/*
 * Immediate event bus: listeners register a callback per event type, and SendEvent invokes every
 * callback for that type synchronously on the calling thread before returning. Callbacks are
 * stored as one multicast delegate per type in a static dictionary, which is shared by the whole
 * process and persists until listeners are removed.
 */
using System;
using System.Collections.Generic;

namespace Prilalio.Events
{
	public class ImmediateEventManager
	{
		/// <summary>
		/// args may be null; the single-argument SendEvent overload passes null.
		/// </summary>
		public delegate void OnEvent(ImmediateEventManager.ImmediateEventType eventType, Dictionary<string, object> args);

		public enum ImmediateEventType
		{
			InitializationReady,
			TouchDown,
			TouchMove,
			TouchUp,
			MoveCameraBegin,
			MoveCamera,
			MoveCameraEnd,
			TileTouchDown,
			TileTouchLeave,
			TileTouchEnter,
			TileTouchUp,
			SelectUnit,
			ShowFEOverlay,
			HideFEOverlay,
			ShowFEActionPreview,
			HideFEActionPreview,
			ShowFERemainingActions,
			HideFERemainingActions,
			RequestUltimate,
			PowerUpScreenPreviewInfo,
			Fire,
			Hit,
			Glance,
			Death,
			Buff,
			Debuff,
			RequestUIState,
			PlaySFX,
			PlayMusic,
			ShowNetworkActivityOverlay,
			HideNetworkActivityOverlay,
			Count
		}

		/// <summary>
		/// One multicast delegate per event type. An entry can hold null after its last callback is
		/// removed, and AddListener handles that case.
		/// </summary>
		private static Dictionary<ImmediateEventManager.ImmediateEventType, ImmediateEventManager.OnEvent> l_listeners = new Dictionary<ImmediateEventManager.ImmediateEventType, ImmediateEventManager.OnEvent>();

		public static void AddListener(ImmediateEventManager.ImmediateEventType eventType, ImmediateEventManager.OnEvent callback)
		{
			if (ImmediateEventManager.l_listeners.ContainsKey(eventType))
			{
				if (ImmediateEventManager.l_listeners[eventType] != null)
				{
					// Adding the same callback twice registers it twice, so it runs twice per
					// event.
					ImmediateEventManager.l_listeners[eventType] = (ImmediateEventManager.OnEvent)Delegate.Combine(ImmediateEventManager.l_listeners[eventType], callback);
				}
				else
				{
					ImmediateEventManager.l_listeners[eventType] = callback;
				}
			}
			else
			{
				ImmediateEventManager.l_listeners[eventType] = callback;
			}
		}

		public static void RemoveListener(ImmediateEventManager.ImmediateEventType eventType, ImmediateEventManager.OnEvent callback)
		{
			if (ImmediateEventManager.l_listeners.ContainsKey(eventType))
			{
				// Delegate.Remove drops the last matching occurrence and returns null when nothing
				// is left.
				ImmediateEventManager.l_listeners[eventType] = (ImmediateEventManager.OnEvent)Delegate.Remove(ImmediateEventManager.l_listeners[eventType], callback);
			}
		}

		public static void SendEvent(ImmediateEventManager.ImmediateEventType eventType)
		{
			ImmediateEventManager.SendEvent(eventType, null);
		}

		public static void SendEvent(ImmediateEventManager.ImmediateEventType eventType, string id, object value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			// Builds a one-entry argument dictionary; id must be non-null for Dictionary.Add.
			dictionary.Add(id, value);
			ImmediateEventManager.SendEvent(eventType, dictionary);
		}

		public static void SendEvent(ImmediateEventManager.ImmediateEventType eventType, Dictionary<string, object> args)
		{
			ImmediateEventManager.OnEvent onEvent = null;
			// Sending a type with no entry, or with a null entry, does nothing.
			if (ImmediateEventManager.l_listeners.TryGetValue(eventType, out onEvent) && onEvent != null)
			{
				onEvent(eventType, args);
			}
		}
	}
}
