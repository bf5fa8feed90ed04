// Replacement for UnityScript.Lang.Array (the UnityScript runtime): the untyped, growable array of UnityScript.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang
{
	[Serializable]
	public class Array : IEnumerable
	{
		private List<object> items;

		public Array(params object[] values)
		{
			items = new List<object>(values);
		}

		public int length
		{
			get { return items.Count; }
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
