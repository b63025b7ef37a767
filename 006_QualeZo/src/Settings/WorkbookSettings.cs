/*
 * Keeps a workbook's settings as typed Setting objects backed by an IDataStorage of SettingDao
 * records. The constructor fills the fields with factory defaults before subscribing to storage
 * changes, so property reads work before any data arrives. Each property setter writes through
 * SetAndStoreSettingIfNeeded. That method updates or creates one record when storage is active and
 * otherwise writes all settings in one batch. When storage reports processed operations, the
 * handler maps the records, reloads the fields from them and raises WorkbookSettingsChanged. The
 * three retention settings are created, loaded and stored only while codeToggles.DocumentRetention
 * is on.
 */
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Domain.Models;
using IxdeLia.Storage.Base;
using log4net;

namespace QualeZo.Settings
{
    public class WorkbookSettings : IWorkbookSettings
    {
        private readonly IDataStorage<SettingDao> settingsStorage;
        private readonly Services.Settings.CodeToggles codeToggles;
        /// <summary>
        /// CreateDefaultSettings uses these defaults, and a reload falls back to them when a
        /// setting is missing and its field is still null.
        /// </summary>
        private readonly bool embedDocumentsDefault;
        private readonly bool enableTableSuggestionsDefault;
        private readonly string migratedPribevioProjectIdDefault;
        /// <summary>
        /// Always string.Empty; the constructor takes no value for it.
        /// </summary>
        private readonly string migratedPribevioProjectPathDefault;

        private Setting<string> workbookId;
        private Setting<string> migratedPribevioProjectId;
        private Setting<string> migratedPribevioProjectPath;
        private Setting<bool> isIxdeLiaSheetDeleted;
        private Setting<bool> embedDocumentsInWorkbook;
        private Setting<bool> enableTableSnipSuggestions;
        /// <summary>
        /// These three stay null unless DocumentRetention was on when CreateDefaultSettings or
        /// LoadSettingFromDataStorage ran, so their properties rely on that toggle.
        /// </summary>
        private Setting<bool> applyRetentionToFutureDocuments;
        private Setting<int?> documentRetentionType;
        private Setting<DateTime?> documentRetentionDate;

        public ILog Logger { get; }
        
        /// <summary>
        /// Raised after a storage reload and by StoreLegacyMigrationSettings; property setters do
        /// not raise it directly.
        /// </summary>
        public event EventHandler<WorkbookSettingsChangedArgs> WorkbookSettingsChanged;

        public string WorkbookId
        {
            get => workbookId.Value;
            // All setters go through SetAndStoreSettingIfNeeded, so assigning the value a setting
            // already holds writes nothing.
            set => SetAndStoreSettingIfNeeded(workbookId, value);
        }
        
        public string MigratedPribevioProjectId
        {
            get => migratedPribevioProjectId.Value;
            set => SetAndStoreSettingIfNeeded(migratedPribevioProjectId, value);
        }

        public string MigratedPribevioProjectPath
        {
            get => migratedPribevioProjectPath.Value;
            set => SetAndStoreSettingIfNeeded(migratedPribevioProjectPath, value);
        }

        public bool IsIxdeLiaSheetDeleted
        {
            get => isIxdeLiaSheetDeleted.Value;
            set => SetAndStoreSettingIfNeeded(isIxdeLiaSheetDeleted, value);
        }

        public bool EmbedDocumentsInWorkbook
        {
            get => embedDocumentsInWorkbook.Value;
            set => SetAndStoreSettingIfNeeded(embedDocumentsInWorkbook, value);
        }

        public bool EnableTableSnipSuggestions
        {
            get => enableTableSnipSuggestions.Value;
            set => SetAndStoreSettingIfNeeded(enableTableSnipSuggestions, value);
        }

        public bool ApplyRetentionToFutureDocuments
        {
            get => applyRetentionToFutureDocuments.Value;
            set => SetAndStoreSettingIfNeeded(applyRetentionToFutureDocuments, value);
        }

        public int? DocumentRetentionType
        {
            get => documentRetentionType.Value;
            set => SetAndStoreSettingIfNeeded(documentRetentionType, value);
        }

        public DateTime? DocumentRetentionDate
        {
            get =>  documentRetentionDate.Value;
            set => SetAndStoreSettingIfNeeded(documentRetentionDate, value);
        }

        public WorkbookSettings(
            IDataStorage<SettingDao> settingsStorage,
            Services.Settings.CodeToggles codeToggles,
            bool embedDocumentsDefault,
            bool enableTableSuggestionsDefault,
            string migratedPribevioProjectIdDefault,
            ILog logger)
        {
            Logger = logger;
            this.settingsStorage = settingsStorage;
            this.codeToggles = codeToggles;
            this.embedDocumentsDefault = embedDocumentsDefault;
            this.enableTableSuggestionsDefault = enableTableSuggestionsDefault;
            this.migratedPribevioProjectIdDefault = migratedPribevioProjectIdDefault;
            this.migratedPribevioProjectPathDefault = string.Empty;

            // Defaults are created before the handler is attached because a reload falls back to
            // the current field for any setting missing from the event.
            CreateDefaultSettings();
            settingsStorage.DataStorageChanged += WorkbookSettings_DataStorageChanged;
        }

