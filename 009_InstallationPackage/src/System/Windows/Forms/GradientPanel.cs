/*
 * Panel that paints its background as a linear gradient between two colors in a chosen direction.
 * Changing either color repaints it at once, and a resize repaints the whole panel. When both
 * colors are equal, only the normal background is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms
{
    public class GradientPanel : Panel
    {
        private Color gradientColorFrom = Color.SlateGray;
        public Color BackgroundGradientColorFrom
        {
            get { return gradientColorFrom; }
            set { gradientColorFrom = value; Refresh(); }
        }
        private Color gradientColorTo = Color.Gainsboro;
        public Color BackgroundGradientColorTo
        {
            get { return gradientColorTo; }
            set { gradientColorTo = value; Refresh(); }
        }

        private LinearGradientMode linearGradientMode = LinearGradientMode.Vertical;
        public LinearGradientMode BackgroundGradientMode
        {
            get { return linearGradientMode; }
            // Unlike the color setters, this one does not refresh, so a new mode appears at the
            // next repaint.
            set { linearGradientMode = value; }
        }
        public GradientPanel()
        {            
            // The panel never takes focus; double buffering and painting all in WM_PAINT keep the
            // full-size gradient fill from flickering.
            this.SetStyle(ControlStyles.Selectable, false);
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);            
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (gradientColorFrom == gradientColorTo)
            {
                return;
            }
            // The rectangle starts at the origin and uses the control's full size, so the gradient
            // always spans the whole panel.
            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, gradientColorFrom, gradientColorTo, linearGradientMode))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // Forces an immediate repaint so the gradient is stretched to the new size.
            Refresh();
        }
   }
}
