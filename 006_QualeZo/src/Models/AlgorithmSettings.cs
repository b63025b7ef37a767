/*
 * Groups the math accuracy, note detection and year detection tuning sets; the first two stay null
 * until assigned.
 */
namespace QualeZo.Models
{
    public class AlgorithmSettings
    {
        public MathematicalAccuracySettings MathematicalAccuracySettings { get; set; }
        public NoteDetectionSettings NoteDetectionSettings { get; set; }
        public Settings.YearDetectionSettings YearDetectionSettings { get; set; }
    }
}