        /// <summary>
        /// Writes the in-memory settings as one batch when storage reports itself inactive, and
        /// does nothing when it is already active.
        /// </summary>
        public void TryActivate()
        {
            if (!settingsStorage.Active)
            {
                StoreSettings();
            }
        }
      
        /// <summary>
        /// Runs on each reload: a name present in loadedSettings replaces the field, otherwise the
        /// field is kept, and only a still-null field is created with the given default and stored.
        /// </summary>
        private void LoadSettingFromDataStorage(Dictionary<string, Setting> loadedSettings)
        {
            // A new Guid is built on every reload but is used only when the id is neither in the
            // loaded records nor already held in the field.
            workbookId = GetFromDictionaryOrCreateAndStore(loadedSettings, "workbookId", workbookId, Guid.NewGuid().ToString());
            isIxdeLiaSheetDeleted = GetFromDictionaryOrCreateAndStore(loadedSettings, "ixdeLiaSheetDeleted", isIxdeLiaSheetDeleted, false);
            embedDocumentsInWorkbook = GetFromDictionaryOrCreateAndStore(loadedSettings, "embed-documents", embedDocumentsInWorkbook, embedDocumentsDefault);
            enableTableSnipSuggestions = GetFromDictionaryOrCreateAndStore(loadedSettings, "table-snip-suggestions", enableTableSnipSuggestions, enableTableSuggestionsDefault);
            migratedPribevioProjectId = GetFromDictionaryOrCreateAndStore(loadedSettings, "migratedPribevioProjectId", migratedPribevioProjectId, migratedPribevioProjectIdDefault);
            migratedPribevioProjectPath = GetFromDictionaryOrCreateAndStore(loadedSettings, "migratedPribevioProjectPath", migratedPribevioProjectPath, migratedPribevioProjectPathDefault);
            
            if (codeToggles.DocumentRetention)
            {
                applyRetentionToFutureDocuments = GetFromDictionaryOrCreateAndStore(loadedSettings, "applyRetentionToFutureDocuments", applyRetentionToFutureDocuments, false);
                // No default is passed, so a newly created retention type or date holds null.
                documentRetentionType = GetFromDictionaryOrCreateAndStore(loadedSettings, "documentRetentionType", documentRetentionType);
                documentRetentionDate = GetFromDictionaryOrCreateAndStore(loadedSettings, "documentRetentionDate", documentRetentionDate);
            }
        }

        private void WorkbookSettings_DataStorageChanged(object sender, DataStorageChangedEventArgs<SettingDao> args)
        {
            try
            {
                // An event with no processed operations leaves the fields unchanged and raises
                // nothing.
                if (!args.ProcessedOperations.Any())
                {
                    return;
                }

                var rawRecords = args.ProcessedOperations
                    .Select(processedOperation => processedOperation.DataRecord);

                var loadedSettings = new Dictionary<string, Setting>();

                foreach (var setting in rawRecords)
                {
                    try
                    {
                        var mappedSetting = setting.MapToSetting();
                        // A second record with the same name makes Add throw; that record is
                        // logged and skipped, and the first one is kept.
                        loadedSettings.Add(mappedSetting.Name, mappedSetting);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"{nameof(WorkbookSettings_DataStorageChanged)} - " +
                                      $"Setting already exists in memory. Possible duplicate setting: " +
                                      $"name - {setting.Name}, value - {setting.Value}.", ex);
                    }
                }

                LoadSettingFromDataStorage(loadedSettings);

                // The event carries only the settings that came in with this change, not every
                // setting the workbook holds.
                WorkbookSettingsChanged?.Invoke(this,
                    new WorkbookSettingsChangedArgs(WorkbookId,
                        loadedSettings.Select(settingKeyValuePair =>  settingKeyValuePair.Value)));
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so no exception propagates back to the code
                // raising DataStorageChanged.
                Logger.Error($"{nameof(WorkbookSettings_DataStorageChanged)}", ex);
            }
        }
        
