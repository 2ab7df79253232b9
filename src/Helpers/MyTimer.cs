using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rentatia.Helpers
{
    /// <summary>
    /// Calls an action on a thread-pool thread when each interval ends, until Stop; with repeat
    /// false, only after the first interval.
    /// </summary>
    public class MyTimer
    {
        readonly TimeSpan interval;
        readonly Action callback;
        readonly bool repeat;
        CancellationTokenSource cancellation;

        public MyTimer(TimeSpan interval, Action callback, bool repeat)
        {
            this.interval = interval;
            this.callback = callback;
            this.repeat = repeat;
        }

        public void Start()
        {
            Stop();
            var cts = cancellation = new CancellationTokenSource();
            Device.StartTimer(interval, () =>
            {
                if (cts.IsCancellationRequested)
                    return false;
                Task.Run(() =>
                {
                    if (!cts.IsCancellationRequested)
                        callback();
                });
                return repeat;
            });
        }

        public void Stop()
        {
            cancellation?.Cancel();
        }
    }
}
