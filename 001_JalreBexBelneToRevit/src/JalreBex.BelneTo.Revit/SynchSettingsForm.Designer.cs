using System;
using System.Windows.Forms;
using System.Drawing;
using JalreBex.BelneTo.Revit.Properties;
using DalnoRo.Framework.Gallelia;

namespace JalreBex.BelneTo.Revit
{
    partial class SynchSettingsForm
    {

        private bool bIsChangingText = true;
        private bool bIsInitializing = true;
        private ExportSettings exportSettings;
        Autodesk.Revit.DB.Document doc;

#region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.versionLabel = new System.Windows.Forms.Label();
            this.settingstabControl = new System.Windows.Forms.TabControl();
            this.synchtabPage = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.forceSynchbutton = new System.Windows.Forms.Button();
            this.seeMorebutton = new System.Windows.Forms.Button();
            this.historylabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.UseTMMaterialcheckBox = new System.Windows.Forms.CheckBox();
            this.MinimalSizeInch = new System.Windows.Forms.TextBox();
            this.ExportBimcheckBox = new System.Windows.Forms.CheckBox();
            this.OptimisecheckBox = new System.Windows.Forms.CheckBox();
            this.MinimalSizeMeter = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.misctabPage = new System.Windows.Forms.TabPage();
            this.portlabel = new System.Windows.Forms.Label();
            this.porttextBox = new System.Windows.Forms.TextBox();
            this.ExcludeSmallObjects = new System.Windows.Forms.CheckBox();
            this.CollapseMode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.UseTMObjectcheckBox = new System.Windows.Forms.CheckBox();
            this.ResetToFactorybutton = new System.Windows.Forms.Button();
            this.SaveAsDefaultsbutton = new System.Windows.Forms.Button();
            this.UseFullUV = new System.Windows.Forms.CheckBox();
            this.ExcludeMEPcheckBox = new System.Windows.Forms.CheckBox();
            this.settingstabControl.SuspendLayout();
            this.synchtabPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.misctabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // versionLabel
            // 
            this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.versionLabel.BackColor = System.Drawing.Color.Transparent;
            this.versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.versionLabel.ForeColor = System.Drawing.Color.Black;
            this.versionLabel.ImeMode = ImeMode.NoControl;
            this.versionLabel.Location = new Point(14, 347);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(172, 18);
            this.versionLabel.TabIndex = 24;
            this.versionLabel.Text = "v0.0";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // settingstabControl
            // 
            this.settingstabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.settingstabControl.Controls.Add(this.synchtabPage);
            this.settingstabControl.Controls.Add(this.misctabPage);
            this.settingstabControl.Location = new Point(154, 13);
            this.settingstabControl.Name = "settingstabControl";
            this.settingstabControl.SelectedIndex = 0;
            this.settingstabControl.Size = new Size(467, 352);
            this.settingstabControl.TabIndex = 25;
            // 
            // synchtabPage
            // 
            this.synchtabPage.Controls.Add(this.ResetToFactorybutton);
            this.synchtabPage.Controls.Add(this.SaveAsDefaultsbutton);
            this.synchtabPage.Controls.Add(this.groupBox3);
            this.synchtabPage.Controls.Add(this.groupBox2);
            this.synchtabPage.Controls.Add(this.CollapseMode);
            this.synchtabPage.Controls.Add(this.label6);
            this.synchtabPage.Controls.Add(this.ExportBimcheckBox);
            this.synchtabPage.Location = new Point(4, 22);
            this.synchtabPage.Name = "synchtabPage";
            this.synchtabPage.Padding = new Padding(3);
            this.synchtabPage.Size = new Size(459, 326);
            this.synchtabPage.TabIndex = 0;
            this.synchtabPage.Tag = "DLG_SETTINGS_TAB_SYNCH";
            this.synchtabPage.Text = "Synch";
            this.synchtabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.forceSynchbutton);
            this.groupBox1.Controls.Add(this.seeMorebutton);
            this.groupBox1.Controls.Add(this.historylabel);
            this.groupBox1.Location = new Point(9, 242);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(424, 44);
            this.groupBox1.TabIndex = 22;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "DEBUG";
            this.groupBox1.Visible = false;
            // 
            // forceSynchbutton
            // 
            this.forceSynchbutton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.forceSynchbutton.Location = new Point(317, 15);
            this.forceSynchbutton.Name = "forceSynchbutton";
            this.forceSynchbutton.Size = new Size(97, 20);
            this.forceSynchbutton.TabIndex = 24;
            this.forceSynchbutton.Text = "Resynch!";
            this.forceSynchbutton.UseVisualStyleBackColor = true;
            // 
            // seeMorebutton
            // 
            this.seeMorebutton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.seeMorebutton.Location = new Point(10, 16);
            this.seeMorebutton.Name = "seeMorebutton";
            this.seeMorebutton.Size = new Size(94, 20);
            this.seeMorebutton.TabIndex = 23;
            this.seeMorebutton.Text = "Infos...";
            this.seeMorebutton.UseVisualStyleBackColor = true;
            this.seeMorebutton.Click += new EventHandler(this.See_More_button_Click);
            // 
            // historylabel
            // 
            this.historylabel.Location = new Point(17, 16);
            this.historylabel.Name = "historylabel";
            this.historylabel.Size = new Size(356, 19);
            this.historylabel.TabIndex = 13;
            this.historylabel.Text = "Added -    Modified -   Deleted -";
            this.historylabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ImeMode = ImeMode.NoControl;
            this.label2.Location = new Point(266, 96);
            this.label2.Name = "label2";
            this.label2.Size = new Size(50, 21);
            this.label2.TabIndex = 20;
            this.label2.Tag = "DLG_SETTINGS_METER";
            this.label2.Text = "Meter";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UseTMMaterialcheckBox
            // 
            this.UseTMMaterialcheckBox.Location = new Point(11, 19);
            this.UseTMMaterialcheckBox.Name = "UseTMMaterialcheckBox";
            this.UseTMMaterialcheckBox.RightToLeft = RightToLeft.No;
            this.UseTMMaterialcheckBox.Size = new Size(398, 33);
            this.UseTMMaterialcheckBox.TabIndex = 23;
            this.UseTMMaterialcheckBox.Tag = "DLG_SETTINGS_USETMMATERIALCHECKBOX";
            this.UseTMMaterialcheckBox.Text = "Use Telriro materials";
            this.UseTMMaterialcheckBox.UseVisualStyleBackColor = true;
            // 
            // MinimalSizeInch
            // 
            this.MinimalSizeInch.Location = new Point(322, 97);
            this.MinimalSizeInch.Name = "MinimalSizeInch";
            this.MinimalSizeInch.Size = new Size(52, 20);
            this.MinimalSizeInch.TabIndex = 19;
            this.MinimalSizeInch.Text = "0.2";
            this.MinimalSizeInch.TextAlign = HorizontalAlignment.Center;
            this.MinimalSizeInch.TextChanged += new System.EventHandler(this.MinimalSizeInch_TextChanged);
            // 
            // ExportBimcheckBox
            // 
            this.ExportBimcheckBox.Location = new Point(20, 39);
            this.ExportBimcheckBox.Name = "ExportBimcheckBox";
            this.ExportBimcheckBox.Size = new Size(191, 21);
            this.ExportBimcheckBox.TabIndex = 2;
            this.ExportBimcheckBox.Tag = "DLG_SETTINGS_EXPORTBIMCHECKBOX";
            this.ExportBimcheckBox.Text = "Export BIM Data";
            this.ExportBimcheckBox.UseVisualStyleBackColor = true;
            // 
            // OptimisecheckBox
            // 
            this.OptimisecheckBox.Location = new Point(11, 19);
            this.OptimisecheckBox.Name = "OptimisecheckBox";
            this.OptimisecheckBox.RightToLeft = RightToLeft.No;
            this.OptimisecheckBox.Size = new Size(333, 25);
            this.OptimisecheckBox.TabIndex = 1;
            this.OptimisecheckBox.Tag = "DLG_SETTINGS_OPTIMISECHECKBOX";
            this.OptimisecheckBox.Text = "Optimize model";
            this.OptimisecheckBox.UseVisualStyleBackColor = true;
            // 
            // MinimalSizeMeter
            // 
            this.MinimalSizeMeter.Location = new Point(211, 97);
            this.MinimalSizeMeter.Name = "MinimalSizeMeter";
            this.MinimalSizeMeter.Size = new Size(52, 20);
            this.MinimalSizeMeter.TabIndex = 17;
            this.MinimalSizeMeter.Text = "0.2";
            this.MinimalSizeMeter.TextAlign = HorizontalAlignment.Center;
            this.MinimalSizeMeter.TextChanged += new System.EventHandler(this.MinimalSizeMeter_TextChanged);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ImeMode = ImeMode.NoControl;
            this.label3.Location = new Point(377, 96);
            this.label3.Name = "label3";
            this.label3.Size = new Size(70, 21);
            this.label3.TabIndex = 21;
            this.label3.Tag = "DLG_SETTINGS_INCH";
            this.label3.Text = "Inch";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // misctabPage
            // 
            this.misctabPage.Controls.Add(this.portlabel);
            this.misctabPage.Controls.Add(this.groupBox1);
            this.misctabPage.Controls.Add(this.porttextBox);
            this.misctabPage.Location = new Point(4, 22);
            this.misctabPage.Name = "misctabPage";
            this.misctabPage.Padding = new Padding(3);
            this.misctabPage.Size = new Size(459, 326);
            this.misctabPage.TabIndex = 1;
            this.misctabPage.Tag = "DLG_SETTINGS_TAB_GENERAL";
            this.misctabPage.Text = "Misc";
            this.misctabPage.UseVisualStyleBackColor = true;
            // 
            // portlabel
            // 
            this.portlabel.BackColor = System.Drawing.Color.Transparent;
            this.portlabel.ImeMode = ImeMode.NoControl;
            this.portlabel.Location = new Point(13, 16);
            this.portlabel.Name = "portlabel";
            this.portlabel.Size = new Size(170, 18);
            this.portlabel.TabIndex = 18;
            this.portlabel.Tag = "DLG_SETTINGS_PORT";
            this.portlabel.Text = "Port de communication";
            this.portlabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // porttextBox
            // 
            this.porttextBox.Location = new Point(200, 16);
            this.porttextBox.Name = "porttextBox";
            this.porttextBox.Size = new Size(52, 20);
            this.porttextBox.TabIndex = 19;
            this.porttextBox.Text = "4767";
            this.porttextBox.TextAlign = HorizontalAlignment.Center;
            this.porttextBox.TextChanged += new System.EventHandler(this.porttextBox_TextChanged);
            // 
            // ExcludeSmallObjects
            // 
            this.ExcludeSmallObjects.Location = new Point(11, 90);
            this.ExcludeSmallObjects.Name = "ExcludeSmallObjects";
            this.ExcludeSmallObjects.Size = new Size(196, 38);
            this.ExcludeSmallObjects.TabIndex = 24;
            this.ExcludeSmallObjects.Tag = "DLG_SETTINGS_EXCLUDESMALLOBJECTS";
            this.ExcludeSmallObjects.Text = "Exclude objects smaller than ";
            this.ExcludeSmallObjects.UseVisualStyleBackColor = true;
            this.ExcludeSmallObjects.CheckedChanged += new System.EventHandler(this.ExcludeSmallObjects_CheckedChanged);
            // 
            // CollapseMode
            // 
            this.CollapseMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CollapseMode.DropDownWidth = 160;
            this.CollapseMode.FormattingEnabled = true;
            this.CollapseMode.Location = new Point(125, 10);
            this.CollapseMode.Name = "CollapseMode";
            this.CollapseMode.Size = new Size(153, 21);
            this.CollapseMode.TabIndex = 25;
            this.CollapseMode.SelectedIndexChanged += new System.EventHandler(this.exportmodecomboBox_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.ImeMode = ImeMode.NoControl;
            this.label6.Location = new Point(17, 3);
            this.label6.Name = "label6";
            this.label6.Size = new Size(102, 33);
            this.label6.TabIndex = 26;
            this.label6.Tag = "DLG_EXPORT_COLLAPSE";
            this.label6.Text = "Collapse";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(142, 142);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.BackgroundImage = Resources.TmLogo;
            this.pictureBox1.Location = new Point(5, 13);
            this.pictureBox1.TabIndex = 26;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.groupBox3.Controls.Add(this.ExcludeMEPcheckBox);
            this.groupBox3.Controls.Add(this.UseFullUV);
            this.groupBox3.Controls.Add(this.ExcludeSmallObjects);
            this.groupBox3.Controls.Add(this.OptimisecheckBox);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.MinimalSizeMeter);
            this.groupBox3.Controls.Add(this.MinimalSizeInch);
            this.groupBox3.Location = new Point(9, 162);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(444, 128);
            this.groupBox3.TabIndex = 28;
            this.groupBox3.TabStop = false;
            this.groupBox3.Tag = "DLG_SETTINGS_OPTIMIZATION_GROUP";
            this.groupBox3.Text = "OPTIMIZATION";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.UseTMObjectcheckBox);
            this.groupBox2.Controls.Add(this.UseTMMaterialcheckBox);
            this.groupBox2.Location = new Point(9, 66);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(444, 90);
            this.groupBox2.TabIndex = 27;
            this.groupBox2.TabStop = false;
            this.groupBox2.Tag = "DLG_SETTINGS_SUBSTITUTE_GROUP";
            this.groupBox2.Text = "SUBSTITUTION";
            // 
            // UseTMObjectcheckBox
            // 
            this.UseTMObjectcheckBox.Location = new Point(11, 51);
            this.UseTMObjectcheckBox.Name = "UseTMObjectcheckBox";
            this.UseTMObjectcheckBox.RightToLeft = RightToLeft.No;
            this.UseTMObjectcheckBox.Size = new Size(398, 33);
            this.UseTMObjectcheckBox.TabIndex = 24;
            this.UseTMObjectcheckBox.Tag = "DLG_SETTINGS_USETMOBJECTCHECKBOX";
            this.UseTMObjectcheckBox.Text = "Use Telriro objects";
            this.UseTMObjectcheckBox.UseVisualStyleBackColor = true;
            // 
            // ResetToFactorybutton
            // 
            this.ResetToFactorybutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ResetToFactorybutton.Location = new Point(262, 296);
            this.ResetToFactorybutton.Name = "ResetToFactorybutton";
            this.ResetToFactorybutton.Size = new Size(138, 23);
            this.ResetToFactorybutton.TabIndex = 30;
            this.ResetToFactorybutton.Tag = "DLG_SETTINGS_RESET_TO_FACTORY";
            this.ResetToFactorybutton.Text = "Reset to Factory";
            this.ResetToFactorybutton.UseVisualStyleBackColor = true;
            this.ResetToFactorybutton.Click += new EventHandler(this.Reset_button_Click);
            // 
            // SaveAsDefaultsbutton
            // 
            this.SaveAsDefaultsbutton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
            this.SaveAsDefaultsbutton.Location = new Point(60, 296);
            this.SaveAsDefaultsbutton.Name = "SaveAsDefaultsbutton";
            this.SaveAsDefaultsbutton.Size = new Size(138, 23);
            this.SaveAsDefaultsbutton.TabIndex = 29;
            this.SaveAsDefaultsbutton.Tag = "DLG_SETTINGS_SAVE_AS_DEFAULT";
            this.SaveAsDefaultsbutton.Text = "Save as Defaults";
            this.SaveAsDefaultsbutton.UseVisualStyleBackColor = true;
            this.SaveAsDefaultsbutton.Click += new EventHandler(this.SaveSettingsbutton_Click);
            // 
            // UseFullUV
            // 
            this.UseFullUV.Location = new Point(11, 70);
            this.UseFullUV.Name = "UseFullUV";
            this.UseFullUV.RightToLeft = RightToLeft.No;
            this.UseFullUV.Size = new Size(333, 25);
            this.UseFullUV.TabIndex = 25;
            this.UseFullUV.Tag = "DLG_SETTINGS_FULLUV";
            this.UseFullUV.Text = "Fix UV problems";
            this.UseFullUV.UseVisualStyleBackColor = true;
            // 
            // ExcludeMEPcheckBox
            // 
            this.ExcludeMEPcheckBox.Location = new Point(11, 44);
            this.ExcludeMEPcheckBox.Name = "ExcludeMEPcheckBox";
            this.ExcludeMEPcheckBox.RightToLeft = RightToLeft.No;
            this.ExcludeMEPcheckBox.Size = new Size(333, 25);
            this.ExcludeMEPcheckBox.TabIndex = 26;
            this.ExcludeMEPcheckBox.Tag = "DLG_SETTINGS_EXCLUDEMEPCHECKBOX";
            this.ExcludeMEPcheckBox.Text = "Exclude MEP famillies";
            this.ExcludeMEPcheckBox.UseVisualStyleBackColor = true;
            // 
            // SynchSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(623, 366);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.settingstabControl);
            this.Controls.Add(this.versionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SynchSettingsForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Tag = "DLG_SETTINGS_TITLE";
            this.Text = "Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Settings_form_FormClosing);
            this.settingstabControl.ResumeLayout(false);
            this.synchtabPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.misctabPage.ResumeLayout(false);
            this.misctabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

#endregion

        public ComboBox CollapseMode;
        private CheckBox ExportBimcheckBox;
        private Button forceSynchbutton;
        private CheckBox UseTMObjectcheckBox;
        private CheckBox UseTMMaterialcheckBox;
        private Button seeMorebutton;
        private Label historylabel;
        private Label portlabel;
        private TextBox porttextBox;
        private Label label3;
        private TextBox MinimalSizeMeter;
        private Label label2;
        private CheckBox OptimisecheckBox;
        private CheckBox ExcludeSmallObjects;
        private TextBox MinimalSizeInch;
        private Label versionLabel;
        private PictureBox pictureBox1;
        private Button SaveAsDefaultsbutton;
        private Button ResetToFactorybutton;
        private CheckBox UseFullUV;
        private CheckBox ExcludeMEPcheckBox;
        private System.Windows.Forms.TabControl settingstabControl;
        private System.Windows.Forms.TabPage synchtabPage;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TabPage misctabPage;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
