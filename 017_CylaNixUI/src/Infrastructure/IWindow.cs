/*
 * Window abstraction that exposes only Close, so callers can close a window without further
 * access.
 */
namespace CylaNix.UI.Infrastructure
{
    public interface IWindow
    {
        void Close();
    }
}
