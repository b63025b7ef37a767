/*
 * Holds the revert-migration dialog's choice between restoring legacy XML and restoring a failed
 * migration, and preselects and labels the recommended option. RevertCommand sets Accepted and
 * then runs CloseCommand, which the owning window has to assign. Accepted stays false if the
 * dialog closes any other way.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CylaNix.UI.Infrastructure;

namespace CylaNix.UI.RevertMigration
{
    public class RevertMigrationWindowViewModel : ObservableObject, IClosableViewModel
    {
        public bool RestoreLegacyXml { get; set; }
        public bool RestoreFailedMigration { get; set; }
        public string RestoreLegacyXmlButtonText { get; set; } = "Restore legacy xml";
        public string RestoreFailedMigrationButtonText { get; set; } = "Restore failed migration";

        public ICommand RevertCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        
        public bool Accepted { get; set; }

        /// <summary>
        /// Any other recommended type leaves both flags false and both labels unchanged; e.g.
        /// RestoreLegacyXml gives the label "Restore legacy xml (Recommended)".
        /// </summary>
        public RevertMigrationWindowViewModel(RevertMigrationType recommendedRevertType)
        {
            if (recommendedRevertType == RevertMigrationType.RestoreLegacyXml)
            {
                RestoreLegacyXml = true;
                RestoreLegacyXmlButtonText += " (Recommended)";
            }
            else if (recommendedRevertType == RevertMigrationType.RestoreFailedMigration)
            {
                RestoreFailedMigration = true;
                RestoreFailedMigrationButtonText += " (Recommended)";
            }

            RevertCommand = new RelayCommand(Revert);
        }

        private void Revert()
        {
            Accepted = true;
            // The null-conditional call means acceptance is still recorded when no close command
            // has been assigned.
            CloseCommand?.Execute(null);
        }
    }
}
