/*
 * Carries workbook settings between parts of the program. WorkbookSettingsChangedArgs is an event
 * payload that lists the changed settings for one workbook id. WorkbookSettingsDto is a read-only
 * struct that bundles the six standard workbook settings. GetSettings flattens the struct into an
 * array, so it can be handled like any other list of settings.
 */
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Models.Settings
{
	public class WorkbookSettingsChangedArgs
	{
		public string WorkbookId { get; }

		public List<Setting> Settings { get; }

		public WorkbookSettingsChangedArgs(string workbookId, IEnumerable<Setting> settings)
		{
			WorkbookId = workbookId;
			// ToList copies the sequence here, so later changes to the source collection do not
			// reach handlers. A null sequence throws.
			Settings = settings.ToList();
		}
	}

	public struct WorkbookSettingsDto
	{
		public Setting<string> WorkbookId { get; }

		public Setting<bool> IsIxdeLiaSheetDeleted { get; }

		public Setting<bool> EmbedDocumentsInWorkbook { get; }

		public Setting<bool> EnableTableSnipSuggestions { get; }

		public Setting<string> MigratedPribevioProjectId { get; }

		public Setting<string> MigratedPribevioProjectPath { get; }

		public WorkbookSettingsDto(Setting<string> workbookId, Setting<bool> isIxdeLiaSheetDeleted, Setting<bool> embedDocumentsInWorkbook, Setting<bool> enableTableSnipSuggestions, Setting<string> migratedPribevioProjectId, Setting<string> migratedPribevioProjectPath)
		{
			WorkbookId = workbookId;
			IsIxdeLiaSheetDeleted = isIxdeLiaSheetDeleted;
			EmbedDocumentsInWorkbook = embedDocumentsInWorkbook;
			EnableTableSnipSuggestions = enableTableSnipSuggestions;
			MigratedPribevioProjectId = migratedPribevioProjectId;
			MigratedPribevioProjectPath = migratedPribevioProjectPath;
		}

		public Setting[] GetSettings()
		{
			return new Setting[6] { WorkbookId, IsIxdeLiaSheetDeleted, EmbedDocumentsInWorkbook, EnableTableSnipSuggestions, MigratedPribevioProjectId, MigratedPribevioProjectPath };
		}
	}
}
