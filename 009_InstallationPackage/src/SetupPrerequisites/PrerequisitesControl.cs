/*
 * Builds, lays out and runs the prerequisite rows for the selected products, and raises
 * PrerequisitesValidated once they have all reported. InitializePlugins picks checker types from
 * the products and the database type. It creates one row per type plus license rows and subscribes
 * to each row's Changed event. When the control is shown or ForceCheck is called, itemsCount is
 * set to the row count and RefreshDesign stacks the rows and starts their checks. item_Changed
 * records critical failures in criticalItems and counts reports down; at zero it raises the event.
 */
using SYBEMEX.Installer;
using SetupPrerequisites.ArchiveManagerPrerequisites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace SetupPrerequisites
{
    public class PrerequisitesControl : UserControl
    {
        /// <summary>
        /// The number of reports still expected in the current round; set to -1 once a round has
        /// been validated.
        /// </summary>
        protected int itemsCount = 0;
        private IContainer components;
        private Panel panel;
        /// <summary>
        /// Holds a copy of the products from the last load.
        /// </summary>
        private List<wizardProducts> licensingPlugins = new List<wizardProducts>();
        protected IList<IPrerequisiteItem> items = new List<IPrerequisiteItem>();
        /// <summary>
        /// Maps each critical checker type to false once a row of that type reports Failed, and
        /// true otherwise. A type with no row keeps true, so it never blocks validation.
        /// </summary>
        protected IDictionary<Type, bool> criticalItems = new Dictionary<Type, bool>();
        public event EventHandler<PrerequisitesValidatedEventArgs> PrerequisitesValidated;
        public PrerequisitesControl()
        {
            InitializeComponent();
            if (criticalItems.Count == 0)
            {
                criticalItems.Add(typeof(IISChecker), true);
                criticalItems.Add(typeof(MDACChecker), true);
                criticalItems.Add(typeof(MAPIChecker), true);
            }
        }

        /// <summary>
        /// Each time the control becomes visible, a new round starts.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                itemsCount = items.Count;
                RefreshDesign();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// LicenseChecker and RedistributableChecker are judged by the rows' current Status, so any
        /// one failed row of those types counts. Every other type is judged by its flag in
        /// criticalItems.
        /// </summary>
        public bool IsCriticalPrerequisiteMissing()
        {
            foreach (Type item in criticalItems.Keys)
            {
                if (item == typeof(LicenseChecker))
                {
                    foreach (PrerequisiteItem wItem in items)
                    {
                        if (wItem.GetType() == typeof(LicenseChecker))
                            if (wItem.Status == CheckStatus.Failed)
                                return true;
                    }
                }
                else if (item == typeof(RedistributableChecker))
                {
                    foreach (PrerequisiteItem wItem in items)
                    {
                        if (wItem.GetType() == typeof(RedistributableChecker))
                            if (wItem.Status == CheckStatus.Failed)
                                return true;
                    }
                }
                else if (!criticalItems[item])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initializes the instance of the prerequisites.
        /// </summary>
        public void InitializePlugins(List<wizardProducts> product, string databaseType)
        {
            // Exceptions from loading are only traced, so the list may be left partly built.
            try
            {
                if (!DesignMode)
                    LoadPlugins(product, databaseType);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to initialize prerequisites." + ex);
            }
        }

        /// <summary>
        /// Load the prerequisites plugins from the assembly.
        /// </summary>
        private void LoadPlugins(List<wizardProducts> products, string databaseType)
        {
            bool force = false;
            // When rows exist, they are rebuilt unless licensingPlugins.Equals(products) holds; a
            // rebuild sets force so the checks rerun at the end.
            if (items.Count > 0 && licensingPlugins != null)
            {
                if (!licensingPlugins.Equals(products))
                {
                    DisposePlugins();
                    force = true;
                }
                else
                {
                    return;
                }
            }
            
            licensingPlugins.Clear();

            foreach (wizardProducts plugin in products)
            {
                licensingPlugins.Add(plugin);
            }

            // Both types are added back below only when the selection needs them, so those Add
            // calls never meet a duplicate key.
            if (criticalItems.ContainsKey(typeof(LicenseChecker)))
                criticalItems.Remove(typeof(LicenseChecker));

            if (criticalItems.ContainsKey(typeof(RedistributableChecker)))
                criticalItems.Remove(typeof(RedistributableChecker));

            // The rows of an earlier selection report no more, so a failure they left behind
            // (IIS, MDAC, MAPI) is cleared until the new rows report.
            foreach (Type type in new List<Type>(criticalItems.Keys))
                criticalItems[type] = true;

            // A running Order number shared by checker and license rows, starting at 0.
            int i = 0;
            {
                List<Type> prerequisiteTypes = new List<Type>();
                prerequisiteTypes.Add(typeof(NETChecker));



                // IIS is loaded for any of these five products; otherwise its critical flag stays
                // true and cannot fail validation.
                if (licensingPlugins.Contains(wizardProducts.FilesEdition) || licensingPlugins.Contains(wizardProducts.ExchangeEdition) || licensingPlugins.Contains(wizardProducts.ExchangeExtensionEdition) || licensingPlugins.Contains(wizardProducts.ArchiveWeb) || licensingPlugins.Contains(wizardProducts.Users))
                    prerequisiteTypes.Add(typeof(IISChecker));
                else
                    Trace.WriteLine(string.Format("Prerequisites >> LoadPlugins >> IIS is not required for selected plugins"));

                prerequisiteTypes.Add(typeof(MDACChecker));

                // The Oracle client check is added for any value other than exactly "MSSQL", null
                // included.
                if(databaseType != "MSSQL")
                    prerequisiteTypes.Add(typeof(OracleClientChecker));  

                if (products.Contains(wizardProducts.ExchangeEdition))
                {
                    prerequisiteTypes.Add(typeof(MAPIChecker));
                    prerequisiteTypes.Add(typeof(CDOEXMChecker));
                }

                if (licensingPlugins.Contains(wizardProducts.FilesEdition) || licensingPlugins.Contains(wizardProducts.ExchangeEdition) || licensingPlugins.Contains(wizardProducts.Search) || licensingPlugins.Contains(wizardProducts.IMAP) || licensingPlugins.Contains(wizardProducts.HSM) || licensingPlugins.Contains(wizardProducts.SMTP))
                {
                    prerequisiteTypes.Add(typeof(RedistributableChecker));
                    criticalItems.Add(typeof(RedistributableChecker), true);
                }
                else
                    Trace.WriteLine(string.Format("Prerequisites >> LoadPlugins >> Redistribute Packages is not required for selected plugins"));
                

                try
                {
                    foreach (Type currentType in prerequisiteTypes)
                    {


                        // Only types whose direct base class is PrerequisiteItem get a row.
                        if (currentType.BaseType == typeof(PrerequisiteItem))
                        {
                            var currentItem = (IPrerequisiteItem)Activator.CreateInstance(currentType);
                            
                            // Reading Handle creates the window handle, so the row's Status setter
                            // and Invoke work before it is shown.
                            var w = ((PrerequisiteItem)currentItem).Handle;

                            currentItem.Order = i++;
                            // The text is set before subscribing, so this blank text raises
                            // Changed with no listener and is not counted as a report.
                            currentItem.Text = "";
                            currentItem.Changed += new EventHandler(item_Changed);

                            // This check receives the full product list.
                            if (currentItem.GetType() == typeof(RedistributableChecker))
                            {
                                ((RedistributableChecker)currentItem).Initialize(products);
                            }

                            items.Add(currentItem);
                        }

                        this.Parent.Refresh();

                    }

                    itemsCount = items.Count;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Prerequisites >> LoadPlugins >> It is not possible to load plugin {0}", ex));
                }

                IPrerequisiteItem nroItem;

                // LicenseChecker becomes critical when either edition is selected.
                if (products.Contains(wizardProducts.FilesEdition) || products.Contains(wizardProducts.ExchangeEdition))
                {
                    criticalItems.Add(typeof(LicenseChecker), true);

                    // With both editions selected there are two LicenseChecker rows, each set up
                    // for its own edition.
                    if (products.Contains(wizardProducts.FilesEdition))
                    {
                        nroItem = (IPrerequisiteItem)Activator.CreateInstance(typeof(LicenseChecker));
                        var w1 = ((PrerequisiteItem)nroItem).Handle;

                        nroItem.Order = i++;
                        nroItem.Text = "";
                        nroItem.Changed += new EventHandler(item_Changed);

                        ((LicenseChecker)nroItem).InitializeLicenseManager(wizardProducts.FilesEdition);
                        items.Add(nroItem);
                    }

                    if (products.Contains(wizardProducts.ExchangeEdition))
                    {
                        nroItem = (IPrerequisiteItem)Activator.CreateInstance(typeof(LicenseChecker));
                        var w2 = ((PrerequisiteItem)nroItem).Handle;

                        nroItem.Order = i++;
                        nroItem.Text = "";
                        nroItem.Changed += new EventHandler(item_Changed);
                        ((LicenseChecker)nroItem).InitializeLicenseManager(wizardProducts.ExchangeEdition);
                        items.Add(nroItem);
                    }
                }

                // ForceCheck counts the items again, license items included, before the checks
                // run, so validation waits for their reports too.
                if (force)
                    ForceCheck();
            }
        }

        /// <summary>
        /// Properly dispose the plugins loaded from the assembly.
        /// </summary>
        private void DisposePlugins()
        {
            // Removes the controls from the panel before disposing them, so the panel no longer
            // lays out disposed children. The spacer panels are disposed with them.
            for (int s = panel.Controls.Count - 1; s >= 0; s--)
                if (panel.Controls[s].GetType() == typeof(Panel))
                    panel.Controls[s].Dispose();
            panel.Controls.Clear();
            // Rows are disposed after they leave the panel, and items is cleared so the next load
            // starts from an empty list.
            foreach (PrerequisiteItem wItem in items)
            {
                wItem.Dispose();
            }
            items.Clear();
        }

        /// <summary>
        /// Counts one report per Changed event. Example with three rows: itemsCount goes 3, 2, 1,
        /// 0; at 0 the event is raised, then the count is set to -1. A later report takes it to -2.
        /// If no critical flag is false, the count resets to 0 and the event is raised again;
        /// otherwise it stays negative and no event follows.
        /// </summary>
        void item_Changed(object sender, EventArgs e)
        {
            var prerequisiteItem = (PrerequisiteItem)sender;

            // A non-critical row only counts down; its status does not affect the result.
            if (criticalItems.ContainsKey(sender.GetType()))
            {
                if(prerequisiteItem.Status == CheckStatus.Failed)
                    criticalItems[sender.GetType()] = false;

                else
                    criticalItems[sender.GetType()] = true;
            }

            itemsCount--;

            if (itemsCount < 0)
            {
                bool anyCriticalFailed = false;
                foreach (bool criticalRequisite in criticalItems.Values)
                {
                    if (!criticalRequisite)
                    {
                        anyCriticalFailed = true;
                        break;
                    }
                }

                if (!anyCriticalFailed)
                {
                    itemsCount = 0;
                }
            }

            
            
            if (itemsCount == 0)
            {
                List<Type> missingRequisites = new List<Type>();
                foreach (var currentItem in criticalItems.Keys)
                {
                    if (!criticalItems[currentItem])
                    {
                        missingRequisites.Add(currentItem);
                    }
                }

                if (PrerequisitesValidated != null)
                {

                    // The sender is null, and Success is true when no critical type is flagged.
                    PrerequisitesValidated(null, new PrerequisitesValidatedEventArgs(missingRequisites.ToArray(), (missingRequisites.Count > 0) ? false : true));    
                    
                }	

                
                itemsCount = -1;
            }
        }

        /// <summary>
        /// Starts a new round over every row, the license rows included.
        /// </summary>
        public void ForceCheck()
        {
            itemsCount = items.Count;
            RefreshDesign();
        }
        
        /// <summary>
        /// Refresh the design of the component table.
        /// </summary>
        private void RefreshDesign()
        {
            // Reading Handle creates the handle so this.Invoke below can run.
            var x = this.Handle;

            // If every row has already succeeded, the layout is kept and no check runs.
            bool force = false;
            foreach (var sItem in items)
            {
                if (((PrerequisiteItem)sItem).Status != CheckStatus.Success)
                {
                    force = true;
                    break;
                }
            }

            if (!force)
            {
                return;
            }

            panel.Dock = DockStyle.Fill;

            // The spacer panels of the last layout are disposed, not only removed.
            for (int s = panel.Controls.Count - 1; s >= 0; s--)
                if (panel.Controls[s].GetType() == typeof(Panel))
                    panel.Controls[s].Dispose();
            panel.Controls.Clear();

            // Each row and then its spacer is brought to the front with DockStyle.Top. This stacks
            // them from the top in list order, each row followed by an 18-pixel gap.
            foreach (IPrerequisiteItem item in items)
            {
                ((PrerequisiteItem)item).Parent = panel;

                panel.Controls.Add((PrerequisiteItem)item);

                ((PrerequisiteItem)item).BringToFront();

                ((PrerequisiteItem)item).Dock = DockStyle.Top;

                Panel p = new Panel();
                p.Height = 18;
                panel.Controls.Add(p);
                p.BringToFront();
                p.Dock = DockStyle.Top;

                // Each row's check starts as soon as it is placed.
                MethodInvoker invoker = delegate { ((PrerequisiteItem)item).CheckPrerequisite(); };
                this.Invoke(invoker);

            }
        }

        /// <summary>
        /// Enumerates the rows in load order, which is also their Order numbering.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
		private bool IsNetOK()
		{
			Version cVersion = System.Environment.Version;
			if (cVersion.Major != 2 || cVersion.MinorRevision < 3053)
			{
				return false;
			}
			else
			{
				return true;
			}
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
            this.panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(216, 279);
            this.panel.TabIndex = 0;
            // 
            // PrerequisitesControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel);
            this.Name = "PrerequisitesControl";
            this.Size = new System.Drawing.Size(216, 279);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
