/*
 * Shows a settings dialog that reads and writes the Revit export settings held by
 * ExportSettingsStore. The constructor keeps a baseline from CloneSettings, builds the controls,
 * localizes them and fills them from the store's current settings through UpdateUI. SaveSettings
 * copies the controls back into the store's settings object. It runs on every close without
 * persisting, and on "Save as Defaults" with persisting. On close, if the edited settings differ
 * from the baseline, the document's change history and cache entry are reset. bIsInitializing
 * mutes handlers while the constructor fills controls, and bIsChangingText stops the meter and
 * inch boxes from updating each other in a loop.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using TelriRo.RevitExport;

namespace JalreBex.BelneTo.Revit
{
    public partial class SynchSettingsForm : Form
    {
        public SynchSettingsForm(Autodesk.Revit.DB.Document doc)
        {
            this.doc = doc;
            // Kept only as the baseline that SaveSettings(false) compares against when the dialog
            // closes.
            this.exportSettings = ExportSettingsStore.GetRevitSettings().CloneSettings() as ExportSettings;
            InitializeComponent();

            this.versionLabel.Text = ExporterApp.GetVersionString();
            // Must follow InitializeComponent, because localization walks the created controls and
            // reads the Tags set there.
            this.LocalizeUI();

            if (!this.DesignMode)
            {
                // Localize the combobox
                this.CollapseMode.Items.AddRange(new object[] { Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_BYFAMILY"), Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_BYMATERIAL"), Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_NONE") });

                UpdateUI();
            }

            // Cleared last, so the TextChanged and SelectedIndexChanged events raised while
            // UpdateUI filled the controls were ignored.
            this.bIsInitializing = false;
        }


        private void See_More_button_Click(object sender, EventArgs e)
        {
            DetailedHistoryForm detailedHistoryForm = new DetailedHistoryForm(this.doc);
            detailedHistoryForm.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            detailedHistoryForm.Dispose();
        }

        private void ResetHistory()
        {
            // Drops the recorded added, modified and deleted elements and the cached document; the
            // label shows "-" until the dialog is reopened.
            EventManager.FlushDocumentHistory(doc, true);
            RevitDocumentCache.DocumentCache.GetInstance().RemoveDocument(doc);
            historylabel.Text = "-";
        }

        private void Reset_button_Click(object sender, EventArgs e)
        {
            // Only the store's settings change, not the baseline, so closing afterwards still
            // compares the factory values against the values at opening.
            ExportSettingsStore.ApplyRevitDefaults();
            UpdateUI();
        }

        #region GUI Methods

        void porttextBox_TextChanged(object sender, EventArgs e)
        {
            if (this.bIsInitializing)
                return;

            // The typed port is not read here; SaveSettings parses it.
            DalnoRo.Framework.Gallelia.ResourceCleaner.CleanUp();
        }

        /// <summary>
        /// Reads the store's current settings (the local shadows the baseline field), so it also
        /// reflects a reset to defaults.
        /// </summary>
        void UpdateUI()
        {
            // Set the property of the UI
            ExportSettings exportSettings = ExportSettingsStore.GetRevitSettings();

            this.OptimisecheckBox.Checked = exportSettings.ExportDetail == ExportSettings.ExportDetailLevel.Low;
            this.UseFullUV.Checked = exportSettings.UseFullUV;
            this.UseTMMaterialcheckBox.Checked = exportSettings.GetUseTelriroMaterials();
            this.UseTMObjectcheckBox.Checked = exportSettings.GetUseTelriroObjects();
            this.ExportBimcheckBox.Checked = exportSettings.GetExportBimInfo();
            this.ExcludeSmallObjects.Checked = exportSettings.ExcludeSmallObjects;

            this.MinimalSizeMeter.Enabled = ExcludeSmallObjects.Checked;
            this.MinimalSizeInch.Enabled = ExcludeSmallObjects.Checked;
            this.ExcludeMEPcheckBox.Checked = exportSettings.GetExcludeMEP();

            // Maps the enum to a combobox index; for example value 3 gives index 2, the third
            // item, while values of 0 or less clamp to index 0, which a later save stores as 1.
            int iCollapseIndex = (int)exportSettings.CollapseMode - 1;
            if (iCollapseIndex < 0)
                iCollapseIndex = 0;
            CollapseMode.SelectedIndex = iCollapseIndex;

            // Export BIM is only editable when the third collapse item is selected.
            this.ExportBimcheckBox.Enabled = CollapseMode.SelectedIndex == 2;
            this.porttextBox.Text = exportSettings.GetSynchPort().ToString();

            try
            {
                // Commas become dots so the invariant parse accepts decimal-comma text. Output
                // uses the current culture, so the boxes may show commas, which the TextChanged
                // parsers handle. Example: 0.2 gives 3.93700787 × 0.2 × 10 = 7.8740 inches.
                float fMinimalSize = System.Convert.ToSingle(exportSettings.GetSmallObjectThreshold().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                this.MinimalSizeMeter.Text = fMinimalSize.ToString("0.0000");
                this.MinimalSizeInch.Text = (3.93700787 * fMinimalSize * 10).ToString("0.0000");
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("UpdateUI", ex);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Goes through FormClosing, so Escape still applies the edits to the store's
                // settings.
                Close();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Depth-first over all descendants; only controls with a non-empty Tag get localized text,
        /// and others keep their designer text.
        /// </summary>
        private void UpdateForm(Control control)
        {
            // For all the children of the current control, localize them and their own children
            foreach (Control child in control.Controls)
            {
                // If tag, localize
                if (child.Tag != null && !string.IsNullOrEmpty(child.Tag.ToString()))
                    child.Text = Localization.LocalizationManager.GetString(child.Tag.ToString());

                UpdateForm(child);
            }
        }

        #endregion

        private void LocalizeUI()
        {
            UpdateForm(this);
            // UpdateForm only visits children, so the form's own title is localized separately.
            this.Text = Localization.LocalizationManager.GetString(this.Tag.ToString());

            // Update change history
            int iAdded = EventManager.GetAddedElements(doc).Count;
            int iModified = EventManager.GetModifiedElements(doc).Count;
            int iDeleted = EventManager.GetDeletedElements(doc).Count;
            this.historylabel.Text = Localization.LocalizationManager.GetString("DLG_SETTINGS_ADDED") + ": " + iAdded + "     " + Localization.LocalizationManager.GetString("DLG_SETTINGS_MODIFIED") + ": " + iModified + "     " + Localization.LocalizationManager.GetString("DLG_SETTINGS_REMOVED") + ": " + iDeleted;
        }

        void MinimalSizeMeter_TextChanged(object sender, EventArgs e)
        {
            // Prevent infinte recursive calls
            if (!bIsChangingText)
                return;
            if (bIsInitializing)
                return;

            // Cleared before writing the inch box so its handler returns at once. It is restored
            // after the try block, so a parse failure, which is only logged, does not leave
            // updates blocked. Example: 0.5 becomes 19.6850.
            bIsChangingText = false;

            try
            {
                float fText = System.Convert.ToSingle(this.MinimalSizeMeter.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                this.MinimalSizeInch.Text = (3.93700787 * fText * 10).ToString("0.0000");
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("MinimalSizeMeter_TextChanged", ex);
            }
            bIsChangingText = true;
        }


        void MinimalSizeInch_TextChanged(object sender, EventArgs e)
        {
            // Prevent infinte recursive calls
            if (!bIsChangingText)
                return;
            if (bIsInitializing)
                return;

            bIsChangingText = false;

            try
            {
                float fText = System.Convert.ToSingle(this.MinimalSizeInch.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                // Inverse of the meter conversion; for example 7.8740 gives 0.2540 × 7.874 / 10 ≈
                // 0.2000.
                this.MinimalSizeMeter.Text = (0.25400000025908 * fText / 10).ToString("0.0000");
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException("MinimalSizeInch_TextChanged", ex);
            }
            bIsChangingText = true;
        }

        void ExcludeSmallObjects_CheckedChanged(object sender, EventArgs e)
        {
            // Not guarded by bIsInitializing, so it also runs when UpdateUI sets the checkbox.
            this.MinimalSizeMeter.Enabled = this.ExcludeSmallObjects.Checked;
            this.MinimalSizeInch.Enabled = this.ExcludeSmallObjects.Checked;
        }

        private void exportmodecomboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Prevent the update of the UI when values are modified programmatically
            if (this.bIsInitializing)
                return;

            this.ExportBimcheckBox.Enabled = CollapseMode.SelectedIndex == 2;
        }

        void Settings_form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Applies the edits without persisting them; the baseline comparison in SaveSettings
            // decides whether history is reset.
            SaveSettings(false);
        }


        private void SaveSettingsbutton_Click(object sender, EventArgs e)
        {
            this.SaveSettings(true);
        }

        void SaveSettings(bool change)
        {
            // Edits go straight into the store's settings object, not into the baseline clone.
            ExportSettings exportSettings = ExportSettingsStore.GetRevitSettings();

            bool bIsOptimized = OptimisecheckBox.Checked;
            ExportSettings.ExportDetailLevel enExportDetails;
            if (bIsOptimized)
            {
                enExportDetails = ExportSettings.ExportDetailLevel.Low;
            }
            else
            {
                enExportDetails = ExportSettings.ExportDetailLevel.High;
            }
            exportSettings.ExportDetail = enExportDetails;

            exportSettings.UseFullUV = this.UseFullUV.Checked;
            exportSettings.SetUseTelriroMaterials(this.UseTMMaterialcheckBox.Checked);
            exportSettings.SetUseTelriroObjects(this.UseTMObjectcheckBox.Checked);
            exportSettings.SetExportBimInfo(ExportBimcheckBox.Checked);
            exportSettings.ExcludeSmallObjects = this.ExcludeSmallObjects.Checked;
            // Reverses UpdateUI's mapping: index 0 stores enum value 1.
            exportSettings.CollapseMode = (ExportSettings.CollapseModeKind)(CollapseMode.SelectedIndex + 1);
            exportSettings.SetExcludeMEP(ExcludeMEPcheckBox.Checked);

            int iPort = -1;
            // Non-numeric text leaves the stored port unchanged; zero or negative numbers are
            // stored as -1.
            if (int.TryParse(this.porttextBox.Text, out iPort))
            {
                if (iPort <= 0)
                {
                    iPort = -1;
                }
                exportSettings.SetSynchPort(iPort);
            }

            float minimalSize = 0.2f;
            // Only the meter box is read, because the inch box is derived from it. Invariant
            // parsing comes first, then current-culture parsing. If both fail, the stored
            // threshold is unchanged.
            if (float.TryParse(MinimalSizeMeter.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minimalSize)
                || float.TryParse(MinimalSizeMeter.Text, out minimalSize))
            {
                exportSettings.SetSmallObjectThreshold(minimalSize);
            }

            // After "Save as Defaults", closing still calls SaveSettings(false), so a difference
            // from the baseline resets history at that point.
            if (change)
            {
                ExportSettingsStore.SaveRevitSettings();
            }
            else if (!exportSettings.IsEquivalentTo(this.exportSettings, true))
            {
                ResetHistory();
            }
        }
    }
}
