using System;

namespace Astralia.Fsm
{
    public class Transition<T>
    {
        public Transition(State<T> nextState, Func<bool> condition) { throw new NotImplementedException(); }
        public State<T> NextState { get; private set; }
        public Func<bool> Condition { get; private set; }
    }
}
