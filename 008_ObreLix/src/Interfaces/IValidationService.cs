namespace ObreLix.Interfaces
{
    /// <summary>
    /// Checks project names and locations before a project is created or moved.
    /// </summary>
    public interface IValidationService
    {
        /// <summary>
        /// Checks if the project name is valid and doesn't conflict
        /// with existed project.
        /// </summary>
        /// <param name="projectName">Project name to check.</param>
        /// <param name="projectPath">Path to save project in</param>
        /// <param name="validationMessage">The validation message, empty if valid</param>
        /// <returns>True if name is valid.</returns>
        bool IsProjectNameValid(string projectName, string projectPath, out string validationMessage);

        /// <summary>
        /// Checks if the project location is valid and not null
        /// </summary>
        /// <param name="projectLocationPath">Project location</param>
        /// <param name="validationMessage">The validation message, empty if valid</param>
        /// <returns>True if location is valid.</returns>
        bool IsProjectLocationValid(string projectLocationPath, out string validationMessage);

        /// <summary>
        /// Sanitizes the project name from invalid characters
        /// </summary>
        /// <param name="projectName">Project name to sanitize</param>
        /// <returns>Sanitized project name</returns>
        string GetSanitizedProjectName(string projectName);
    }
}
