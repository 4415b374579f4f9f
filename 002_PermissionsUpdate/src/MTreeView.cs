using System.Drawing;
using System.Windows.Forms;

namespace PermissionsUpdate
{
	/// <summary>
	/// A TreeView that takes a double click on a checkbox as a single click, so every click on a
	/// box raises BeforeCheck and moves its selection state one step.
	/// </summary>
	public class MTreeView : TreeView
	{
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_LBUTTONDBLCLK = 0x203;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_LBUTTONDBLCLK && CheckBoxes)
			{
				int lParam = m.LParam.ToInt32();
				Point p = new Point((short)(lParam & 0xFFFF), (short)(lParam >> 16));
				if (HitTest(p).Location == TreeViewHitTestLocations.StateImage)
				{
					m.Msg = WM_LBUTTONDOWN;
				}
			}
			base.WndProc(ref m);
		}
	}
}
