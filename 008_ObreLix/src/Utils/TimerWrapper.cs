/*
 * Wraps a System.Timers.Timer behind ITimer, passing its Elapsed event, settings and start and
 * stop calls straight through, so callers can work against the interface.
 */
using System.Timers;

namespace ObreLix.Utils
{
    public class TimerWrapper : ITimer
    {
        private readonly Timer timer;

        public TimerWrapper()
        {
            // Uses the timer's defaults: a 100 ms interval, AutoReset true, and not started.
            timer = new Timer();
        }

        public event ElapsedEventHandler Elapsed
        {
            add => timer.Elapsed += value;
            remove => timer.Elapsed -= value;
        }

        public bool Enabled
        {
            get => timer.Enabled;
            set => timer.Enabled = value;
        }

        public double Interval
        {
            get => timer.Interval;
            set => timer.Interval = value;
        }

        public bool AutoReset
        {
            get => timer.AutoReset;
            set => timer.AutoReset = value;
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
