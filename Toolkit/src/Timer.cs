namespace Toolkit
{
    /// <summary>
    /// Counts elapsed time towards a duration. Once the duration is reached the timer stops
    /// running and stays ready until it is restarted.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// A stopped timer with no duration; it is not ready until started.
        /// </summary>
        public Timer()
            : this(0, false)
        {
        }

        /// <summary>
        /// A timer that starts running at once.
        /// </summary>
        public Timer(float duration)
            : this(duration, true)
        {
        }

        public Timer(float duration, bool running)
        {
            TotalDuration = duration;
            Running = running;
        }

        public bool IsReady { get; private set; }

        public bool Running { get; private set; }

        /// <summary>
        /// Time counted since the last restart.
        /// </summary>
        public float CurrentDuration { get; private set; }

        public float TotalDuration { get; private set; }

        /// <summary>
        /// Share of the duration that has passed, from 0 to 1. A timer without duration counts as
        /// complete once it is ready.
        /// </summary>
        public float PercentComplete
        {
            get
            {
                if (TotalDuration <= 0)
                {
                    return IsReady ? 1 : 0;
                }
                float percent = CurrentDuration / TotalDuration;
                return percent > 1 ? 1 : percent;
            }
        }

        public void Update(float elapsedTime)
        {
            if (!Running)
            {
                return;
            }
            CurrentDuration += elapsedTime;
            if (CurrentDuration >= TotalDuration)
            {
                CurrentDuration = TotalDuration;
                IsReady = true;
                Running = false;
            }
        }

        public void Restart()
        {
            CurrentDuration = 0;
            IsReady = false;
            Running = true;
        }

        public void Start(float duration)
        {
            TotalDuration = duration;
            Restart();
        }

        public void Stop()
        {
            Running = false;
        }

        public void ForceReady()
        {
            CurrentDuration = TotalDuration;
            IsReady = true;
            Running = false;
        }
    }
}
