using System;

namespace Astralia.Fsm
{
    /// <summary>
    /// Outgoing edge of a state: the machine moves to NextState once Condition holds.
    /// </summary>
    public class Transition<T>
    {
        public Transition(State<T> nextState, Func<bool> condition)
        {
            NextState = nextState;
            Condition = condition;
        }

        public State<T> NextState { get; private set; }
        public Func<bool> Condition { get; private set; }
    }
}
