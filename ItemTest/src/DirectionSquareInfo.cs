using System.Timers;

namespace ItemTest
{
    /// <summary>
    /// A tag square of the direction display with its entry and exit countdowns. The countdown
    /// events are raised with this object as sender. A disabled square, left over from an earlier
    /// run, raises none.
    /// </summary>
    public class DirectionSquareInfo : TagSquareInfo
    {
        public enum State { Idle, Entering, Exiting, Disabled }

        private readonly Timer entryTimer;
        private readonly Timer exitTimer;
        private State currentState;

        public event ElapsedEventHandler EntryIntervalElapsed;
        public event ElapsedEventHandler ExitIntervalElapsed;

        /// <summary>
        /// The countdowns are in seconds; each fires once per start.
        /// </summary>
        public DirectionSquareInfo(uint entryCountdown, uint exitCountdown)
        {
            entryTimer = new Timer(entryCountdown * 1000.0) { AutoReset = false };
            exitTimer = new Timer(exitCountdown * 1000.0) { AutoReset = false };
            entryTimer.Elapsed += (sender, e) => OnCountdownElapsed(State.Entering, EntryIntervalElapsed, e);
            exitTimer.Elapsed += (sender, e) => OnCountdownElapsed(State.Exiting, ExitIntervalElapsed, e);
        }

        /// <summary>
        /// Disabling stops both countdowns.
        /// </summary>
        public State CurrentState
        {
            get => currentState;

            set
            {
                currentState = value;
                if (value == State.Disabled)
                {
                    entryTimer.Stop();
                    exitTimer.Stop();
                }
            }
        }

        public void StartEntryCountdown()
        {
            StartCountdown(State.Entering, entryTimer);
        }

        /// <summary>
        /// An exit replaces a running entry countdown.
        /// </summary>
        public void StartExitCountdown()
        {
            entryTimer.Stop();
            StartCountdown(State.Exiting, exitTimer);
        }

        private void StartCountdown(State state, Timer timer)
        {
            if (currentState != State.Disabled)
            {
                currentState = state;
                timer.Stop();
                timer.Start();
            }
        }

        private void OnCountdownElapsed(State state, ElapsedEventHandler handler, ElapsedEventArgs e)
        {
            if (currentState == state)
            {
                currentState = State.Idle;
                handler?.Invoke(this, e);
            }
        }
    }
}
