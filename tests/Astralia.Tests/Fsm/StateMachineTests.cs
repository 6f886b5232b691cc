/*
 * Builds a small fighter state machine and checks how Update moves through it. A state entered
 * during an Update has its own transitions tried in that same Update, so one call can pass through
 * several states. Enter and exit actions write to Log, which the tests compare with the expected
 * order.
 */
using System.Collections.Generic;
using Astralia.Fsm;
using Xunit;

namespace Astralia.Tests.Fsm
{
    public class StateMachineTests
    {
        /// <summary>
        /// The fighter's machine as AiFighter builds it: idle, then lead (rally, patrol, attack)
        /// or follow.
        /// </summary>
        private sealed class Fighter
        {
            /// <summary>
            /// Records enter and exit actions in the order they run; states without actions, such
            /// as idle, leave no entry.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            public readonly StateMachine<string> Machine;
            /// <summary>
            /// Flags that the transition conditions read on each Update; tests set them between
            /// calls.
            /// </summary>
            public bool HasLeader, Rallied, HasTarget;

            public Fighter()
            {
                // The arguments are name, tag, enter action and exit action. idle has neither a
                // tag nor actions, and lead has no tag.
                var idle = new State<string>("idle");
                var follow = new State<string>("follow", "Follow", () => Log.Add("enter follow"));
                var lead = new State<string>("lead", null, () => Log.Add("enter lead"));
                var rally = new State<string>("rally", "Rally", () => Log.Add("enter rally"),
                                              () => { Log.Add("exit rally"); Rallied = true; });
                var patrol = new State<string>("patrol", "Patrol", () => Log.Add("enter patrol"));
                var attack = new State<string>("attack", "Attack", () => Log.Add("enter attack"));

                idle.AddTransition(lead, () => !HasLeader);
                idle.AddTransition(follow, () => HasLeader);
                follow.AddTransition(idle, () => !HasLeader);
                lead.AddTransition(rally, () => !Rallied);
                lead.AddTransition(patrol, () => Rallied);
                // Always true, so rally is left in the same Update that enters it.
                rally.AddTransition(patrol, () => true);
                patrol.AddTransition(attack, () => HasTarget);
                attack.AddTransition(patrol, () => !HasTarget);

                Machine = new StateMachine<string>(idle);
            }
        }

        [Fact]
        public void LeaderChainsThroughRallyToPatrolThenAttacksAndReturns()
        {
            var fighter = new Fighter();

            // One Update goes idle, lead, rally, patrol. It stops at patrol because HasTarget is
            // false.
            fighter.Machine.Update();
            Assert.Equal("patrol", fighter.Machine.CurrentState.Name);
            Assert.Equal(new[] { "enter lead", "enter rally", "exit rally", "enter patrol" }, fighter.Log);

            fighter.Machine.Update();
            Assert.Equal("patrol", fighter.Machine.CurrentState.Name);

            fighter.HasTarget = true;
            fighter.Machine.Update();
            // The state's Tag identifies it as well as its Name does.
            Assert.Equal("Attack", fighter.Machine.CurrentState.Tag);

            fighter.HasTarget = false;
            fighter.Machine.Update();
            Assert.Equal("patrol", fighter.Machine.CurrentState.Name);
        }

        [Fact]
        public void FollowerWithoutLeaderBecomesLeaderInOneUpdate()
        {
            // Setting Rallied in advance means the new leader will skip rally.
            var fighter = new Fighter { HasLeader = true, Rallied = true };

            fighter.Machine.Update();
            Assert.Equal("follow", fighter.Machine.CurrentState.Name);

            fighter.HasLeader = false;
            // follow falls back to idle, idle picks lead, and lead picks patrol, all within this
            // one Update.
            fighter.Machine.Update();
            Assert.Equal("patrol", fighter.Machine.CurrentState.Name);
            Assert.Equal(new[] { "enter follow", "enter lead", "enter patrol" }, fighter.Log);
        }
    }
}
