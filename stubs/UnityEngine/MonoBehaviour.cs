// Plain stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onState, started;
		internal List<Coroutine> routines;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (!go.activeInHierarchy || destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = this, routine = routine };
			(routines ??= new List<Coroutine>()).Add(co);
			Engine.coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			var m = Engine.FindMethod(GetType(), methodName, 0);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(m.Invoke(this, null) as IEnumerator);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.PendingInvoke { owner = this, name = methodName, due = Time.time + time });
		}

		public void CancelInvoke(string methodName)
		{
			Engine.invokes.RemoveAll(i => i.owner == (object)this && i.name == methodName);
		}

		internal void StopRoutines()
		{
			if (routines != null)
			{
				foreach (Coroutine co in routines)
				{
					co.done = true;
				}
				routines.Clear();
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object wait;
		internal int waitFrame;
		internal float until;
		internal List<Coroutine> waiters;

		internal Coroutine()
		{
		}

		// Runs the routine to its next yield and records what it waits for.
		internal void Step()
		{
			if (done)
			{
				return;
			}
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (done)
			{
				return;
			}
			if (!more)
			{
				done = true;
				owner.routines?.Remove(this);
				if (waiters != null)
				{
					foreach (Coroutine w in waiters.ToArray())
					{
						if (!w.done && w.wait == this)
						{
							w.Step();
						}
					}
				}
				return;
			}
			wait = routine.Current;
			waitFrame = Engine.frame;
			if (wait is WaitForSeconds s)
			{
				until = Time.time + s.seconds;
			}
			else if (wait is WaitForSecondsRealtime r)
			{
				until = Time.realtimeSinceStartup + r.seconds;
			}
			else if (wait is IEnumerator nested)
			{
				wait = owner.StartCoroutine(nested);
			}
			if (wait is Coroutine c)
			{
				if (c.done)
				{
					wait = null;
				}
				else
				{
					(c.waiters ??= new List<Coroutine>()).Add(this);
				}
			}
		}

		internal bool Ready(bool endOfFrame)
		{
			if (wait is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || wait is Coroutine || waitFrame >= Engine.frame)
			{
				return false;
			}
			if (wait is WaitForSeconds)
			{
				return Time.time >= until;
			}
			if (wait is WaitForSecondsRealtime)
			{
				return Time.realtimeSinceStartup >= until;
			}
			if (wait is AsyncOperation op)
			{
				return op.isDone;
			}
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal float seconds;

		public WaitForSecondsRealtime(float time)
		{
			seconds = time;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Only isDone exists here, and it is set when a pending load or unload runs. Unity's
		/// AsyncOperation also has progress, allowSceneActivation and a completed event.
		/// </summary>
		public bool isDone { get; internal set; }
	}
}
