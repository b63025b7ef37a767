using System;
using System.Collections.Generic;
using System.Windows;
using IxdeLia.Domain.Enums;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Services.License;
using CylaNix.UI.Infrastructure;
using CylaNix.UI.Settings;

namespace CylaNix.UI.Example
{
    /// <summary>
    /// The host's part in its plainest in-memory form: the UI thread, the settings (as saved last,
    /// all off at first) and two base documents, one of them past its archive date.
    /// </summary>
    public class ExampleHost : IDispatcher, ISettingsProvider, IDocumentStorage
    {
        private SettingsDto settings = new SettingsDto();

        public List<Document> Documents { get; } = new List<Document>
        {
            new Document { FileName = "Bank statement.pdf", Retention = new Retention(RetentionType.Temporary, DateTime.Today.AddDays(-1)) },
            new Document { FileName = "Engagement letter.pdf", Retention = new Retention(RetentionType.Permanent, null) },
        };

        public void InvokeOnUiThread(Action action) => Application.Current.Dispatcher.Invoke(action);

        public SettingsDto GetSettings() => settings;

        public void SaveSettings(SettingsDto settingsDto) => settings = settingsDto;

        public IEnumerable<Document> GetAllBaseDocuments() => Documents;
    }

    /// <summary>
    /// 006's company licence with no licence read: it finds no product, so the settings menu shows
    /// none of the licensed workbook settings.
    /// </summary>
    public class NoLicense : LicenseService
    {
        public NoLicense() : base(null, null, null, null)
        {
        }

        protected override string GetLicensePath() => null;
    }
}
