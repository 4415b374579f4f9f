/*
 * Fills the search page's boxes from the search component's settings, falling back to the
 * installed component's settings and then to defaults. On Validate it writes the edited values
 * back into that component and into the installation information. Initialize fills the boxes
 * before Validate reads them. One radio button picks the engine: when checked, MOSS is stored and
 * the index panel is disabled; when unchecked, PAMSEARCH is stored and the three folder paths must
 * pass CheckFolderPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Wizard page of the search component: search server, the index folders of the Exchange and
    /// Files editions and the search cache, kept in the search component's information and in
    /// the installation information.
    /// </summary>
    public class SearchPage : WizardTabPageClass
    {
        public SearchPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        /// <summary>
        /// The search component's information: the required one, else the installed one.
        /// </summary>
        private ComponentInformation SearchComponent
        {
            // Required wins over installed; null when Search is in neither dictionary, and then
            // Validate accepts the page without writing anything.
            get
            {
                if (ParentControl.RequiredComponents.ContainsKey(wizardProducts.Search))
                    return ParentControl.RequiredComponents[wizardProducts.Search];
                if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.Search))
                    return ParentControl.InstalledComponents[wizardProducts.Search];
                return null;
            }
        }

        /// <summary>
        /// Empty counts as missing as well as null, so a blank stored setting falls through to the
        /// next source: ValueOr("", "x") gives "x".
        /// </summary>
        private static string ValueOr(string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public override void Initialize()
        {
            base.Initialize();
            ComponentInformation search = SearchComponent;
            // Read separately from search so that, when the component is required, its empty
            // fields can still be filled from the installed copy before the defaults are used.
            ComponentInformation installed = ParentControl.InstalledComponents.ContainsKey(wizardProducts.Search)
                ? ParentControl.InstalledComponents[wizardProducts.Search] : null;
            // Defaults are <BasePath>\Index\mail for the Exchange index, <BasePath>\Index\file for
            // the files index and <BasePath>\SearchCache for the cache.
            string indexRoot = Path.Combine(ParentControl.InstallationInfo.BasePath, "Index");

            // Each box takes the first non-empty of: the search component's value, the installed
            // component's value, the default. Example: with both server values empty, the box
            // shows the local machine name.
            GetControlByName("txtSearchServer").Text = ValueOr(search != null ? search.SearchServer : null,
                ValueOr(installed != null ? installed.SearchServer : null, Environment.MachineName));
            GetControlByName("textBoxFTIndex").Text = ValueOr(search != null ? search.SearchExchangeIndexCacheFolder : null,
                ValueOr(installed != null ? installed.SearchExchangeIndexCacheFolder : null, Path.Combine(indexRoot, "mail")));
            GetControlByName("textBoxFTIndexFiles").Text = ValueOr(search != null ? search.SearchFileIndexCacheFolder : null,
                ValueOr(installed != null ? installed.SearchFileIndexCacheFolder : null, Path.Combine(indexRoot, "file")));
            GetControlByName("textBoxSearchCache").Text = ValueOr(search != null ? search.SearchCacheDB : null,
                ValueOr(installed != null ? installed.SearchCacheDB : null, Path.Combine(ParentControl.InstallationInfo.BasePath, "SearchCache")));
            // Called with no sender so the panel's enabled state matches the radio button's state
            // once the boxes are filled.
            fulltextSearchComponentChange(null, EventArgs.Empty);
        }

        /// <summary>
        /// The index folders are asked for only with the product's own search server.
        /// </summary>
        public void fulltextSearchComponentChange(object sender, EventArgs e)
        {
            // The as casts give null for a missing control or one of another type; a missing radio
            // button counts as unchecked and leaves the panel enabled, and a missing panel makes
            // the method do nothing.
            RadioButton msSearch = GetControlByName("radioButtonMSSearch") as RadioButton;
            Control lucenePanel = GetControlByName("panelLuceneSearch");
            if (lucenePanel != null)
            {
                lucenePanel.Enabled = msSearch == null || !msSearch.Checked;
            }
        }

        public override bool Validate(bool displayError)
        {
            ComponentInformation search = SearchComponent;
            if (search == null)
            {
                return true;
            }
            bool msSearch = IsChecked("radioButtonMSSearch");
            // Folder paths are checked only for the product's own engine; with MS search the three
            // boxes are stored unchecked. The first path CheckFolderPath rejects stops validation
            // before anything is written, so a failed page leaves the component and the
            // installation information unchanged.
            if (!msSearch)
            {
                foreach (string name in new[] { "textBoxFTIndex", "textBoxFTIndexFiles", "textBoxSearchCache" })
                {
                    if (!CheckFolderPath(GetControlByName(name).Text, displayError))
                    {
                        return false;
                    }
                }
            }
            // The provider is stored as the enum member's name, the same string written below as
            // searchenginetype.
            search.SearchProvider = (msSearch ? SearchEngine.MOSS : SearchEngine.PAMSEARCH).ToString();
            search.SearchServer = GetControlByName("txtSearchServer").Text;
            search.SearchExchangeIndexCacheFolder = GetControlByName("textBoxFTIndex").Text;
            search.SearchFileIndexCacheFolder = GetControlByName("textBoxFTIndexFiles").Text;
            search.SearchCacheDB = GetControlByName("textBoxSearchCache").Text;
            ParentControl.InstallationInfo.FullTextSearchCache = search.SearchCacheDB;
            // installinfo.xml carries the choices to the setups, under the search config's keys.
            ParentControl.InstallationInfo.UseFullTextAs = msSearch ? FullTextUsage.MSSearch : FullTextUsage.Lucene;
            // FullTextIndexPath takes only the Exchange index folder; the files index folder
            // reaches the installation information only through fileindexdir.
            ParentControl.InstallationInfo.FullTextIndexPath = search.SearchExchangeIndexCacheFolder;
            ParentControl.InstallationInfo.ChangeFulltextSetting("searchenginetype", search.SearchProvider);
            ParentControl.InstallationInfo.ChangeFulltextSetting("indexdir", search.SearchExchangeIndexCacheFolder);
            ParentControl.InstallationInfo.ChangeFulltextSetting("fileindexdir", search.SearchFileIndexCacheFolder);
            ParentControl.InstallationInfo.ChangeFulltextSetting("SearchCacheDB", search.SearchCacheDB);
            return true;
        }

        /// <summary>
        /// Browse for the index folder (buttonFTIndex), the files index folder (buttonFTIndexFiles)
        /// or the search cache (buttonSearchCache).
        /// </summary>
        public override void FolderBrowserDialog(Button sender)
        {
            // Any button other than the two named here, buttonFTIndex included, maps to
            // textBoxFTIndex.
            string textBoxName = sender.Name == "buttonFTIndexFiles" ? "textBoxFTIndexFiles"
                               : sender.Name == "buttonSearchCache" ? "textBoxSearchCache"
                               : "textBoxFTIndex";
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the box's current path; the box changes only on OK, so
                // cancelling keeps its text.
                dialog.SelectedPath = GetControlByName(textBoxName).Text;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    GetControlByName(textBoxName).Text = dialog.SelectedPath;
                }
            }
        }
    }
}
