namespace JALRIVIO.JpegMini.Common
{
    /// <summary>
    /// Outcome of one processing run: whether it succeeded, how many images failed for each
    /// reason, and the bytes saved (negative when the output grew).
    /// </summary>
    public class ProcessResult
    {
        public bool ProcessSucceed { get; set; }
        public int NumberOfFailedImages { get; set; }
        public int NumberOfHighResolutionImages { get; set; }
        public int NumberOfLockedImages { get; set; }
        public int NumberOfOptimizationFailedImages { get; set; }
        public int SkippedAlreadyProcessed { get; set; }
        public int NumberOfUnsupportedImages { get; set; }
        public long TotalSpaceSavedInCurrentOparation { get; set; }
    }
}
