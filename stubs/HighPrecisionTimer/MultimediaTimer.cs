// Stand-in for HighPrecisionTimer.MultimediaTimer, the Windows multimedia-timer (winmm timeSetEvent) wrapper
// that the EMU application uses to sample sensor values: a periodic timer firing Elapsed on a worker thread.
using System;
using System.Threading;

namespace HighPrecisionTimer
{
    public class MultimediaTimer
    {
        private readonly object sync = new object();
        private Timer timer;

        public int Interval { get; set; } = 10;   // ms

        public bool IsRunning
        {
            get { lock (sync) return timer != null; }
        }

        public event EventHandler Elapsed;

        public void Start()
        {
            lock (sync)
            {
                timer = new Timer(Tick, null, Interval, Interval);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void Tick(object state)
        {
            if (IsRunning)
                Elapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
