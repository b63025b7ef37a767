using System;
using System.Collections.Generic;

namespace ObreLix.Events
{
    /// <summary>
    /// Removes the observer directly from the handler's shared set; removal is not logged, unlike
    /// Unsubscribe.
    /// </summary>
    public class Unsubscriber<EventType> : IDisposable
    {
        private readonly HashSet<IObserver<EventType>> observers;
        private readonly IObserver<EventType> observer;
        private bool disposed;

        public Unsubscriber(HashSet<IObserver<EventType>> observers, IObserver<EventType> observer)
        {
            this.observers = observers;
            this.observer = observer;
        }
        public void Dispose()
        {
            Dispose(true); // Dispose of the managed resources
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Parameter introduced to distinguish whether object is disposed from dispose method or destructor
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            // No finalizer is declared, so disposing is always true here in practice.
            if (disposing)
            {
                if (observers.Contains(observer))
                {
                    observers.Remove(observer);
                }
            }
            //Mark as disposed now
            disposed = true;
        }
    }


}
