using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalreBex.BelneTo.Revit
{
    partial class DetailedHistoryForm
    {
        private IContainer components;

        private TabControl tabControl1;

        private TabPage AddedtabPage;

        private TextBox AddedtextBox;

        private TabPage ModifiedtabPage;

        private TextBox ModifiedtextBox;

        private TabPage DeletedtabPage;

        private TextBox DeletedtextBox;

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(DetailedHistoryForm));
            tabControl1 = new TabControl();
            AddedtabPage = new TabPage();
            AddedtextBox = new TextBox();
            ModifiedtabPage = new TabPage();
            ModifiedtextBox = new TextBox();
            DeletedtabPage = new TabPage();
            DeletedtextBox = new TextBox();
            tabControl1.SuspendLayout();
            AddedtabPage.SuspendLayout();
            ModifiedtabPage.SuspendLayout();
            DeletedtabPage.SuspendLayout();
            SuspendLayout();

            tabControl1.Controls.Add(AddedtabPage);
            tabControl1.Controls.Add(ModifiedtabPage);
            tabControl1.Controls.Add(DeletedtabPage);
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(461, 328);
            tabControl1.TabIndex = 0;

            AddedtabPage.Controls.Add(AddedtextBox);
            AddedtabPage.Location = new Point(4, 22);
            AddedtabPage.Name = "AddedtabPage";
            AddedtabPage.Padding = new Padding(3);
            AddedtabPage.Size = new Size(453, 302);
            AddedtabPage.TabIndex = 0;
            AddedtabPage.Text = "Added";
            AddedtabPage.UseVisualStyleBackColor = true;

            AddedtextBox.Dock = DockStyle.Fill;
            AddedtextBox.Location = new Point(3, 3);
            AddedtextBox.Multiline = true;
            AddedtextBox.Name = "AddedtextBox";
            AddedtextBox.ReadOnly = true;
            AddedtextBox.ScrollBars = ScrollBars.Vertical;
            AddedtextBox.Size = new Size(447, 296);
            AddedtextBox.TabIndex = 0;

            ModifiedtabPage.Controls.Add(ModifiedtextBox);
            ModifiedtabPage.Location = new Point(4, 22);
            ModifiedtabPage.Name = "ModifiedtabPage";
            ModifiedtabPage.Padding = new Padding(3);
            ModifiedtabPage.Size = new Size(453, 302);
            ModifiedtabPage.TabIndex = 1;
            ModifiedtabPage.Text = "Modified";
            ModifiedtabPage.UseVisualStyleBackColor = true;

            ModifiedtextBox.Dock = DockStyle.Fill;
            ModifiedtextBox.Location = new Point(3, 3);
            ModifiedtextBox.Multiline = true;
            ModifiedtextBox.Name = "ModifiedtextBox";
            ModifiedtextBox.ReadOnly = true;
            ModifiedtextBox.ScrollBars = ScrollBars.Vertical;
            ModifiedtextBox.Size = new Size(447, 296);
            ModifiedtextBox.TabIndex = 1;

            DeletedtabPage.Controls.Add(DeletedtextBox);
            DeletedtabPage.Location = new Point(4, 22);
            DeletedtabPage.Name = "DeletedtabPage";
            DeletedtabPage.Size = new Size(453, 302);
            DeletedtabPage.TabIndex = 2;
            DeletedtabPage.Text = "Deleted";
            DeletedtabPage.UseVisualStyleBackColor = true;

            DeletedtextBox.Dock = DockStyle.Fill;
            DeletedtextBox.Location = new Point(0, 0);
            DeletedtextBox.Multiline = true;
            DeletedtextBox.Name = "DeletedtextBox";
            DeletedtextBox.ReadOnly = true;
            DeletedtextBox.ScrollBars = ScrollBars.Vertical;
            DeletedtextBox.Size = new Size(453, 302);
            DeletedtextBox.TabIndex = 1;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(461, 328);
            Controls.Add(tabControl1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "DetailedHistoryForm";
            Text = "DetailedHistoryForm";
            Load += new EventHandler(DetailedHistoryForm_Load);
            tabControl1.ResumeLayout(false);
            AddedtabPage.ResumeLayout(false);
            AddedtabPage.PerformLayout();
            ModifiedtabPage.ResumeLayout(false);
            ModifiedtabPage.PerformLayout();
            DeletedtabPage.ResumeLayout(false);
            DeletedtabPage.PerformLayout();
            ResumeLayout(false);
        }
    }
}
