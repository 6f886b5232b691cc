/*
 * Runs a state machine whose states hold ordered, condition-guarded transitions. Update keeps
 * taking transitions until none fires, so a chain completes in one call; each step runs the old
 * state's OnExit, swaps CurrentState, then runs the new state's OnEnter.
 */
namespace Astralia.Fsm
{
    public class StateMachine<T>
    {
        public StateMachine(State<T> currentState)
        {
            CurrentState = currentState;
        }

        public State<T> CurrentState { get; set; }

        public void Update()
        {
            do
            {

            } while (MoveToNext());
        }

        private bool MoveToNext()
        {
            // The first transition in list order whose condition holds wins.
            for (int i = 0; i < CurrentState.Transitions.Count; i++)
            {
                Transition<T> transition = CurrentState.Transitions[i];
                if (transition.Condition.Invoke())
                {
                    if (CurrentState.OnExit != null)
                    {
                        CurrentState.OnExit.Invoke();
                    }
                    CurrentState = transition.NextState;
                    if (CurrentState.OnEnter != null)
                    {
                        CurrentState.OnEnter.Invoke();
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
