/*
 * Runs one background task alongside a cancellation source, so callers can start it, await it, or
 * cancel it and wait until it has stopped.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TALVONIA
{
    public class CancellationTask
    {
        public Task RunningTask { get; set; } = null;
        public CancellationTokenSource TokenSource { get; set; } = new CancellationTokenSource();

        public async Task Wait() { await RunningTask; }

        public void Run(System.Func<Task> action) { RunningTask = Task.Run(action); }

        public async Task Cancel(bool resetToken = true)
        {
            // Blocking on the task runs on a pool thread, so the caller only awaits.
            await Task.Run(() =>
            {
                TokenSource?.Cancel();
                try { RunningTask?.Wait(); }
                catch (System.OperationCanceledException) { }
                catch (System.AggregateException e)
                {
                    // Cancellation exceptions are ignored, but the first other inner exception is
                    // rethrown, which leaves RunningTask set and the token not renewed.
                    foreach (var inner in e.InnerExceptions)
                    {
                        if (!(inner is System.OperationCanceledException))
                        {
                            throw inner;
                        }
                    }
                }
                RunningTask = null;
            });
            if (resetToken)
            {
                // A cancelled source stays cancelled, so the next Run needs a fresh one.
                TokenSource = new CancellationTokenSource();
            }
        }
    }
}
