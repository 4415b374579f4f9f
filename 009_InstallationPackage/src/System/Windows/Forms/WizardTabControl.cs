using System.Windows.Forms;

namespace System.Windows.Forms
{
    /// <summary>
    /// A tab control for the wizard that only the wizard code may switch, not the user.
    /// </summary>
    public class WizardTabControl : TabControl
    {
        protected override void WndProc(ref Message m)
        {
            // Message 0x1328 is answered with zero outside design mode, so the tab strip cannot
            // change the page; in the designer the tabs still work.
            if (m.Msg == 0x1328 && !this.DesignMode)
            {
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        // Mono never sends 0x1328: there the page is given the whole control as well, so it
        // covers the tab strip, and the keys that switch tabs are not passed on.
        public override Drawing.Rectangle DisplayRectangle
        {
            get { return this.DesignMode ? base.DisplayRectangle : this.ClientRectangle; }
        }

        protected override void OnKeyDown(KeyEventArgs ke)
        {
            if (this.DesignMode) base.OnKeyDown(ke); else ke.Handled = true;
        }
    }
}
