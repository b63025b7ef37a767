/*
 * Builds named Setting objects for workbook and document options, with one factory method per
 * option and a default for each missing value. Each call gives the setting a fresh random Guid, so
 * two calls for the same option give distinct settings even when their values are equal. The Name
 * string is what tells the options apart.
 */
using System;

namespace QualeZo.Models.Settings
{
	public static class SettingFactory
	{
		public static Setting<string> CreateWorkbookIdSetting(string value = null)
		{
			return new Setting<string>
			{
				Guid = System.Guid.NewGuid(),
				Name = "workbookId",
				Value = (value ?? System.Guid.NewGuid().ToString())
			};
		}

		public static Setting<bool> CreateIsIxdeLiaSheetDeletedSetting(bool? value = null)
		{
			return new Setting<bool>
			{
				Guid = System.Guid.NewGuid(),
				Name = "ixdeLiaSheetDeleted",
				Value = (value ?? false)
			};
		}

		public static Setting<bool> CreateEmbedDocumentsInWorkbookSetting(bool? value = null)
		{
			return new Setting<bool>
			{
				Guid = System.Guid.NewGuid(),
				Name = "embed-documents",
				Value = (value ?? false)
			};
		}

		public static Setting<bool> CreateEnableTableSnipSuggestionsSetting(bool? value = null)
		{
			return new Setting<bool>
			{
				Guid = System.Guid.NewGuid(),
				Name = "table-snip-suggestions",
				Value = (value ?? true)
			};
		}

		public static Setting<string> CreateMigratedPribevioProjectIdSetting(string value = null)
		{
			return new Setting<string>
			{
				Guid = System.Guid.NewGuid(),
				Name = "migratedPribevioProjectId",
				Value = (value ?? string.Empty)
			};
		}

		public static Setting<string> CreateMigratedPribevioProjectPathSetting(string value = null)
		{
			return new Setting<string>
			{
				Guid = System.Guid.NewGuid(),
				Name = "migratedPribevioProjectPath",
				Value = (value ?? string.Empty)
			};
		}

		public static Setting<bool> CreateApplyRetentionToFutureDocumentsSetting(bool? value = null)
		{
			return new Setting<bool>
			{
				Guid = System.Guid.NewGuid(),
				Name = "applyRetentionToFutureDocuments",
				Value = (value ?? false)
			};
		}

		/// <summary>
		/// The retention type and date take no argument, so their Value stays at the type default,
		/// which is null for these nullable types.
		/// </summary>
		public static Setting<int?> CreateDocumentRetentionTypeSetting()
		{
			return new Setting<int?>
			{
				Guid = System.Guid.NewGuid(),
				Name = "documentRetentionType"
			};
		}

		public static Setting<DateTime?> CreateDocumentRetentionDateSetting()
		{
			return new Setting<DateTime?>
			{
				Guid = System.Guid.NewGuid(),
				Name = "documentRetentionDate"
			};
		}
	}
}