        private void CreateDefaultSettings()
        {
            workbookId = SettingFactory.CreateWorkbookIdSetting();
            isIxdeLiaSheetDeleted = SettingFactory.CreateIsIxdeLiaSheetDeletedSetting();
            embedDocumentsInWorkbook = SettingFactory.CreateEmbedDocumentsInWorkbookSetting(embedDocumentsDefault);
            enableTableSnipSuggestions = SettingFactory.CreateEnableTableSnipSuggestionsSetting(enableTableSuggestionsDefault);
            migratedPribevioProjectId = SettingFactory.CreateMigratedPribevioProjectIdSetting(migratedPribevioProjectIdDefault);
            migratedPribevioProjectPath = SettingFactory.CreateMigratedPribevioProjectPathSetting(migratedPribevioProjectPathDefault);

            if (codeToggles.DocumentRetention)
            {
                applyRetentionToFutureDocuments = SettingFactory.CreateApplyRetentionToFutureDocumentsSetting();
                documentRetentionType = SettingFactory.CreateDocumentRetentionTypeSetting();
                documentRetentionDate = SettingFactory.CreateDocumentRetentionDateSetting();
            }
        }

        /// <summary>
        /// Resolves one setting for a reload in this order: the loaded record, then the current
        /// field, then a new setting holding settingDefault that is also created in storage.
        /// </summary>
        private Setting<T> GetFromDictionaryOrCreateAndStore<T>(Dictionary<string, Setting> loadedSettings, string settingName, Setting<T> currentSetting, T settingDefault = default)
        {
            if (loadedSettings.TryGetValue(settingName, out var setting))
            {
                // If the loaded record holds a value type other than T, the as cast yields null
                // and the field becomes null.
                return setting as Setting<T>;
            }

            if (currentSetting != null)
            {
                return currentSetting;
            }
          
            var newSetting = new Setting<T>
            {
                Guid = Guid.NewGuid(),
                Name = settingName,
                Value = settingDefault
            };

            settingsStorage.Create(newSetting.MapToDao());
            return newSetting;
        }

        /// <summary>
        /// The in-memory value is changed before storage is touched, so it stays changed even if
        /// the write fails.
        /// </summary>
        private void SetAndStoreSettingIfNeeded<T>(Setting<T> setting, T newValue)
        {
            // EqualityComparer compares by value, so setting a nullable date to the same date, or
            // null to null, does nothing.
            if (EqualityComparer<T>.Default.Equals(setting.Value, newValue))
            {
                return;
            }

            setting.Value = newValue;

            if (settingsStorage.Active)
            {
                // Looks the record up by the setting's Guid to choose between updating an existing
                // record and creating a missing one.
                if (settingsStorage.Read(setting.Guid) != null)
                {
                    settingsStorage.Update(setting.MapToDao());
                }
                else
                {
                    settingsStorage.Create(setting.MapToDao());
                }
            }
            else
            {
                // With storage inactive, the whole set of settings is written in one batch rather
                // than this single setting.
                StoreSettings();
            }
          
        }

        /// <summary>
        /// Writes the six non-retention settings from a migration DTO straight to storage. The
        /// in-memory fields are not set here, and the event reports the current WorkbookId rather
        /// than the DTO's.
        /// </summary>
        public void StoreLegacyMigrationSettings(WorkbookSettingsDto settingsDto)
        {
            var settingsToWrite = new List<SettingDao>
            {
                settingsDto.WorkbookId.MapToDao(),
                settingsDto.IsIxdeLiaSheetDeleted.MapToDao(),
                settingsDto.EmbedDocumentsInWorkbook.MapToDao(),
                settingsDto.EnableTableSnipSuggestions.MapToDao(),
                settingsDto.MigratedPribevioProjectId.MapToDao(),
                settingsDto.MigratedPribevioProjectPath.MapToDao()
            };

            settingsStorage.BatchCreate(settingsToWrite);

            WorkbookSettingsChanged?.Invoke(
                this,
                new WorkbookSettingsChangedArgs(
                    WorkbookId,
                    settingsDto.GetSettings()
                )
            );
        }

        /// <summary>
        /// The migrated project path is part of this batch. Retention date and type are written
        /// only when they hold a value, so a null retention value is never persisted here.
        /// </summary>
        private void StoreSettings()
        {
            var settingsToWrite = new List<SettingDao>
            {
                workbookId.MapToDao(),
                isIxdeLiaSheetDeleted.MapToDao(),
                embedDocumentsInWorkbook.MapToDao(),
                enableTableSnipSuggestions.MapToDao(),
                migratedPribevioProjectId.MapToDao(),
                migratedPribevioProjectPath.MapToDao()
            };

            // With the toggle off, only the six core settings are written; with it on,
            // applyRetentionToFutureDocuments is always added.
            if (codeToggles.DocumentRetention)
            {
                settingsToWrite.Add(applyRetentionToFutureDocuments.MapToDao());

                if (documentRetentionDate.Value.HasValue)
                {
                    settingsToWrite.Add(documentRetentionDate.MapToDao());
                }

                if (documentRetentionType.Value.HasValue)
                {
                    settingsToWrite.Add(documentRetentionType.MapToDao());
                }
            }

            // Every write in this method goes through BatchCreate, whether or not a record with
            // the same Guid already exists.
            settingsStorage.BatchCreate(settingsToWrite);
        }
    }
}
