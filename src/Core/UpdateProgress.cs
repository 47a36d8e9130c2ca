/*
 * One progress report: phase, message, current file, and per-file and overall completion
 * fractions.
 */
namespace DravaVia.Launcher.Core
{
    public sealed class UpdateProgress
    {
        public UpdatePhase Phase { get; set; }
        public string Message { get; set; }
        public string CurrentFile { get; set; }
        public double FileFraction { get; set; }
        public double TotalFraction { get; set; }
    }
}
