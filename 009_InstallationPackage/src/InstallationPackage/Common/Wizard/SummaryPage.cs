/*
 * Builds the summary text of the wizard. Initialize fills the textBoxSummary control first with
 * the components already installed, each with its own version and folder. It then lists the
 * components still to be installed under one shared base path. Both lists are read from
 * ParentControl, so the page shows whatever state ParentControl holds when Initialize runs. Search
 * components also show their provider, cache folder and any index folders that are set.
 */
using System;
using System.Diagnostics;
using SYBEMEX.Installer;


namespace InstallationPackage.Common.Wizard
{
    public class SummaryPage : WizardTabPageClass
    {
        #region Constructor
        public SummaryPage(System.Windows.Forms.WizardTabPage ParentControlContainer) : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();

            // The as-cast yields null when the control is missing or is not a TextBox, and then
            // the page is left untouched.
            System.Windows.Forms.TextBox tb = GetControlByName("textBoxSummary") as System.Windows.Forms.TextBox;
            if (tb != null)
            {
                // Clearing first makes a repeated call replace the text instead of appending a
                // second copy of the summary.
                tb.Clear();

                tb.AppendText("Components" + Environment.NewLine);
                tb.AppendText(Environment.NewLine);
                // With no installed components the heading is skipped, and only blank lines
                // separate the two sections.
                if (ParentControl.InstalledComponents.Count > 0)
                {
                    tb.AppendText("   Installed component on the computer: ");
                    tb.AppendText(Environment.NewLine);
                    foreach (ComponentInformation ci in ParentControl.InstalledComponents.Values)
                    {
                        tb.AppendText("   Product name: " + ci.ProductName + " Version: " + ci.Version + " " + Environment.NewLine);
                        tb.AppendText("   Installation folder: " + ci.InstallPath + Environment.NewLine);
                        if (ci.wizardProduct == wizardProducts.Search)
			            {
                            // The {1} slot puts the newline after a space, so each of these lines
                            // ends with a trailing blank.
                            tb.AppendText(string.Format("   Search provider: {0} {1}", ci.SearchProvider, Environment.NewLine));
                            tb.AppendText(String.Format("   Search cache folder: {0} {1}", ci.SearchCacheDB, Environment.NewLine));
                            // Each index folder is shown only when it is set, so a Search
                            // component can list zero, one or both of them.
                            if (!string.IsNullOrEmpty(ci.SearchExchangeIndexCacheFolder))
                            {
                                tb.AppendText(String.Format("   Search index folder (Exchange edition): {0} {1}", ci.SearchExchangeIndexCacheFolder, Environment.NewLine));
                            }
                            if (!string.IsNullOrEmpty(ci.SearchFileIndexCacheFolder))
                            {
                                tb.AppendText(String.Format("   Search index folder (Files edition): {0} {1}", ci.SearchFileIndexCacheFolder, Environment.NewLine));
                            }
			            }
                        tb.AppendText(Environment.NewLine);
                        tb.AppendText(Environment.NewLine);
                    }
                }

                tb.AppendText(Environment.NewLine);

                if (ParentControl.RequiredComponents.Count > 0)
                {
                    tb.AppendText("   Components to be installed: ");
                    tb.AppendText(Environment.NewLine);
                    // One folder is printed for the whole group, because required components are
                    // shown under the shared BasePath rather than under a path of their own.
                    tb.AppendText("   Installation folder: " + ParentControl.InstallationInfo.BasePath + Environment.NewLine);
                    tb.AppendText(Environment.NewLine);
                    foreach (ComponentInformation ci in ParentControl.RequiredComponents.Values)
                    {
                        // Components with an empty name and the two named products are not listed
                        // here, but they stay in RequiredComponents.
                        if (!string.IsNullOrEmpty(ci.ProductName) &&
                            ci.ProductName != "Brabefen Archive Manager Auditing" &&
                            ci.ProductName != "Brabefen Archive Manager Multitenant")
                        {
                            // The version comes from the SetupComponents entry for the same
                            // product, so the line shows the version being installed rather than
                            // ci.Version.
                            tb.AppendText("   Product name: " + ci.ProductName + " Version: " + ParentControl.SetupComponents[ci.wizardProduct].Version + " " + Environment.NewLine);
                            if (ci.wizardProduct == wizardProducts.Search)
			                {
                                tb.AppendText(string.Format("   Search provider: {0} {1}", ci.SearchProvider, Environment.NewLine));
                                tb.AppendText(String.Format("   Search cache folder: {0} {1}", ci.SearchCacheDB, Environment.NewLine));
                                if (!string.IsNullOrEmpty(ci.SearchExchangeIndexCacheFolder))
                                {
                                    tb.AppendText(String.Format("   Search index folder (Exchange Edition): {0} {1}", ci.SearchExchangeIndexCacheFolder, Environment.NewLine));
                                }
                                if (!string.IsNullOrEmpty(ci.SearchFileIndexCacheFolder))
                                {
                                    tb.AppendText(String.Format("   Search index folder (Files Edition): {0} {1}", ci.SearchFileIndexCacheFolder, Environment.NewLine));
                                }
			                }
                            tb.AppendText(Environment.NewLine);
                            tb.AppendText(Environment.NewLine);
                        }
                    }
                }
            }
        }

        #endregion

    }
}
