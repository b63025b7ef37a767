/*
 * Declares settable per-workbook settings, such as migrated project identity, embedding,
 * suggestions and nullable retention type and date, plus storing legacy settings from a
 * WorkbookSettingsDto.
 */
using System;
using QualeZo.Models.Settings;

namespace QualeZo.Settings {
  public interface IWorkbookSettings {
    string WorkbookId { get; set; }
    string MigratedPribevioProjectId { get; set; }
    string MigratedPribevioProjectPath { get; set; }
    bool IsIxdeLiaSheetDeleted { get; set; }
    bool EmbedDocumentsInWorkbook { get; set; }
    bool EnableTableSnipSuggestions { get; set; }
    bool ApplyRetentionToFutureDocuments { get; set; }
    int? DocumentRetentionType { get; set; }
    DateTime? DocumentRetentionDate { get; set; }

    void StoreLegacyMigrationSettings(WorkbookSettingsDto settingsDto);
    void TryActivate();
  }
}
