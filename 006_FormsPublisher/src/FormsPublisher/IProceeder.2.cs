using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;

namespace FormsPublisher
{
    /// <summary>
    /// Each action exposes a display name and a run step.
    /// </summary>
    interface IProceeder
    {
        void DoAction();

        string Name { get; }
    }
}
