/*
 * Timer built on tasks and on CancellationTokenSource: after dueTime milliseconds it queues the
 * callback on the thread pool, then repeats every period milliseconds until cancelled or disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acquisition.Modules.Common
{
    internal delegate void TimerCallback(object state);

    internal sealed class Timer : CancellationTokenSource, IDisposable
    {
        public Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token).ContinueWith(
                async (t, s) =>
                {
                    var tuple = (Tuple<TimerCallback, object>) s;

                    while (true)
                    {
                        if (IsCancellationRequested) break;
                        // Not awaited, so a slow callback does not shift the schedule, and calls
                        // may overlap.
                        Task.Run(() => { tuple.Item1(tuple.Item2); });
                        // This delay has no token, so cancellation is seen up to one period late.
                        await Task.Delay(period);
                    }
                },
                Tuple.Create(callback, state), CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
