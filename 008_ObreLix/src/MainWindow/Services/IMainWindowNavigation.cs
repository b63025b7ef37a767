using System;

namespace ObreLix.MainWindow.Services
{
    /// <summary>
    /// Navigation between the start page and project pages through callbacks set by the main
    /// window.
    /// </summary>
    public interface IMainWindowNavigation
    {
        /// <summary>
        /// Callback for navigation to start page.
        /// </summary>
        Action OnNavigationToStartPage { get; set; }
        
        /// <summary>
        /// Navigates to start page.
        /// </summary>
        void OpenStartPage();

        /// <summary>
        /// Callback for navigation to created project page.
        /// </summary>
        Action OnNavigationToCreatedProject { get; set; }

        /// <summary>
        /// Callback for navigation to existing project page.
        /// </summary>
        Action<string, bool> OnNavigationToExistingProject { get; set; }

        /// <summary>
        /// Opens existing project (and loads it from disk if needed)
        /// </summary>
        /// <param name="projectId">Project identifier</param>
        /// <param name="existing">If the project was already existed or not</param>
        void OpenExistingProject(string projectId, bool existing);


        /// <summary>
        /// Opens the window for creating a new project.
        /// </summary>
        void OpenNewProjectWindow();
    }
}
