// Stand-in for the Unity engine (not the engine itself): yield instructions, Coroutine, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stand-in hook (not Unity API): a yielded object implementing this keeps its coroutine waiting while
	/// keepWaiting is true (checked once per frame after Update). WWW, AssetBundle requests and the like implement it.
	/// </summary>
	public interface IEngineWaitable
	{
		bool keepWaiting { get; }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil;

		public WaitForSecondsRealtime(float time) { m_WaitUntil = Time.realtimeSinceStartup + time; }

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntil; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	/// <summary>An asynchronous operation. Subclasses (asset bundle requests...) override isDone/progress or set m_IsDone/m_Progress.</summary>
	public class AsyncOperation : YieldInstruction
	{
		protected internal bool m_IsDone;
		protected internal float m_Progress;

		public virtual bool isDone { get { return m_IsDone; } }

		public virtual float progress { get { return m_IsDone ? 1f : m_Progress; } }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			m_IsDone = true;
			m_Progress = 1f;
			if (completed != null) completed(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, Fixed, EndOfFrame, Coroutine, Custom, Async }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Wait m_Wait;
		internal object m_WaitObject;
		internal double m_Until;
		internal int m_Frame;
		internal long m_FixedStep;
		internal List<Coroutine> m_Waiters;

		internal Coroutine() { }
	}
}
