namespace QuasaDex.Network.Core.DataTransferMonitor
{
    /// <summary>
    /// Counts the data transfers in progress; every start is paired with a stop.
    /// </summary>
    public interface INMDataTransferMonitorService
    {
        void StartDataTransfer();
        void StopDataTransfer();
    }
}
