/*
 * List-backed stack whose top is the last list element. Pop, Peek and PeekRoot return default(T)
 * on an empty stack instead of throwing, so a stored default value can't be told apart from
 * emptiness without IsEmpty.
 */
using System;
using System.Collections.Generic;

namespace Prilalio
{
	public class Stack<T>
	{
		private List<T> _stack = new List<T>();

		public Stack()
		{
		}

		public void Push(T obj)
		{
			this._stack.Add(obj);
		}

		public T Pop()
		{
			T result = default(T);
			if (this._stack.Count > 0)
			{
				result = this._stack[this._stack.Count - 1];
				// Remove the top element by its index so earlier equal values stay in place.
				this._stack.RemoveAt(this._stack.Count - 1);
			}
			return result;
		}

		public T Peek()
		{
			T result = default(T);
			if (this._stack.Count > 0)
			{
				result = this._stack[this._stack.Count - 1];
			}
			return result;
		}

		public T PeekRoot()
		{
			T result = default(T);
			if (this._stack.Count > 0)
			{
				// The root is the first element pushed that hasn't been popped.
				result = this._stack[0];
			}
			return result;
		}

		public void Clear()
		{
			this._stack.Clear();
		}

		public bool IsEmpty()
		{
			return this._stack.Count <= 0;
		}

		public int Count()
		{
			return this._stack.Count;
		}
	}
}
