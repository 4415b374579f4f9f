/*
 * Runs its steps in insertion order on the calling thread, then raises HasBeenPublishingDone once,
 * with the list itself as sender.
 */
using System;
using System.Collections.Generic;

namespace FormsPublisher
{
    internal class ProceederList : List<IProceeder>
    {
        public EventHandler HasBeenPublishingDone;

        public void Publish()
        {
            // An exception that escapes a step stops the remaining steps and the completion event.
            foreach (IProceeder p in this)
                p.DoAction();

            this.OnEvent();
        }

        private void OnEvent()
        {
            if (this.HasBeenPublishingDone != null)
            {
                this.HasBeenPublishingDone(this, EventArgs.Empty);
            }
        }
    }
}
