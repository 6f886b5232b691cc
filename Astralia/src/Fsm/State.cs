/*
 * A named state in a generic finite state machine. It carries a caller-defined tag, optional enter
 * and exit callbacks, and an ordered list of transitions guarded by conditions.
 */
using System;
using System.Collections.Generic;

namespace Astralia.Fsm
{
	public class State <T>
	{
		public State (string name, T tag = default(T), Action onEnter = null, Action onExit = null)
		{
			OnEnter = onEnter;
			OnExit = onExit;
			Name = name;
			Tag = tag;
		}

		public string Name { get; private set; }
		public T Tag { get; set; }

		internal readonly System.Collections.Generic.List<Transition<T>> Transitions = new System.Collections.Generic.List<Transition<T>> (8);
		internal readonly Action OnEnter;
		internal readonly Action OnExit;

		public void AddTransition (State<T> nextState, Func<bool> condition)
		{
			// Transitions are kept in the order they are added; the same target state can be added
			// more than once.
			Transitions.Add (new Transition<T> (nextState, condition));
		}

		public override string ToString ()
		{
			return base.ToString () + " [" + Name + "]";
		}
	}
}
