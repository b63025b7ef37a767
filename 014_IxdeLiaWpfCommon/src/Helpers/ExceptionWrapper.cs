/*
 * Runs a delegate and, if it throws, logs the exception through Services.GetLogger under the
 * calling member's name instead of rethrowing. When no logger is set, the exception is dropped
 * silently.
 */
using System;
using System.Runtime.CompilerServices;

namespace IxdeLia.Wpf.Common.Helpers
{
    public static class ExceptionWrapper
    {
        public static void Wrap(Action action, [CallerMemberName] string callerName = "")
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Services.GetLogger?.Invoke()?.Error(callerName, ex);
            }
        }

        public static T Wrap<T>(Func<T> func, [CallerMemberName] string callerName = "")
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                Services.GetLogger?.Invoke()?.Error(callerName, ex);
                // A failed call yields default(T): null for a reference type and 0 for an int.
                return default;
            }
        }


    }
}
