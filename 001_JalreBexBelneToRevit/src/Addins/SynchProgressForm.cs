/*
 * Runs the export as soon as the dialog is shown and writes an .fbx file under the temp folder. On
 * success the dialog closes with OK; otherwise it stays open and shows a localized message for the
 * result. The constructor puts the Revit document in a static field that other code reads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using TelriRo.RevitExport;

namespace JalreBex.BelneTo.Revit
{
    // The synch's progress window: runs the synch when shown, closes with OK when it is done, else shows the result.
    public class SynchProgressForm : Form
    {
        // The document being synchronized (EventManager records its changes for the next synch).
        internal static Document Document;

        private TelriroVisualize visualize;

        private ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top };

        private Label resultLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public SynchProgressForm(Document document, TelriroVisualize visualize)
        {
            Document = document;
            this.visualize = visualize;
            Text = Localization.LocalizationManager.GetString("DLG_SYNCH_TITLE");
            ClientSize = new Size(360, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The Fill label is added before the Top bar so that docking places the bar first and
            // the label takes the area left below it.
            Controls.Add(resultLabel);
            Controls.Add(progressBar);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Paints the form now, because no paint messages are handled while the blocking export
            // runs.
            Update();
            ExportResult result = visualize.StartExport(Path.Combine(Path.GetTempPath(), "Telriro", visualize.GetSceneName() + ".fbx"), ExportSettingsStore.GetRevitSettings());
            if (result != ExportResult.AllDone)
            {
                // Builds the resource key from the upper-cased result name. Returning without
                // setting DialogResult keeps the dialog open.
                resultLabel.Text = Localization.LocalizationManager.GetString("DLG_SYNCH_RESULT_" + result.ToString().ToUpperInvariant());
                return;
            }
            if (EventManager.NeedsSynchronization(Document))
                new SaveRequiredForm(Document).ShowDialog(this);
            DialogResult = DialogResult.OK;
        }

        internal void SetProgressBar(int value)
        {
            progressBar.Value = value;
            // Repaints at once so the new value shows even while the UI thread is busy with the
            // export.
            progressBar.Update();
        }
    }
}
