/*
 * Shows elapsed time in a label: a stopwatch measures the running time, an offset set through
 * Elapsed is added to it, and a one-second WinForms timer redraws the text. Start and Stop run
 * through Invoke when called off the control's thread.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// A label showing the elapsed time as hh:mm:ss, refreshed every second while running.
    /// Start and Stop may be called from any thread.
    /// </summary>
    public class StopWatch : Label
    {
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private readonly Stopwatch _watch = new Stopwatch();
        private TimeSpan _elapsed;

        public StopWatch()
        {
            _timer.Tick += (s, e) => ShowElapsed();
        }

        public TimeSpan Elapsed
        {
            // Offset plus measured time: set Elapsed to 1 minute, run 5 seconds, and it reads
            // 00:01:05.
            get { return _elapsed + _watch.Elapsed; }
            set
            {
                _elapsed = value;
                // Restart keeps a running watch running from zero, and Reset zeroes a stopped one,
                // so time measured before the new value is not added to it.
                if (_watch.IsRunning) _watch.Restart(); else _watch.Reset();
                ShowElapsed();
            }
        }

        public void Start()
        {
            OnUiThread(() => { _watch.Start(); _timer.Start(); });
        }

        public void Stop()
        {
            OnUiThread(() => { _watch.Stop(); _timer.Stop(); ShowElapsed(); });
        }

        private void ShowElapsed()
        {
            // hh is the hours part only, so days are dropped: 25 hours shows as 01:00:00.
            Text = Elapsed.ToString(@"hh\:mm\:ss");
        }

        private void OnUiThread(MethodInvoker action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
