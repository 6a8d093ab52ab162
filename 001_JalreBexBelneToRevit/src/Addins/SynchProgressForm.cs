using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace JalreBex.BelneTo.Revit
{
    public class SynchProgressForm : Form
    {
        internal static Document Document;

        private TelriroVisualize visualize;

        private ProgressBar progressBar = new ProgressBar();

        public SynchProgressForm(Document document, TelriroVisualize visualize)
        {
            Document = document;
            this.visualize = visualize;
            Controls.Add(progressBar);
        }

        internal void SetProgressBar(int value)
        {
            progressBar.Value = value;
        }
    }
}
