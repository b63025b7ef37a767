/*
 * Keeps a set of observers of EventType and pushes events to them through Notify, logging each
 * change of subscription and each notification. Subscribe hands back an Unsubscriber that holds
 * this same set, so disposing it or calling Unsubscribe removes the observer. Duplicate
 * subscriptions are ignored because the set keeps each observer at most once.
 */
using ObreLix.Services.Logging;
using System;
using System.Collections.Generic;

namespace ObreLix.Events
{
    public class ObservableEventHandler : IObservableEventHandler, IObservable<EventType>
    {
        private readonly ILogger logger;
        private readonly HashSet<IObserver<EventType>> observers = new HashSet<IObserver<EventType>>();

        public ObservableEventHandler(ILogger _logger)
        {
            logger = _logger;
        }

        public IDisposable Subscribe(IObserver<EventType> observer)
        {
            // A null observer is not stored, and the caller gets null instead of a disposable.
            if (observer == null)
            {
                return null;
            }

            if (!observers.Contains(observer))
            {
                observers.Add(observer);
                logger?.Log(new LogEntry(severity: LoggingEventType.Information,
                    msg: "Executed $Subscribe command.",
                    ex: null));
            }

            // A new Unsubscriber is returned even when the observer was already subscribed, and
            // disposing any of them removes that single entry.
            return new Unsubscriber<EventType>(observers, observer);
        }
        public void Unsubscribe(IObserver<EventType> observer)
        {
            if (observers.Contains(observer))
            {
                observers.Remove(observer);
                logger?.Log(new LogEntry(severity: LoggingEventType.Information,
                    msg: "Executed $Unsubscribe command.",
                    ex: null));
            }
        }

        public void Notify(EventSequence sequence, EventType type)
        {
            // Notify iterates a copy of the set, so an observer may unsubscribe inside OnNext or
            // OnCompleted without disturbing the loop.
            foreach (IObserver<EventType> observer in new List<IObserver<EventType>>(observers))
            {
                // Only OnNext and OnCompleted reach observers. Any other sequence value notifies
                // nobody but is still logged after the loop.
                if (sequence == EventSequence.OnNext)
                {
                    observer.OnNext(type);
                }
                else if (sequence == EventSequence.OnCompleted)
                {
                    observer.OnCompleted();
                }
            }
            logger?.Log(new LogEntry(severity: LoggingEventType.Information,
                msg: "Executed $Notify command.",
                ex: null));
        }

        /// <summary>
        /// This counts distinct observers, since duplicate subscriptions were never added.
        /// </summary>
        public int Count()
        {
            return observers.Count;
        }
    }
}
