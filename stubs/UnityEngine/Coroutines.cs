// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// A coroutine that yields one waits while keepWaiting holds, asked from that frame's coroutine pass on.
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction {
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal bool done;
		internal int frame = -1;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		double resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready => waitingOn switch {
			Coroutine c => c.done,
			WaitForSeconds _ => Time.now >= resumeAt - 1e-5,
			CustomYieldInstruction y => !y.keepWaiting,
			_ => true
		};

		// Runs until the next yield that has to wait.
		internal void Advance() {
			frame = Engine.frame;
			waitingOn = null;
			while (!done) {
				if (stack.Count == 0) { done = true; return; }
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch { done = true; throw; }
				if (!more) { stack.Pop(); continue; }
				switch (top.Current) {
					// As in Unity, it is first asked after the scripts' Update, never at the yield itself.
					case CustomYieldInstruction y: waitingOn = y; frame = -1; return;
					case IEnumerator nested: stack.Push(nested); continue;
					case Coroutine c when c.done: continue;
					case Coroutine c: waitingOn = c; return;
					case WaitForSeconds w: waitingOn = w; resumeAt = Time.now + w.seconds; return;
					default: return;
				}
			}
		}
	}
}
