using System.Timers;

namespace ObreLix.Utils
{
    /// <summary>
    /// Contract of <see cref="TimerWrapper"/>.
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// The same member shapes as System.Timers.Timer, with Elapsed typed ElapsedEventHandler.
        /// </summary>
        event ElapsedEventHandler Elapsed;

        bool Enabled { get; set; }

        double Interval { get; set; }

        bool AutoReset { get; set; }

        void Start();

        void Stop();
    }
}
