// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
namespace Elvedex.Common.ReportServices
{
    /// <summary>
    /// The progress of a report being made, and whether the user has cancelled it.
    /// </summary>
    public interface IReportInfo
    {
        bool IsCancel { get; }

        void ReportProgress(int percent);
    }
}
