/*
 * Runs an action on a long-running background loop at most once per refreshThrottle milliseconds,
 * and only when RequestTask has flagged it since the last run, so bursts of requests collapse into
 * one call. The flags are plain fields shared between callers and the loop. StopTask, Dispose or
 * the cancellation token end the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Utils
{
    public class Debouncer
    {
        private bool refreshRequested = false;
        private Task? refreshTask;
        private readonly CancellationToken cancellationToken;
        private bool quitRefreshTask = false;
        private Action action;
        private readonly int refreshThrottle;

        public Debouncer(Action action, int refreshThrottle, CancellationToken cancellationToken)
        {
            this.action = action;
            this.refreshThrottle = refreshThrottle;
            this.cancellationToken = cancellationToken;
            StartTask();
        }

        private void StartTask()
        {
            refreshTask = new Task(async () =>
            {
                try
                {
                    while (!quitRefreshTask)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        await Task.Delay(refreshThrottle, cancellationToken);

                        try
                        {
                            if (refreshRequested)
                            {
                                // The flag is cleared before the call, so a request made while the
                                // action runs triggers another run on the next tick instead of
                                // being lost. On failure the flag is set again, so the action is
                                // retried after the error is logged.
                                refreshRequested = false;
                                try
                                {
                                    action?.Invoke();
                                }
                                catch (Exception)
                                {
                                    refreshRequested = true;
                                    throw;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CoreGlobals.Logger.Error("Debouncer -> refreshtask -> innerLoop", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation, whether from ThrowIfCancellationRequested or from the delay,
                    // ends the loop without logging; other errors are logged.
                    if (ex is not OperationCanceledException)
                    {
                        CoreGlobals.Logger.Error("Debouncer -> refreshtask", ex);
                    }
                }
            }, cancellationToken, TaskCreationOptions.LongRunning);

            refreshTask.Start();

        }

        public void RequestTask()
        {
            refreshRequested = true;
        }

        public void StopTask()
        {
            if (refreshTask != null)
            {
                // The loop reads this flag only at the start of each iteration, so a delay already
                // in progress still runs out first.
                quitRefreshTask = true;
                refreshTask.Wait();
            }
        }

        public void Dispose()
        {
            StopTask();
            action = null;
            refreshTask = null;
        }
    }
}
