/*
 * Declares one yes-or-no check of whether the application is ready.
 */
namespace IxdeLia.Storage.Sheets
{
    public interface ICheckApplicationReady
    {
        bool IsApplicationReady();
    }
}
