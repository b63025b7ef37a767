namespace ObreLix.Models.Enum
{
    /// <summary>
    /// Operator of a calculator step; None (the default) means no operator.
    /// </summary>
    public enum ArithmeticOperator
    {
        None,
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Percentage,
        Equal
    }
}
