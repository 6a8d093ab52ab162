/*
 * Shows the export options form for a Revit document. It fills its lists and labels from localized
 * strings and its values from the shared stored export settings. Pressing export copies the
 * controls back into those settings, saves them and asks for a target file. Unless MEP elements
 * are excluded, it then switches the view template and the active view to fine detail inside a
 * committed transaction. A short-lived thread hands the export back to the form's thread, and the
 * result is reported in a message box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using TelriRo.RevitExport;

namespace JalreBex.BelneTo.Revit
{
	public partial class ExportSettingsDialog : Form
	{
		private Button exportButton;

		private ProgressBar progressBar;

		public ComboBox ExportContent;

		public ComboBox ExportTextures;

		private CheckBox includeLinkedFilesCheckBox;

		private TextBox minimalSizeTextBox;

		public ComboBox CollapseMode;

		private Label versionLabel;

		private CheckBox exportVegetationCheckBox;

		private Label label1;

		private Label label3;

		private Label label4;

		private Label label5;

		private Label label6;

		private Thread exportThread;

		private Panel logoPanel;

		private Panel linePanel01;

		private Panel panel1;

		private LinkLabel onlineHelpLinkLabel;

		public ComboBox ExportDetail;

		private Label label8;

		private CheckBox excludeMEPCheckBox;

		private ITelriRoExporter exporter;

		private Autodesk.Revit.UI.UIDocument uiDocument;

		private Autodesk.Revit.DB.Transaction transaction;

		/// <summary>
		/// Set from the save dialog on each export click and read by RunExport; it is reset to
		/// empty before the dialog opens.
		/// </summary>
		internal string ExportFilePath { get; set; }

		public ExportSettingsDialog(ITelriRoExporter exporter, Autodesk.Revit.UI.UIDocument uiDoc)
		{
			InitializeComponent();
			uiDocument = uiDoc;
			if (!DesignMode)
			{
				// Item order in each list must match the numeric order of its settings enum,
				// because selected indices are cast to and from those enums.
				ExportContent.Items.AddRange(new object[2]
				{
					Localization.LocalizationManager.GetString("DLG_EXPORT_CONTENT_ITEM1"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_CONTENT_ITEM2")
				});
				ExportTextures.Items.AddRange(new object[3]
				{
					Localization.LocalizationManager.GetString("DLG_EXPORT_TEXTURES_ITEM1"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_TEXTURES_ITEM2"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_TEXTURES_ITEM3")
				});
				CollapseMode.Items.AddRange(new object[3]
				{
					Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_BYFAMILY"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_BYMATERIAL"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_COLLAPSEMODE_NONE")
				});
				ExportDetail.Items.AddRange(new object[2]
				{
					Localization.LocalizationManager.GetString("DLG_EXPORT_DETAIL_ITEM1"),
					Localization.LocalizationManager.GetString("DLG_EXPORT_DETAIL_ITEM2")
				});
			}
			// Only top-level controls are visited, so controls nested in panels, such as the
			// version label, keep their own text; a Tag holds a localization key.
			foreach (Control item in Controls)
			{
				if (item.Tag != null && !string.IsNullOrEmpty(item.Tag.ToString()))
				{
					item.Text = Localization.LocalizationManager.GetString(item.Tag.ToString());
				}
			}
			Text = Localization.LocalizationManager.GetString("RIBBON_BUTTON");
			this.exporter = exporter;
			// Must follow the list filling above, or setting SelectedIndex on an empty list would
			// throw and leave the rest of the form unset.
			UpdateUI();
		}

		private void UpdateUI()
		{
			try
			{
				versionLabel.Text = ExporterApp.GetVersionString();
				ExportSettings exportSettings = ExportSettingsStore.GetExportSettings();
				progressBar.Value = 0;
				progressBar.Visible = false;
				ExportContent.SelectedIndex = (int)exportSettings.ExportContent;
				ExportTextures.SelectedIndex = (int)exportSettings.ExportTextures;
				// Stored collapse values start one above the list indices: a stored 2 selects
				// index 1, and a stored 0 would give -1, which is clamped to the first item.
				int collapseIndex = (int)exportSettings.CollapseMode - 1;
				if (collapseIndex < 0)
				{
					collapseIndex = 0;
				}
				CollapseMode.SelectedIndex = collapseIndex;
				ExportDetail.SelectedIndex = (int)exportSettings.ExportDetail;
				CollapseMode.Enabled = true;
				ExportDetail.Enabled = true;
				ExportTextures.Enabled = true;
				excludeMEPCheckBox.Checked = exportSettings.GetExcludeMEP();
				includeLinkedFilesCheckBox.Checked = exportSettings.GetIncludeLinkedFiles();
				exportVegetationCheckBox.Checked = exportSettings.GetExportVegetation();
				try
				{
					// Normalizes the stored threshold through invariant parsing, then shows it in
					// the current culture, so 0.5 displays as "0,5" under a comma-decimal culture;
					// any failure leaves the designer text.
					minimalSizeTextBox.Text = Convert.ToSingle(exportSettings.GetSmallObjectThreshold().ToString().Replace(",", "."), CultureInfo.InvariantCulture)
						.ToString();
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("ExportSettingsDialog", ex);
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void OnlineHelpLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start(Localization.LocalizationManager.GetString("HELPLINK"));
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("onlineHelplinkLabel", ex);
			}
		}

		private void ExportButton_Click(object sender, EventArgs e)
		{
			ExportSettings exportSettings = ExportSettingsStore.GetExportSettings();
			try
			{
				exportSettings.ExportContent = (ExportSettings.ExportContentKind)ExportContent.SelectedIndex;
				exportSettings.ExportTextures = (ExportSettings.TextureExportMode)ExportTextures.SelectedIndex;
				exportSettings.ExportDetail = (ExportSettings.ExportDetailLevel)ExportDetail.SelectedIndex;
				exportSettings.SetExportVegetation(exportVegetationCheckBox.Checked);
				exportSettings.SetExportBimInfo(false);
				exportSettings.SetUseTelriroMaterials(false);
				// Inverse of the offset in UpdateUI: list index 0 stores collapse value 1.
				exportSettings.CollapseMode = (ExportSettings.CollapseModeKind)(CollapseMode.SelectedIndex + 1);
				exportSettings.SetIncludeLinkedFiles(includeLinkedFilesCheckBox.Checked);
				exportSettings.SetExcludeMEP(excludeMEPCheckBox.Checked);
				float value = 0f;
				string sizeText = minimalSizeTextBox.Text.Replace(",", ".");
				exportSettings.ExcludeSmallObjects = true;
				// Tries invariant parsing with commas turned into dots first, so "0,25" becomes
				// 0.25, then the raw text in the current culture; if both fail, the previous
				// threshold stays.
				if (float.TryParse(sizeText, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || float.TryParse(minimalSizeTextBox.Text, out value))
				{
					exportSettings.SetSmallObjectThreshold(value);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("ExportButton", ex);
			}
			// Saved even when copying the controls threw, so RunExport later reads whatever values
			// were set before the failure.
			ExportSettingsStore.SaveExportSettings();
			ExportFilePath = string.Empty;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Telriro file|*.fbx";
			// If any step here throws, the later ones are skipped and the plain filter set above
			// remains.
			try
			{
				saveFileDialog.FileName = exporter.GetSceneName();
				saveFileDialog.Title = Localization.LocalizationManager.GetString("DLG_SAVEFILE_TITLE");
				saveFileDialog.Filter = Localization.LocalizationManager.GetString("DLG_SAVEFILE_FILTER");
			}
			catch (Exception)
			{
			}
			DialogResult dialogResult = saveFileDialog.ShowDialog();
			ExportFilePath = saveFileDialog.FileName;
			// Cancelling or an empty name ends here, with the button still enabled and no export
			// started.
			if (dialogResult != DialogResult.OK || ExportFilePath == string.Empty)
			{
				return;
			}
			exportButton.Enabled = false;
			progressBar.Visible = true;
			// With MEP included, detail level is forced to Fine on the view template (unpinning it
			// if needed) and on the active view, and this is committed before the export starts.
			if (!exportSettings.GetExcludeMEP())
			{
				transaction = new Autodesk.Revit.DB.Transaction(uiDocument.Document);
				transaction.Start("Export-LOD");
				Autodesk.Revit.DB.View viewTemplate = uiDocument.Document.GetElement(uiDocument.ActiveView.ViewTemplateId) as Autodesk.Revit.DB.View;
				if (viewTemplate != null && viewTemplate.HasDetailLevel() && viewTemplate.DetailLevel != Autodesk.Revit.DB.ViewDetailLevel.Fine)
				{
					if (viewTemplate.Pinned)
					{
						viewTemplate.Pinned = false;
					}
					viewTemplate.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
				}
				if (uiDocument.ActiveView.CanModifyDetailLevel() && uiDocument.ActiveView.DetailLevel != Autodesk.Revit.DB.ViewDetailLevel.Fine)
				{
					uiDocument.ActiveView.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
				}
				transaction.Commit();
			}
			exportThread = new Thread(ExportThreadProc);
			exportThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread: after a 100 ms pause it blocks in Invoke while RunExport
		/// executes on the form's thread, so the export and its message boxes use the UI thread.
		/// </summary>
		private void ExportThreadProc()
		{
			Thread.Sleep(100);
			Invoke(new Action(RunExport));
		}

		private void ShowExportResult(ExportResult result)
		{
			// Restores the idle state whatever the result; only the success box is owned by this
			// form.
			exportButton.Enabled = true;
			progressBar.Visible = false;
			if (result == ExportResult.AllDone)
			{
				MessageBox.Show(this, Localization.LocalizationManager.GetString("DLG_RESULTS_SUCCESS"), Localization.LocalizationManager.GetString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else if (result == ExportResult.NothingDone)
			{
				MessageBox.Show(Localization.LocalizationManager.GetString("DLG_RESULTS_NOTHING"), Localization.LocalizationManager.GetString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				MessageBox.Show(Localization.LocalizationManager.GetString("DLG_RESULTS_ERROR"), Localization.LocalizationManager.GetString("DLG_RESULTS_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// The value is packed into a ProgressUpdater and applied on the form's thread through
		/// Invoke.
		/// </summary>
		internal void SetProgress(int value)
		{
			ProgressUpdater progressUpdater = new ProgressUpdater();
			progressUpdater.Dialog = this;
			progressUpdater.ProgressValue = value;
			Invoke(new Action(progressUpdater.UpdateProgressBar));
		}

		/// <summary>
		/// Each Tag set here is a localization key applied by the constructor, and the progress
		/// value of 90 is reset to 0 by UpdateUI.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ExportSettingsDialog));
			exportButton = new Button();
			progressBar = new ProgressBar();
			ExportContent = new ComboBox();
			label4 = new Label();
			ExportTextures = new ComboBox();
			label1 = new Label();
			includeLinkedFilesCheckBox = new CheckBox();
			label5 = new Label();
			minimalSizeTextBox = new TextBox();
			CollapseMode = new ComboBox();
			label6 = new Label();
			label3 = new Label();
			exportVegetationCheckBox = new CheckBox();
			linePanel01 = new Panel();
			panel1 = new Panel();
			onlineHelpLinkLabel = new LinkLabel();
			ExportDetail = new ComboBox();
			label8 = new Label();
			excludeMEPCheckBox = new CheckBox();
			logoPanel = new Panel();
			versionLabel = new Label();
			logoPanel.SuspendLayout();
			SuspendLayout();
			componentResourceManager.ApplyResources(exportButton, "ExportButton");
			exportButton.Name = "ExportButton";
			exportButton.Tag = "DLG_EXPORT_BUTTON";
			exportButton.UseVisualStyleBackColor = true;
			exportButton.Click += new EventHandler(ExportButton_Click);
			componentResourceManager.ApplyResources(progressBar, "ProgressBar");
			progressBar.Name = "ProgressBar";
			progressBar.Value = 90;
			ExportContent.DropDownStyle = ComboBoxStyle.DropDownList;
			ExportContent.DropDownWidth = 160;
			ExportContent.FormattingEnabled = true;
			componentResourceManager.ApplyResources(ExportContent, "ExportContent");
			ExportContent.Name = "ExportContent";
			label4.BackColor = Color.Transparent;
			componentResourceManager.ApplyResources(label4, "label4");
			label4.Name = "label4";
			label4.Tag = "DLG_EXPORT_LABEL";
			ExportTextures.DropDownStyle = ComboBoxStyle.DropDownList;
			ExportTextures.DropDownWidth = 160;
			ExportTextures.FormattingEnabled = true;
			componentResourceManager.ApplyResources(ExportTextures, "ExportTextures");
			ExportTextures.Name = "ExportTextures";
			label1.BackColor = Color.Transparent;
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			label1.Tag = "DLG_EXPORT_TEXTURES";
			includeLinkedFilesCheckBox.BackColor = Color.Transparent;
			includeLinkedFilesCheckBox.Checked = true;
			includeLinkedFilesCheckBox.CheckState = CheckState.Checked;
			componentResourceManager.ApplyResources(includeLinkedFilesCheckBox, "IncludeLinkedFiles");
			includeLinkedFilesCheckBox.Name = "IncludeLinkedFiles";
			includeLinkedFilesCheckBox.Tag = "DLG_EXPORT_INCLUDE_LINKS";
			includeLinkedFilesCheckBox.UseVisualStyleBackColor = false;
			label5.BackColor = Color.Transparent;
			componentResourceManager.ApplyResources(label5, "label5");
			label5.Name = "label5";
			label5.Tag = "DLG_EXPORT_EXCLUDE_SIZE";
			componentResourceManager.ApplyResources(minimalSizeTextBox, "MinimalSize");
			minimalSizeTextBox.Name = "MinimalSize";
			CollapseMode.DropDownStyle = ComboBoxStyle.DropDownList;
			CollapseMode.DropDownWidth = 160;
			CollapseMode.FormattingEnabled = true;
			componentResourceManager.ApplyResources(CollapseMode, "CollapseMode");
			CollapseMode.Name = "CollapseMode";
			label6.BackColor = Color.Transparent;
			componentResourceManager.ApplyResources(label6, "label6");
			label6.Name = "label6";
			label6.Tag = "DLG_EXPORT_COLLAPSE";
			componentResourceManager.ApplyResources(label3, "label3");
			label3.BackColor = Color.Transparent;
			label3.Name = "label3";
			exportVegetationCheckBox.BackColor = Color.Transparent;
			exportVegetationCheckBox.Checked = true;
			exportVegetationCheckBox.CheckState = CheckState.Checked;
			componentResourceManager.ApplyResources(exportVegetationCheckBox, "exportVegetation");
			exportVegetationCheckBox.Name = "exportVegetation";
			exportVegetationCheckBox.Tag = "DLG_EXPORT_VEGETATION";
			exportVegetationCheckBox.UseVisualStyleBackColor = false;
			linePanel01.BackColor = Color.Black;
			componentResourceManager.ApplyResources(linePanel01, "LinePanel01");
			linePanel01.Name = "LinePanel01";
			componentResourceManager.ApplyResources(panel1, "panel1");
			panel1.BackColor = Color.Black;
			panel1.Name = "panel1";
			componentResourceManager.ApplyResources(onlineHelpLinkLabel, "onlineHelplinkLabel");
			onlineHelpLinkLabel.LinkColor = Color.Black;
			onlineHelpLinkLabel.Name = "onlineHelplinkLabel";
			onlineHelpLinkLabel.TabStop = true;
			onlineHelpLinkLabel.Tag = "DLG_EXPORT_ONLINE_HELP";
			onlineHelpLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(OnlineHelpLinkLabel_LinkClicked);
			ExportDetail.DropDownStyle = ComboBoxStyle.DropDownList;
			ExportDetail.DropDownWidth = 160;
			ExportDetail.FormattingEnabled = true;
			componentResourceManager.ApplyResources(ExportDetail, "ExportDetail");
			ExportDetail.Name = "ExportDetail";
			label8.BackColor = Color.Transparent;
			componentResourceManager.ApplyResources(label8, "label8");
			label8.Name = "label8";
			label8.Tag = "DLG_EXPORT_MESH";
			componentResourceManager.ApplyResources(excludeMEPCheckBox, "ExcludeMEPcheckBox");
			excludeMEPCheckBox.Name = "ExcludeMEPcheckBox";
			excludeMEPCheckBox.Tag = "DLG_EXPORT_EXCLUDEMEPCHECKBOX";
			excludeMEPCheckBox.UseVisualStyleBackColor = true;
			logoPanel.BackColor = SystemColors.Control;
			logoPanel.BackgroundImage = global::JalreBex.BelneTo.Revit.Properties.Resources.TmLogo;
			componentResourceManager.ApplyResources(logoPanel, "LogoPanel");
			logoPanel.Controls.Add(versionLabel);
			logoPanel.Name = "LogoPanel";
			versionLabel.BackColor = Color.Transparent;
			versionLabel.ForeColor = Color.Black;
			componentResourceManager.ApplyResources(versionLabel, "versionLabel");
			versionLabel.Name = "versionLabel";
			componentResourceManager.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Control;
			Controls.Add(excludeMEPCheckBox);
			Controls.Add(label8);
			Controls.Add(onlineHelpLinkLabel);
			Controls.Add(ExportDetail);
			Controls.Add(panel1);
			Controls.Add(linePanel01);
			Controls.Add(logoPanel);
			Controls.Add(exportVegetationCheckBox);
			Controls.Add(label3);
			Controls.Add(CollapseMode);
			Controls.Add(label6);
			Controls.Add(minimalSizeTextBox);
			Controls.Add(label5);
			Controls.Add(includeLinkedFilesCheckBox);
			Controls.Add(ExportTextures);
			Controls.Add(label1);
			Controls.Add(ExportContent);
			Controls.Add(progressBar);
			Controls.Add(exportButton);
			Controls.Add(label4);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ExportSettingsDialog";
			Tag = "DLG_EXPORT_TITLE";
			logoPanel.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Reads the settings back from the store that ExportButton_Click saved, so the export uses
		/// the values chosen in the form.
		/// </summary>
		private void RunExport()
		{
			ExportSettings exportSettings = ExportSettingsStore.GetExportSettings();
			ExportResult result = exporter.StartExport(ExportFilePath, exportSettings);
			ShowExportResult(result);
		}
	}
}
