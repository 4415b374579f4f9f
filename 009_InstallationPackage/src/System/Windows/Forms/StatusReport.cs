/*
 * An owner-drawn, scrollable list of status rows. Each StatusReportItem draws as a 29-pixel header
 * with its title, a status icon and text, and an expand arrow; when the item is expanded, its
 * wrapped comment appears below the header. OnPaint lays the items out from top to bottom, writes
 * each item's position, width and height back into it, and sets AutoScrollMinSize to the total
 * height. OnMouseDown uses those stored positions to toggle expansion. UpdateReport moves calls
 * onto the UI thread, then updates the row with the same title or adds a new one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using InstallationPackage;

namespace System.Windows.Forms
{
    public class StatusReport : System.Windows.Forms.ScrollableControl
    {
        private StatusReportItemCollection _items;
        private System.ComponentModel.IContainer components;
        private System.Drawing.Bitmap UpArrow = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.SmallArrowUp.GetHbitmap());
        private System.Drawing.Bitmap DownArrow = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.SmallArrowDown.GetHbitmap());
        private System.Drawing.Bitmap OK = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.OK.GetHbitmap());
        private System.Drawing.Bitmap Warning = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.Warning.GetHbitmap());
        private System.Drawing.Bitmap Error = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.error.GetHbitmap());
        private System.Drawing.Bitmap Running = System.Drawing.Image.FromHbitmap(InstallationPackage.Properties.Resources.Item_Status_Running.GetHbitmap());

        //Constructor
        public StatusReport()
        {
            InitializeComponent();
            // Layout depends on the control's width, so ResizeRedraw repaints on every resize.
            // AllPaintingInWmPaint and DoubleBuffer together draw off-screen, so the full repaint
            // does not flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            _items = new StatusReportItemCollection(this);
        }
        [Description("The collection containing all items in the SwitchBar."), Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public StatusReportItemCollection Items { get { return _items; } }


        //Public methods

        public delegate void DelegateUpdateReport(StatusReportItem.ResultStatus status,string title,string comment);


        /// <summary>
        /// Can be called from any thread. Titles are matched case-insensitively, so only one row
        /// exists per title. An existing row is updated and repainted at once. A new row is added
        /// through Items.Add; unlike AppendItem, this path does not call Refresh or scroll to the
        /// bottom itself.
        /// </summary>
        public void UpdateReport(StatusReportItem.ResultStatus status, string title, string comment)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the worker thread waits until the UI thread has
                // applied the update.
                Invoke(new DelegateUpdateReport(UpdateReport), new object[] {status,title,comment});
                return;
            }

            InstallationPackage.Tools.TraceOutput(title, status, comment);

            foreach (StatusReportItem item in Items)
            {
                if (string.Compare(item.Title, title,true) == 0)
                {
                    item.Result = status;
                    item.Comment = comment;
                    this.Refresh();
                    return;
                }
            }
            
            StatusReportItem newItem = new StatusReportItem();;
            newItem.Result = status;
            newItem.Title = title;
            newItem.Comment = comment;
            this.Items.Add(newItem);
        }

        /// <summary>
        /// Returns the first row whose title matches case-insensitively, or null.
        /// </summary>
        public StatusReportItem GetItem(string title)
        {
            foreach (StatusReportItem myItem in Items)
            {
                if (string.Compare(myItem.Title, title, true) == 0)
                {
                    return myItem;
                }
            }
            return null;
        }

        public void AppendItem(StatusReportItem item)
        {
            _items.Add(item);
            // Refresh paints synchronously, and OnPaint recomputes AutoScrollMinSize to include
            // the new row. Only then does the int.MaxValue position, which WinForms clamps to the
            // largest allowed offset, scroll to the real bottom.
            this.Refresh();
            this.AutoScrollPosition = new Point(0, int.MaxValue);
        }

        #region Designer handling
        protected override void Dispose( bool disposing ) 
		{
			if(disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusReport));
            this.SuspendLayout();
            // 
            // StatusReport
            // 
            this.AutoScroll = true;
            this.ResumeLayout(false);
		}
        #endregion
        private void OnFrameChanged(object o, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics G = e.Graphics;
            // AutoScrollPosition is zero or negative when scrolled, so translating by it shifts
            // all drawing up. The rest of the method can then lay items out in content coordinates
            // starting at 0.
            Point APos = this.AutoScrollPosition;
            G.TranslateTransform(APos.X, APos.Y);

            StatusReportItem item = null;

            LinearGradientBrush linearBrush = null;
            G.SmoothingMode = SmoothingMode.HighQuality;
            G.CompositingQuality = CompositingQuality.HighQuality;


            Font MyFont = new Font(this.Font.FontFamily, this.Font.Size,FontStyle.Regular);
            Font MyFont2 = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Italic);

            int yPos = 0;
            int itemWidth = 0;

            
            if (VScroll)
            {
                itemWidth = Bounds.Width - 17; //We need to take care of the scrollbar. Has the control a vertical scrollbar we must offset the width by 17.
            } 
            else {
                itemWidth = Bounds.Width;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                int oldPos = yPos;
                item = _items[i];
                item.X = 0;
                item.Y = yPos;
                item.Width = itemWidth;
                
                // The gradient spans 30 pixels but only 29 are filled, so each row's header ends
                // exactly where the next one begins.
                linearBrush = new LinearGradientBrush(new Rectangle(0,yPos,itemWidth,30), Color.WhiteSmoke, Color.LightGray, LinearGradientMode.Vertical);
                G.FillRectangle(linearBrush, 0, yPos, itemWidth, 29);
                linearBrush.Dispose();

                if (item.Expanded == true)
                {
                    // The arrow is drawn 18 pixels from the right edge and 9 below the row top,
                    // inside the 16-pixel hit box that OnMouseDown tests around
                    // ExpandButtonPosition.
                    G.DrawImage(UpArrow, itemWidth - 18, yPos + 9);
                }
                else
                {
                    G.DrawImage(DownArrow, itemWidth - 18, yPos + 9);
                }
        
                
                G.DrawString(item.Title, MyFont, Brushes.Black, 5, yPos +9 , StringFormat.GenericDefault);

                string infoText = string.Empty;
                
                switch (item.Result)
                {
                    case StatusReportItem.ResultStatus.Success:
                        // Status icons sit 130 pixels from the right edge, and the status text 100
                        // pixels from it. A Result outside the four cases draws no icon and empty
                        // text.
                        G.DrawImage(OK, itemWidth - 130, yPos + 7);
                        infoText = "Completed";
                        break;
                    case StatusReportItem.ResultStatus.Warning:
                        G.DrawImage(Warning, itemWidth - 130, yPos + 7);
                        infoText = "Warning";
                        break;
                    case StatusReportItem.ResultStatus.Error:
                        G.DrawImage(Error, itemWidth - 130, yPos + 7);
                        infoText = "Failed";
                        break;
                    case StatusReportItem.ResultStatus.Running:
                        G.DrawImage(Running, itemWidth - 130, yPos + 7);
                        infoText = "Running";
                        break;
                }
                G.DrawString(infoText, MyFont2, Brushes.Black, itemWidth - 100, yPos +9 , StringFormat.GenericDefault);
                yPos =  yPos + 29;
                if (item.Expanded == true)
                {
                    // The comment is wrapped to the row width minus 10 and drawn 5 pixels below
                    // the header. The row grows by 10 plus the comment height; for example, a
                    // comment 40 pixels tall makes the row 29 + 10 + 40 = 79 pixels high.
                    SizeF commentSize = G.MeasureString(item.Comment, this.Font, itemWidth - 10, StringFormat.GenericDefault);
                    G.DrawString(item.Comment, this.Font, Brushes.Black, new RectangleF(5, yPos + 5, commentSize.Width, commentSize.Height), StringFormat.GenericDefault);
                    yPos = yPos + 10 + (int)commentSize.Height;
                }
                // The stored position and height are what OnMouseDown and ExpandButtonPosition
                // rely on, so hit-testing only reflects the last completed paint.
                item.Height = yPos - oldPos;
            }
            this.AutoScrollMinSize = new System.Drawing.Size(0,yPos);
            MyFont.Dispose();
            MyFont2.Dispose();
        }

        /// <summary>
        /// Reverses the scroll translation to turn a client point into content coordinates. For
        /// example, with AutoScrollPosition.Y at -100, a click at y = 20 maps to y = 120.
        /// </summary>
        protected Point GetVirtualMouseLocation(MouseEventArgs e)
        {
            Matrix T = new Matrix(1, 0, 0, 1, 0, 0);
            T.Translate(AutoScrollPosition.X, AutoScrollPosition.Y);
            T.Invert();
            Point[] pts = new Point[] { new Point(e.X, e.Y) };
            T.TransformPoints(pts);
            return pts[0];
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                Point mouseLoc = GetVirtualMouseLocation(e);
                StatusReportItem item = null;
                int controlHeight = 0;
                for (int i = 0; i < _items.Count; i++)
                {
                    item = _items[i];
                    // The hit box is 16 by 16 pixels, starting at ExpandButtonPosition (Width -
                    // 25, Y + 6). Every row under the point is toggled.
                    if (mouseLoc.X >= item.ExpandButtonPosition.X && mouseLoc.X <= item.ExpandButtonPosition.X + 16)
                    {
                        if (mouseLoc.Y >= item.ExpandButtonPosition.Y && mouseLoc.Y <= item.ExpandButtonPosition.Y + 16)
                        {
                            _items[i].Expanded = !_items[i].Expanded;
                            if (_items[i].Expanded == false)
                            {
                                // Collapsing shrinks the content, so the view jumps back to the
                                // top instead of staying at an offset that may no longer exist.
                                AutoScrollPosition = new Point(0, 0);
                            }
                        }
                    }
                    controlHeight = controlHeight + item.Height;
                }
                // Invalidate schedules a repaint, which recomputes every row's layout and the
                // scroll extent after the toggle.
                this.Invalidate();
            }

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

        }




    }

    [TypeConverter(typeof(StatusReportItemConverter))]
    public class StatusReportItem : IDisposable
    {
        public enum ResultStatus
        {
            Success = 0,
            Error = 1,
            Warning = 2,
            Running = 3
        }

        /// <summary>
        /// Built from the Width and Y that the last paint wrote into the item, so it reads as (-25,
        /// 6) until the item has been painted once.
        /// </summary>
        public Point ExpandButtonPosition
        {
            get
            {
                return new Point(Width - 25, Y + 6);
            }
        }

        internal StatusReport Owner;
        public int X;
        public int Y;
        public int Height;
        public int Width;
        public bool Expanded = false;

 
        protected StatusReportItem.ResultStatus result;
        public ResultStatus Result 
        { 
            get {
                return result; 
            } 
            set {
                // Setting Error always expands the row so its comment is visible. The other
                // statuses leave Expanded as it was, so a row expanded by an error stays open
                // after a later success.
                if (value == ResultStatus.Error)
                {
                    Expanded = true;
                }
                result = value;
            }
        }

        protected string comment = "";
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }

        protected string title = "";
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        
        //Constructor
        public StatusReportItem()
        {
        }


        public void Dispose()
        {
            
        }
    }
}
