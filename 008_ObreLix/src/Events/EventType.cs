namespace ObreLix.Events;

/// <summary>
/// Type of Event for <see cref="IObservableEventHandler"/>
/// </summary>
public enum EventType
{
    /// <summary>
    /// None is the default value of the enum, so an unset event type reads as None.
    /// </summary>
    None,
    IndexSelection, 
    CalculatorSelection,
    ExecuteEditCalculation,
    CancelEditCalculation,
}
