/*
 * A row control for one prerequisite check, showing a title, a status icon, a message and an
 * optional Details link. CheckPrerequisite shows a loading image and queues the subclass's
 * CheckPrerequisiteThread with BeginInvoke. That method sets Status, which swaps the icon, and
 * then Text, which raises Changed so the owning list can count the report.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using InstallationPackage.Properties;
using InstallationPackage;
using SYBEMEX.Installer;


namespace SetupPrerequisites
{
    public class PrerequisiteItem : UserControl, IPrerequisiteItem
    {
        public delegate void InvokeCheckPrerequisiteThread();
        protected delegate void SetTextCallback(string text);

        protected int order;
        protected Label labelTitle;
        protected Label labelText;
        private LinkLabel linkLabel1;
        protected string linkText;
        private IContainer components;
        private ImageList imageList;
        private PictureBox pictureBoxOK;
        private PictureBox pictureBoxNumber;
        private ImageList imageListStatus;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;

        protected wizardProducts productSetup = wizardProducts.ExchangeEdition;
        /// <summary>
        /// A new row starts as Failed, so it counts as unfulfilled until a check sets another
        /// status.
        /// </summary>
        protected CheckStatus status = CheckStatus.Failed;
        protected string linkURL = string.Empty;
        
        public event EventHandler Changed;
        
        /// <summary>
        /// Raised on every Text assignment; the owning list treats each raise as one finished
        /// report.
        /// </summary>
        protected virtual void OnChanged()
        {
            if(Changed != null)
                Changed(this, EventArgs.Empty);
        }
		
        public IntPtr ParentHandle { get; set; }

        public PrerequisiteItem()
        {
            InitializeComponent();            
        }        

        public wizardProducts Product
		{
			get	{return this.productSetup;}
			set	{this.productSetup = value;}
		}

		/// <summary>
		/// Order indexes imageList, which holds ten images, so values run from 0 to 9.
		/// </summary>
		public int Order
		{
			get	{return this.order;}
			set	
			{ 
				this.order = value;
				this.pictureBoxNumber.Image = this.imageList.Images[this.order];
			}
		}

		public CheckStatus Status
		{
			get{ return status;}
			set
			{
			    status = value;

			    // Indexes 0, 1 and 2 match the ok, close and warning keys set in
			    // InitializeComponent.
			    MethodInvoker invoker = delegate()
			                                {
			                                    switch (status)
			                                    {
			                                        case CheckStatus.Success:
			                                            pictureBoxOK.Image = imageListStatus.Images[0];
			                                            this.pictureBoxOK.Visible = true;
			                                            break;
			                                        case CheckStatus.Failed:
			                                            pictureBoxOK.Image = imageListStatus.Images[1];
			                                            this.pictureBoxOK.Visible = true;
			                                            break;
			                                        case CheckStatus.Warning:
			                                            this.pictureBoxOK.Image = this.imageListStatus.Images[2];
			                                            this.pictureBoxOK.Visible = true;
			                                            break;
			                                    }
			                                };
			    // Without a created handle the icon is not changed, though the stored status still
			    // is.
			    if(IsHandleCreated)
			        this.Invoke(invoker);
    
			}
		}

		public string LinkText		
		{
			get {return this.linkText;}
			set {this.linkText = value;}
		}

		public string LinkURL
		{
			get {return this.linkURL;}
			set {this.linkURL = value;}
		}

		public string Title
		{
			get {return this.labelTitle.Text;}
			set {this.labelTitle.Text = value;}
		}

        /// <summary>
        /// Subclasses pass this method as the callback to Invoke when they publish their final
        /// message.
        /// </summary>
        protected void SetText(string text)
        {
            lock(Text)
            {
                Text = text;
            }
        }

		/// <summary>
		/// The Text property shows the message label, not the title, and every assignment raises
		/// Changed, even one with the same value.
		/// </summary>
		public override string Text
		{
			get {return this.labelText.Text;}
			set 
			{	
				{
					this.labelText.Text = value;

					OnChanged();
				}
                
				
			}
		}

		/// <summary>
		/// Lets a host place content under the message label.
		/// </summary>
		public int TextBottomPosition
		{
			get {return this.labelText.Bottom;}
		}

		protected virtual void CheckPrerequisiteThread()
		{		
		}

		public void CheckPrerequisite()
		{
			// A row that already succeeded only repaints and raises no Changed.
			if (status == CheckStatus.Success)
			{
				this.Refresh();
				return;
			}

		    // In design mode no check is queued, but the icon is still shown.
		    var inDesignMode = Program.IsInDesignMode();

		    if(!inDesignMode)
		    {
                pictureBoxOK.Image = Resources.ajax_loader;
                // BeginInvoke queues the check on the control's thread, so it runs after the
                // current message rather than inside this call.
                BeginInvoke(new InvokeCheckPrerequisiteThread(CheckPrerequisiteThread));
		    }
                
		    pictureBoxOK.Visible = true;
		    linkLabel1.Visible = !string.IsNullOrEmpty(LinkURL);
		}

        /// <summary>
        /// Judges the given item, not this one: Failed and Warning both count as unfulfilled.
        /// </summary>
        public bool ArePrerequisiteFullFilled(PrerequisiteItem item)
        {
            if (item.status == CheckStatus.Failed || item.status == CheckStatus.Warning)
                return false;

            return true;
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // A row with no URL does nothing on click, and errors from starting the link are
                // ignored.
                if (string.IsNullOrEmpty(linkURL))
                    return;

                Process.Start(linkURL);
            }
            catch (Exception)
            {
            }
        }

        private void timerThread_Tick(object sender, EventArgs e)
        {
        }

        private void pictureBoxOK_Click(object sender, EventArgs e)
        {
        }

        private void labelTitle_Click(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrerequisiteItem));
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelText = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pictureBoxOK = new System.Windows.Forms.PictureBox();
            this.pictureBoxNumber = new System.Windows.Forms.PictureBox();
            this.imageListStatus = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNumber)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.Transparent;
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTitle.Location = new System.Drawing.Point(47, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(443, 23);
            this.labelTitle.TabIndex = 83;
            this.labelTitle.Text = "[]";
            this.labelTitle.Click += new System.EventHandler(this.labelTitle_Click);
            // 
            // labelText
            // 
            this.labelText.BackColor = System.Drawing.Color.Transparent;
            this.labelText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelText.Location = new System.Drawing.Point(47, 23);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(443, 41);
            this.labelText.TabIndex = 84;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(8, 36);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(39, 13);
            this.linkLabel1.TabIndex = 91;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Details";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.White;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "");
            this.imageList.Images.SetKeyName(7, "");
            this.imageList.Images.SetKeyName(8, "");
            this.imageList.Images.SetKeyName(9, "");
            // 
            // pictureBoxOK
            // 
            this.pictureBoxOK.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxOK.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxOK.Image")));
            this.pictureBoxOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxOK.Location = new System.Drawing.Point(11, 2);
            this.pictureBoxOK.Name = "pictureBoxOK";
            this.pictureBoxOK.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxOK.TabIndex = 94;
            this.pictureBoxOK.TabStop = false;
            // 
            // pictureBoxNumber
            // 
            this.pictureBoxNumber.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxNumber.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxNumber.Image")));
            this.pictureBoxNumber.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxNumber.Location = new System.Drawing.Point(14, 53);
            this.pictureBoxNumber.Name = "pictureBoxNumber";
            this.pictureBoxNumber.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxNumber.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxNumber.TabIndex = 95;
            this.pictureBoxNumber.TabStop = false;
            this.pictureBoxNumber.Visible = false;
            // 
            // imageListStatus
            // 
            this.imageListStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListStatus.ImageStream")));
            this.imageListStatus.TransparentColor = System.Drawing.Color.White;
            this.imageListStatus.Images.SetKeyName(0, "ok_32.png");
            this.imageListStatus.Images.SetKeyName(1, "close_1_32.png");
            this.imageListStatus.Images.SetKeyName(2, "symbol_warning.png");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelText);
            this.panel1.Controls.Add(this.labelTitle);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(560, 64);
            this.panel1.TabIndex = 96;
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(47, 64);
            this.panel3.TabIndex = 85;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pictureBoxOK);
            this.panel2.Controls.Add(this.linkLabel1);
            this.panel2.Controls.Add(this.pictureBoxNumber);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(490, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(55, 64);
            this.panel2.TabIndex = 97;
            // 
            // PrerequisiteItem
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "PrerequisiteItem";
            this.Size = new System.Drawing.Size(615, 64);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNumber)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
