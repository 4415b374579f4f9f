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
    }
}
