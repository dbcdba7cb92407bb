using System.Collections.Concurrent;
using System.Timers;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// The send queue. Send queues a composed send from any thread; once StartTimer has run, a
    /// timer hands the queued sends to SenMessageHelper.Send one at a time, in the order queued.
    /// </summary>
    public class SendPrecessor
    {
        private static readonly ConcurrentQueue<SenMessageHelper> _queue = new ConcurrentQueue<SenMessageHelper>();
        private static Timer _timer;

        public static void Send(SenMessageHelper helper)
        {
            _queue.Enqueue(helper);
        }

        /// <summary>
        /// Starts the one shared timer; later calls leave it running as it is.
        /// </summary>
        public void StartTimer()
        {
            if (_timer != null)
                return;
            _timer = new Timer(500) { AutoReset = false };
            _timer.Elapsed += timer_Elapsed;
            _timer.Start();
        }

        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SenMessageHelper helper;
            while (_queue.TryDequeue(out helper))
            {
                helper.Send();
            }
            _timer.Start();
        }
    }
}
