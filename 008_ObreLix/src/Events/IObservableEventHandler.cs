using System;

namespace ObreLix.Events
{
    /// <summary>
    /// Observable Interface for <see cref="IObservableEventHandler"/>
    /// </summary>
    public interface IObservableEventHandler : IObservable<EventType>
    {
        /// <summary>
        /// Mechanism to broadcast an event to all observers
        /// </summary>
        /// <param name="sequence"><see cref="EventSequence"/></param>
        /// <param name="type"><see cref="EventType"/></param>
        void Notify(EventSequence sequence, EventType type);

        /// <summary>
        /// Un-Subscribes the observer for a specified type
        /// of event.
        /// </summary>
        /// <param name="observer">An observer that can listen to any type of event.</param>
        void Unsubscribe(IObserver<EventType> observer);
    }
}
