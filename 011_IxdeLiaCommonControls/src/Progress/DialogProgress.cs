/*
 * Carries one progress report, a message and a value, which WpfProgressWindow.ProgressChanged
 * copies onto its window.
 */
namespace IxdeLia.CommonControls.Progress
{
    public class DialogProgress
    {
        public string Message { get; set; }
        public double CurrentProgress { get; set; }

        public DialogProgress(string message, double currentProgress)
        {
            this.Message = message;
            this.CurrentProgress = currentProgress;
        }
    }
}
