/*
 * Measures elapsed time from construction until MarkFinished and logs it under the given name at
 * Info level when a logger is present.
 */
using log4net;
using System.Diagnostics;

namespace QualeZo.Utils;

public class ExecutionTimer
{
    private readonly string name;
    private readonly Stopwatch sw;
    private readonly ILog? log;

    /// <summary>
    /// Timing starts here, with no separate start call.
    /// </summary>
    public ExecutionTimer(string name, ILog? log)
    {
        this.name = name;
        this.log = log;
        sw = new Stopwatch();
        sw.Start();
    }

    /// <summary>
    /// Stops the stopwatch and logs a message
    /// </summary>
    public void MarkFinished()
    {
        sw.Stop();
        log?.Info($"MeasuredEvent={name};ElapsedMilliseconds={sw.ElapsedMilliseconds}");
    }
}
