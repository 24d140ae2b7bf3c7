/*
 * A list-backed stack whose top is the last entry. PeekFirst reads the bottom, and enumeration
 * runs from bottom to top. PeekFirst, PeekLast and Pop throw on an empty stack, so callers check
 * Count first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuasaDex.Core.Droid
{
	internal class NMStack<T> : IEnumerable<T>, IEnumerable
	{
		private IList<T> _entries = new List<T>();

		public int Count => _entries.Count;

		public NMStack()
		{
		}

		public NMStack(IEnumerable<T> entries)
		{
			// Copies the sequence, so later changes to the source do not affect the stack.
			_entries = new List<T>(entries);
		}

		public void Push(T entry)
		{
			_entries.Add(entry);
		}

		public T PeekFirst()
		{
			return _entries.First();
		}

		public T PeekLast()
		{
			return _entries.Last();
		}

		public T Pop()
		{
			int index = _entries.Count - 1;
			T result = _entries[index];
			_entries.RemoveAt(index);
			return result;
		}

		public void Clear()
		{
			_entries.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _entries.GetEnumerator();
		}
	}
}
