/*
 * Runs actions on the UI thread, which AlertListViewModel needs for updates raised by timers.
 */
using System;

namespace CylaNix.UI.Infrastructure
{
    public interface IDispatcher
    {
        void InvokeOnUiThread(Action action);
    }
}
