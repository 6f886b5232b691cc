/*
 * Checks the timer's readiness at its duration, that it stays ready afterward, that an idle timer
 * waits for a restart, that Stop pauses it, and that ForceReady completes it.
 */
using Toolkit;
using Xunit;

namespace Astralia.Tests.Toolkit
{
    public class TimerTests
    {
        [Fact]
        public void RunningTimerBecomesReadyAtItsDurationAndStaysReady()
        {
            var timer = new Timer(1f);
            // 0.6 of a one-second duration gives PercentComplete 0.6.
            timer.Update(0.6f);
            Assert.False(timer.IsReady);
            Assert.Equal(0.6f, timer.PercentComplete, 3);

            // The total of 1.2 passes the duration. The timer stops running, and its percentage is
            // capped at 1.
            timer.Update(0.6f);
            Assert.True(timer.IsReady);
            Assert.False(timer.Running);
            Assert.Equal(1f, timer.PercentComplete);

            timer.Update(5f);
            Assert.True(timer.IsReady);
        }

        [Fact]
        public void IdleTimerWaitsForRestart()
        {
            // Built not running, so the 2-second update adds nothing.
            var timer = new Timer(1f, false);
            timer.Update(2f);
            Assert.False(timer.IsReady);

            timer.Restart();
            timer.Update(1f);
            Assert.True(timer.IsReady);

            // Restart clears readiness and sets the elapsed time back to 0.
            timer.Restart();
            Assert.False(timer.IsReady);
            Assert.Equal(0f, timer.CurrentDuration);
        }

        [Fact]
        public void StopHoldsTheTimeAndForceReadyEndsIt()
        {
            var timer = new Timer();
            timer.Start(5f);
            timer.Update(1f);
            // The elapsed time stays at 1 while the timer is stopped, whatever time passes.
            timer.Stop();
            timer.Update(10f);
            Assert.False(timer.IsReady);
            Assert.Equal(1f, timer.CurrentDuration);

            // ForceReady marks the timer complete even though only 1 of 5 seconds has passed.
            timer.ForceReady();
            Assert.True(timer.IsReady);
            Assert.Equal(1f, timer.PercentComplete);
        }
    }
}
