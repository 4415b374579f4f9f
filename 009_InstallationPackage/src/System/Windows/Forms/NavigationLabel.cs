/*
 * Label whose Active flag shows as a bold font when true and a regular font when false, keeping
 * the font's family, size and unit.
 */
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    public class NavigationLabel : Label
    {
        private bool bActive;
        public NavigationLabel() { }
        public bool Active
        {
            set
            {
                Font font = this.Font;
                // A new Font is built only when the style must change, so setting the same value
                // twice keeps the current font.
                if ((font.Bold == true) && (value == false))
                {
                    this.Font = new Font(font.FontFamily, font.Size,FontStyle.Regular, font.Unit);
                }
                else if (font.Bold == false)
                {
                    if (value == true)
                    {
                        this.Font = new Font(font.FontFamily, font.Size, FontStyle.Bold, font.Unit);
                    }
                }
                bActive = value;
            }
            get { return bActive; }
        }
    }
}
