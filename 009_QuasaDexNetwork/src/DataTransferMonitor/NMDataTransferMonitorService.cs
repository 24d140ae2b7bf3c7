using System.Threading;

namespace QuasaDex.Network.Core.DataTransferMonitor
{
    public class NMDataTransferMonitorService : INMDataTransferMonitorService
    {
        private int _activeTransfers;

        public void StartDataTransfer()
        {
            Interlocked.Increment(ref _activeTransfers);
        }

        public void StopDataTransfer()
        {
            Interlocked.Decrement(ref _activeTransfers);
        }
    }
}
