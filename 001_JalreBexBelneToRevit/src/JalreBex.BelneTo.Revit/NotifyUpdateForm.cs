/*
 * Shows a topmost, fixed-size dialog about an available update. The constructor replaces the
 * caption of each control that has a Tag with the localized string for that key. The caller then
 * uses SetMessage to localize the body text and window title and to store a URL. The download
 * button opens that URL and returns OK; the later button returns Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Logging;
using Localization;

namespace JalreBex.BelneTo.Revit
{
    public class NotifyUpdateForm : Form
    {
        private string mMoreInfos = string.Empty;
        private IContainer components;
        private Button downloadButton;
        private Button laterButton;
        private Label labelText;
        private PictureBox pictureBox1;

        public NotifyUpdateForm()
        {
            InitializeComponent();

            // Only direct children of the form are visited. The picture box has no Tag and the
            // label's Tag is empty, so both keep their text.
            foreach (Control control in this.Controls)
            {
                if(control.Tag == null)
                {
                    continue;
                }
                if(!string.IsNullOrEmpty(control.Tag.ToString()))
                {
                    control.Text = LocalizationManager.GetString(control.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Both text arguments are localization keys. An empty title key leaves the window title
        /// blank.
        /// </summary>
        internal void SetMessage(string versionText, string moreInfosText, string moreInfosURL)
        {
            labelText.Text = LocalizationManager.GetString(versionText);
            if(string.IsNullOrEmpty(moreInfosText))
                Text = "";
            else
            {
                this.Text = LocalizationManager.GetString(moreInfosText);
            }
            mMoreInfos = moreInfosURL;
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty URL opens nothing. Any exception from the shell launch is logged and
                // swallowed.
                if (!string.IsNullOrEmpty(mMoreInfos))
                {
                    System.Diagnostics.Process.Start(mMoreInfos);
                }
            }
            catch (System.Exception exception)
            {
                Logger.LogException("NotifyUpdateForm linkLabel", exception);
            }
        }

        private void laterButton_Click(object sender, EventArgs e)
        {

        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true marks Escape as handled, so it is not processed further.
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotifyUpdateForm));
            this.downloadButton = new Button();
            this.laterButton = new Button();
            this.labelText = new Label();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // downloadButton
            // 
            resources.ApplyResources(this.downloadButton, "donwloadbutton");
            this.downloadButton.DialogResult = DialogResult.OK;
            this.downloadButton.Name = "donwloadbutton";
            this.downloadButton.Tag = "DLG_NOTIFY_VERSION_DOWNLOAD";
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new EventHandler(this.downloadButton_Click);
            // 
            // laterButton
            // 
            resources.ApplyResources(this.laterButton, "laterbutton");
            this.laterButton.DialogResult = DialogResult.Cancel;
            this.laterButton.Name = "laterbutton";
            this.laterButton.Tag = "DLG_NOTIFY_VERSION_LATER";
            this.laterButton.UseVisualStyleBackColor = true;
            this.laterButton.Click += new EventHandler(this.laterButton_Click);
            // 
            // labelText
            // 
            resources.ApplyResources(this.labelText, "labelText");
            this.labelText.Name = "labelText";
            this.labelText.Tag = "";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = Properties.Resources.Information_Sign;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // NotifyUpdateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.laterButton);
            this.Controls.Add(this.downloadButton);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyUpdateForm";
            this.TopMost = true;
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
