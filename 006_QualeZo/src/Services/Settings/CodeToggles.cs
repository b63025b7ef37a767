/*
 * Holds a set of on/off switches, one bool property each, with no logic of its own.
 */
namespace QualeZo.Services.Settings
{
    /// <summary>
    /// Every toggle starts as false, the C# default for bool, so a toggle that is never set stays
    /// off.
    /// </summary>
    public class CodeToggles
    {
        public bool UseUms { get; set; }
        public bool CommentsAndMarkupsEnabled { get; set; }
        public bool UseNewIndexer { get; set; }
        public bool DelayFindMissingDocuments { get; set; }
        public bool CacheEmptyIndexes { get; set; }
        public bool UseCustomIndexFormatter { get; set; }
        public bool DocumentRetention { get; set; }
        public bool UseWPFProgressWindow { get; set; }
        public bool DocumentMatchingSizeDependentStringCombination { get; set; }
        public bool UseAlertManager { get; set; }
        public bool UseTimerMetricAggregator { get; set; }
        public bool PartialDocumentMatching { get; set; }
        public bool UseAreasSelection { get; set; }
        public bool NonRecursiveGetStream { get; set; }
        public bool UseDocumentMatchingNoMinimalWordLength { get; set; }
    }
}
