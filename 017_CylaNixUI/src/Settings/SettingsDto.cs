/*
 * Carries the values the settings menu saves. When the OK handler builds it,
 * ApplyToFutureDocuments, ArchiveDate and RetentionType are filled only if document deletion is
 * available; otherwise they keep their defaults.
 */
using System;
using IxdeLia.Domain.Enums;

namespace CylaNix.UI.Settings
{
    public class SettingsDto
    {
        public bool OpenDocumentViewerOnStartup { get; set; }

        public bool AutoOCR { get; set; }

        public bool UseCtrlVForPictures { get; set; }

        public bool NotificationForLearningTrack { get; set; }

        public bool LearningTrackEnabled { get; set; }

        public bool EmbedDocumentsInWorkbook { get; set; }

        public bool EnableTableSnipSuggestions { get; set; }

        public bool ApplyToFutureDocuments { get; set; }

        public DateTime? ArchiveDate { get; set; }

        public RetentionType RetentionType { get; set; }
    }
}
