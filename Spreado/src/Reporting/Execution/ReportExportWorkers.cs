using System.Collections.Concurrent;
using Spreado.Data;

namespace Spreado.Reporting.Execution;

/// <summary>
/// Runs one report export per name on worker threads. Each export builds its own spreadsheet
/// control, so the workers are single-threaded apartment threads where the platform has them.
/// </summary>
internal static class ReportExportWorkers
{
    /// <summary>
    /// Names are taken from a shared queue by at most one worker per processor. A failing name is
    /// handed to onError and the worker goes on with the next; the call returns when every name is
    /// done. Each worker reads and sets the sample and compound selection on its own thread, so
    /// the exports neither see each other's selection nor change the one on screen.
    /// </summary>
    internal static void RunParallelSta(IReadOnlyCollection<string> names, Action<string> work, Action<string, Exception> onError)
    {
        var queue = new ConcurrentQueue<string>(names);
        int workerCount = Math.Min(queue.Count, Environment.ProcessorCount);
        var workers = new List<Thread>(workerCount);
        for (int i = 0; i < workerCount; i++)
        {
            var worker = new Thread(() =>
            {
                using var selection = SelectionContext.BeginThreadOverride();
                while (queue.TryDequeue(out var name))
                {
                    try
                    {
                        work(name);
                    }
                    catch (Exception ex)
                    {
                        onError(name, ex);
                    }
                }
            })
            {
                IsBackground = true,
                Name = "Report export " + (i + 1),
            };
            if (OperatingSystem.IsWindows())
                worker.SetApartmentState(ApartmentState.STA);
            workers.Add(worker);
            worker.Start();
        }

        foreach (var worker in workers)
            worker.Join();
    }
}
