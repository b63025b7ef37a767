/*
 * Window and dialog operations behind an interface, implemented by WindowService with WPF windows.
 */
using System;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Interfaces
{
    public interface IWindowService
    {
        WindowHandler CreateModalProgressWindow(string title, string message, Action afterCancelAction);
        void ShowMessageBox(string title, string message);
        void ShowAccessRestrictedPopUp(string restrictedFolders);
    }
}
