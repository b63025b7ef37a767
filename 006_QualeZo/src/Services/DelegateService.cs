namespace QualeZo.Services
{
    /// <summary>
    /// Holds a delegate type for callbacks that take one string message.
    /// </summary>
    public static class DelegateService
    {
        public delegate void SetStringValueDelegate(string message);
    }
}
