// Stands in for the Unity engine: MonoBehaviour, coroutines and what they yield.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, live;
		[NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if(!game_object.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string method_name, object value = null)
		{
			MethodInfo m = Engine.Message(GetType(), method_name, value == null ? 0 : 1);
			return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
		}

		public void StopCoroutine(Coroutine routine)
		{
			if(routine != null) routine.Finish();
		}

		public void StopAllCoroutines()
		{
			foreach(Coroutine c in coroutines.ToArray()) c.Finish();
		}

		// Calls a Unity message (Awake, Update...) if the script has it; an exception is logged and the frame goes on.
		internal void Send(string message, params object[] args)
		{
			MethodInfo m = Engine.Message(GetType(), message, args.Length);
			if(m == null) return;
			try {
				if(m.Invoke(this, args.Length == 0 ? null : args) is IEnumerator routine) StartCoroutine(routine);
			} catch(TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		Coroutine waiter;
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		float resume_time;
		int yield_frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		// Ready to go on in this pass (the frame's coroutine pass, or its end).
		internal bool Ready(bool end_of_frame)
		{
			if(wait is WaitForEndOfFrame) return end_of_frame;
			if(end_of_frame || Time.frameCount <= yield_frame) return false;
			if(wait is WaitForSeconds) return Time.time + 1E-04f >= resume_time;
			if(wait is Coroutine c) return c.done;
			if(wait is AsyncOperation op) return op.isDone;
			return true;
		}

		// Runs until the next yield; a yielded IEnumerator runs nested, as in Unity.
		internal void Step()
		{
			while(!done) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch(Exception e) {
					Debug.LogException(e);
					Finish();
					return;
				}
				if(done) return;
				if(!more) {
					stack.Pop();
					if(stack.Count == 0) {
						Finish();
						// The coroutine waiting for this one goes on in the same frame, as in Unity.
						if(waiter != null && !waiter.done && !waiter.owner.destroyed) waiter.Step();
					}
					continue;
				}
				wait = top.Current;
				if(wait is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				yield_frame = Time.frameCount;
				if(wait is Coroutine c && !c.done) c.waiter = this;
				if(wait is WaitForSeconds w) resume_time = Time.time + w.seconds;
				return;
			}
		}

		internal void Finish()
		{
			done = true;
			owner.coroutines.Remove(this);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> on_completed;
		internal Action work;

		public bool isDone { get; private set; }

		// A handler added after completion is called at once, as in Unity.
		public event Action<AsyncOperation> completed
		{
			add { if(isDone) value(this); else on_completed += value; }
			remove { on_completed -= value; }
		}

		internal void Complete()
		{
			work?.Invoke();
			isDone = true;
			// A script's handler that throws is logged, as in Unity.
			try {
				on_completed?.Invoke(this);
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}
	}
}
