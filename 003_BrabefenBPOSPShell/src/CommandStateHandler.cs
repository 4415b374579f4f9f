/*
 * Lets a caller stop a run and receive its progress through a shell provider. The caller calls
 * Stop, which sets IsStopped, which ShellProvider polls, and raises OnStop, which ShellProvider2
 * subscribes to during a run. ShellProvider2 also passes each progress record to the public
 * ProgressChanged, which raises OnProgressChanged.
 */
using System;
using System.Management.Automation;

namespace Brabefen.BPOS.PShell
{
    public class CommandStateHandler
    {
        public event EventHandler<ShellProgressChangedEventArgs> OnProgressChanged;
        public event EventHandler OnStop;

        private bool _isStopped;
        public bool IsStopped
        {
            get { return _isStopped; }
        }

        private void ProgressChanged(ShellProgressChangedEventArgs e)
        {
            if (OnProgressChanged != null)
                OnProgressChanged(this, e);
        }

        public void ProgressChanged(ProgressRecord progressRecord)
        {
            ShellProgressChangedEventArgs e = new ShellProgressChangedEventArgs
                {
                    LastRecord = progressRecord
                };
            ProgressChanged(e);
        }
        private void Stopped()
        {
            if (OnStop != null)
                OnStop(this, new EventArgs());
        }


        public void Stop()
        {
            _isStopped = true;
            Stopped();
        }

        /// <summary>
        /// Reset clears only the flag. Without it, a reused handler makes ShellProvider stop each
        /// new pipeline at its first poll.
        /// </summary>
        public void Reset()
        {
            _isStopped = false;
        }
    }
}
