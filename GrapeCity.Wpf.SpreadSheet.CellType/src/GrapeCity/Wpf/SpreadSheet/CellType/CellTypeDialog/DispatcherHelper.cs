/*
 * Pumps the current dispatcher in a nested frame until an operation queued at the given priority
 * runs. Work queued at higher priorities runs first.
 */
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    static public class DispatcherHelper
    {
        static public void WaitForPriority(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);

            // If the frame ended before the callback ran, the queued operation is aborted.
            if (dispatcherOperation.Status != DispatcherOperationStatus.Completed)
            {
                dispatcherOperation.Abort();
            }
        }
        static private object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
