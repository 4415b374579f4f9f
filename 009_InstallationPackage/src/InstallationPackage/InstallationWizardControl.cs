/*
 * Shows the setup components as a vertical list of SmallSetupItem controls inside the scrolling
 * panel the designer code lays out. The caller assigns SetupComponents and then calls
 * LoadSetupComponents. Each item copies the component's name, version, description and setup path,
 * plus an icon taken from that setup file. The Help link runs the help setup, and loading the
 * control colours the header.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using InstallationPackage.Common.Wizard;

namespace InstallationPackage
{
    public partial class InstallationWizardControl : UserControl
    {
        public Dictionary<string, ComponentInformation> SetupComponents;

        public InstallationWizardControl()
        {
            InitializeComponent();
        }

        public void LoadSetupComponents()
        {
            // With SetupComponents null the panel stays as it is; otherwise each call adds more
            // items and removes none already there.
            if (SetupComponents != null)
            {
                foreach (var aComponent in SetupComponents.Values)
                {
                    var controlToBeadded=new SmallSetupItem();
                    controlToBeadded.SetupProductName = aComponent.ProductName;
                    controlToBeadded.SetupProductVersion = aComponent.Version;
                    controlToBeadded.SetupProductDescription = aComponent.ProductDescription;
                    controlToBeadded.SetupFilePath = aComponent.SetupPath;
                    // The icon comes from the setup file at SetupPath; the using block disposes
                    // the Icon, and only the bitmap made from it is kept.
                    using (System.Drawing.Icon setupIcon = System.Drawing.Icon.ExtractAssociatedIcon(aComponent.SetupPath))
                    {
                        controlToBeadded.SetupIcon = setupIcon.ToBitmap();
                    }

                    // Docking each item to the top stacks the items vertically at full panel
                    // width, and the panel's AutoScroll lets a long list scroll.
                    controlToBeadded.Dock=DockStyle.Top;

                    panelSmallSetups.Controls.Add(controlToBeadded);
                }
            }
        }

        private void linkLabelHelpSetups_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Tools.RunHelpSetup();
        }

        private void InstallationWizardControl_Load(object sender, EventArgs e)
        {
            labelSetupsHeader.ForeColor = System.Drawing.ColorTranslator.FromHtml("#006AA8");
        }
    }
}
