/*
 * Backs the settings window. On construction it reads feature availability from the license
 * service and the code toggle, then loads stored settings into bindable properties. When document
 * retention is available, it also creates a retention sub-view-model whose validation drives
 * CanBeSaved. The OK command copies the properties into a SettingsDto, saves it through the
 * settings provider and closes the window, while Cancel only closes. Edits stay in memory until OK
 * is pressed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.Domain.Enums;
using QualeZo.Services.License;
using QualeZo.Services.License.Enums;
using QualeZo.Services.Settings;
using CylaNix.UI.Infrastructure;
using CylaNix.UI.Settings.Components;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CylaNix.UI.Settings
{
    [ExcludeFromCodeCoverage]
    public class SettingsMenuViewModel : ObservableObject
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly ILicenseValidationService licenseValidationService;
        private readonly CodeToggles codeToggles;
        /// <summary>
        /// Starts true, so saving is allowed until the retention sub-view-model reports a
        /// validation change.
        /// </summary>
        private bool canBeSaved = true;

        public SettingsMenuViewModel(ISettingsProvider settingsProvider, ILicenseValidationService licenseValidationService, CodeToggles codeToggles)
        {
            this.settingsProvider = settingsProvider;
            this.licenseValidationService = licenseValidationService;
            this.codeToggles = codeToggles;
            // DocumentRetention must exist before Initialize runs, because Initialize writes the
            // stored retention values into it.
            if (IsDocumentRetentionEnabled())
            {
                DocumentRetention = new DocumentRetentionSettingsViewModel();
                // Subscribing before Initialize means any ValidationChanged raised while the
                // stored values are assigned already reaches UpdateValidation.
                DocumentRetention.ValidationChanged += UpdateValidation;
            }

            OnOkButtonClick = new RelayCommand<IWindow>(OkButtonClicked);
            OnCancelButtonClick = new RelayCommand<IWindow>(CancelButtonClick);
            Initialize();
        }

        public bool OpenDocumentViewerOnStartup { get; set; }

        public bool AutoOcr { get; set; }

        public bool UseCtrlVForPictures { get; set; }

        public bool NotificationForLearningTrack { get; set; }

        public bool EmbedDocumentsInWorkbook { get; set; }

        public bool EnableTableSnipSuggestions { get; set; }

        public bool LearningTrackEnabled { get; set; }

        /// <summary>
        /// Null unless document retention was enabled at construction; each use is guarded by
        /// HasDocumentDeletion, which comes from the same check.
        /// </summary>
        public DocumentRetentionSettingsViewModel DocumentRetention { get; }

        public bool HasDocumentManagement { get; private set; }

        public bool HasTableSnip { get; private set; }

        public bool HasDocumentDeletion { get; private set; }

        public bool HasAnyWorkbookFeature { get; private set; }

        /// <summary>
        /// Follows the retention sub-view-model's IsValid; stays true when document deletion is
        /// unavailable.
        /// </summary>
        public bool CanBeSaved
        {
            get { return canBeSaved; }
            set { SetProperty(ref canBeSaved, value); }
        }

        public ICommand OnOkButtonClick { get; }

        public ICommand OnCancelButtonClick { get; }

        private void Initialize()
        {
            HasDocumentManagement = licenseValidationService.IsReadOnlyOrEnabled(Feature.DocumentManagement);
            HasTableSnip = licenseValidationService.IsReadOnlyOrEnabled(Feature.TableSnip);
            // Re-evaluates the constructor's condition, so it matches whether DocumentRetention
            // was created as long as the toggle and license answers don't change between the two
            // calls.
            HasDocumentDeletion = IsDocumentRetentionEnabled();
            var settings = settingsProvider.GetSettings();
            OpenDocumentViewerOnStartup = settings.OpenDocumentViewerOnStartup;
            AutoOcr = settings.AutoOCR;
            UseCtrlVForPictures = settings.UseCtrlVForPictures;
            NotificationForLearningTrack = settings.NotificationForLearningTrack;
            EmbedDocumentsInWorkbook = settings.EmbedDocumentsInWorkbook;
            EnableTableSnipSuggestions = settings.EnableTableSnipSuggestions;
            LearningTrackEnabled = settings.LearningTrackEnabled;

            if (HasDocumentDeletion)
            {
                DocumentRetention.ApplyToFutureDocuments = settings.ApplyToFutureDocuments;
                DocumentRetention.ArchiveDate = settings.ArchiveDate;
                DocumentRetention.SelectedRetentionType = settings.RetentionType;
            }

            // True when at least one of the three workbook features is available; e.g. with only
            // TableSnip licensed it is still true.
            HasAnyWorkbookFeature = HasDocumentManagement || HasTableSnip || HasDocumentDeletion;
        }

        private void OkButtonClicked(IWindow window)
        {
            var settings = new SettingsDto
            {
                OpenDocumentViewerOnStartup = OpenDocumentViewerOnStartup,
                AutoOCR = AutoOcr,
                UseCtrlVForPictures = UseCtrlVForPictures,
                NotificationForLearningTrack = NotificationForLearningTrack,
                EmbedDocumentsInWorkbook = EmbedDocumentsInWorkbook,
                EnableTableSnipSuggestions = EnableTableSnipSuggestions,
                LearningTrackEnabled = LearningTrackEnabled
            };
            // Without document deletion, the DTO's retention fields keep false, null and the
            // enum's default value.
            if (HasDocumentDeletion)
            {
                settings.ArchiveDate = DocumentRetention.ArchiveDate;
                settings.RetentionType = DocumentRetention.SelectedRetentionType;
                settings.ApplyToFutureDocuments = DocumentRetention.ApplyToFutureDocuments;
            }

            // Saves before closing; a null window still gets its settings saved, but nothing is
            // closed.
            settingsProvider.SaveSettings(settings);
            window?.Close();
        }

        /// <summary>
        /// Discards edits, since nothing has been written to the settings provider.
        /// </summary>
        private void CancelButtonClick(IWindow window)
        {
            window?.Close();
        }

        private void UpdateValidation(object sender, EventArgs eventArgs)
        {
            // The guard keeps DocumentRetention, which is null otherwise, from being dereferenced.
            if (HasDocumentDeletion)
            {
                CanBeSaved = DocumentRetention.IsValid;
            }
        }

        /// <summary>
        /// Requires both the DocumentRetention code toggle and DocumentDeletion license
        /// availability. A null toggle object or license service makes this method return false.
        /// </summary>
        private bool IsDocumentRetentionEnabled()
        {
            var isDocumentRetentionToggleEnabled = codeToggles?.DocumentRetention ?? false;
            var isFeatureAvailable = licenseValidationService?.IsReadOnlyOrEnabled(Feature.DocumentDeletion) ?? false;
            return isDocumentRetentionToggleEnabled && isFeatureAvailable;
        }
    }
}
