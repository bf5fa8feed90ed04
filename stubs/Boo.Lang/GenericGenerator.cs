// Replacement for Boo.Lang.GenericGenerator<T> and GenericGeneratorEnumerator<T>, the bases of coroutines compiled from UnityScript.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Boo.Lang
{
	// A generator hands out a fresh enumerator for each run; the compiled code overrides GetEnumerator.
	[Serializable]
	public abstract class GenericGenerator<T> : IEnumerable<T>
	{
		public abstract IEnumerator<T> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	// The compiled code overrides MoveNext as a switch on _state (0 on the first call) and
	// returns Yield(next state, value) or YieldDefault(next state) to hand out the next value.
	[Serializable]
	public abstract class GenericGeneratorEnumerator<T> : IEnumerator<T>
	{
		protected int _state;

		protected T _current;

		public T Current
		{
			get { return _current; }
		}

		object IEnumerator.Current
		{
			get { return _current; }
		}

		public abstract bool MoveNext();

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
		}

		protected bool Yield(int state, T value)
		{
			_state = state;
			_current = value;
			return true;
		}

		protected bool YieldDefault(int state)
		{
			_state = state;
			_current = default(T);
			return true;
		}
	}
}
