// Stand-in for the GUI library's generic progress operation: the callbacks of a progress panel
// (close, retry) and the data each refresh shows.
namespace PlasticGui.WorkspaceWindow
{
    public interface IProgressOperation
    {
        void Close();
        void Retry();
    }

    public class ProgressData
    {
        public string Status { get; set; }
        public string Details { get; set; }
        public double ProgressValue { get; set; }
        public double[] PhasesProgressValues { get; set; } = new double[3];
        public string WarningMessage { get; set; }
        public bool HasExceptionOccurred { get; set; }
        public bool IsRetryAvailable { get; set; }
    }
}
