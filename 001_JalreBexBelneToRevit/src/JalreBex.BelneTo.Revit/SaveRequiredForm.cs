using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalreBex.BelneTo.Revit
{
  public class SaveRequiredForm : Form
  {
    Autodesk.Revit.DB.Document _doc = null;

    private System.ComponentModel.IContainer components = null;
    private CheckBox nomorecheckBox;
    private Button closebutton;
    private Label label1;

    public SaveRequiredForm(Autodesk.Revit.DB.Document doc)
    {
      _doc = doc;
      InitializeComponent();
      // Replaces the designer text of each control whose Tag holds a non-empty key with the
      // localized string for that key, so closebutton, whose Tag is empty, keeps "OK".
      foreach (Control control in Controls)
      {
        if (control.Tag != null && (!string.IsNullOrEmpty(control.Tag.ToString())))
          control.Text = Localization.LocalizationManager.GetString(control.Tag.ToString());
      }
    }

    private void SaveRequiredForm_Load(object sender, EventArgs e)
    {

    }

    private void closebutton_Click(object sender, EventArgs e)
    {
      // The document is handed to EventManager only when the box is ticked; closebutton's
      // DialogResult of OK closes the dialog in both cases.
      if (nomorecheckBox.Checked)
      {
        EventManager.TryCacheSynchId(_doc);
      }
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveRequiredForm));
      this.nomorecheckBox = new CheckBox();
      this.closebutton = new Button();
      this.label1 = new Label();
      this.SuspendLayout();
      // 
      // nomorecheckBox
      // 
      this.nomorecheckBox.AutoSize = true;
      this.nomorecheckBox.Location = new Point(15, 66);
      this.nomorecheckBox.Name = "nomorecheckBox";
      this.nomorecheckBox.Size = new Size(203, 17);
      this.nomorecheckBox.TabIndex = 0;
      this.nomorecheckBox.Tag = "DLG_NOTIFY_DO_NOT_SHOW_AGAIN";
      this.nomorecheckBox.Text = "Don't remind me again for this session";
      this.nomorecheckBox.UseVisualStyleBackColor = true;
      // 
      // closebutton
      // 
      this.closebutton.DialogResult = DialogResult.OK;
      this.closebutton.Location = new Point(148, 97);
      this.closebutton.Name = "closebutton";
      this.closebutton.Size = new Size(75, 23);
      this.closebutton.TabIndex = 1;
      this.closebutton.Tag = "";
      this.closebutton.Text = "OK";
      this.closebutton.UseVisualStyleBackColor = true;
      this.closebutton.Click += new EventHandler(this.closebutton_Click);
      // 
      // label1
      // 
      this.label1.Location = new Point(12, 13);
      this.label1.Name = "label1";
      this.label1.Size = new Size(346, 50);
      this.label1.TabIndex = 2;
      this.label1.Tag = "DLG_NOTIFY_LABEL1";
      this.label1.Text = "Save your Sketchup project to keep the link with Telriro";
      // 
      // SaveRequiredForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(370, 132);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.closebutton);
      this.Controls.Add(this.nomorecheckBox);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.Icon = (Icon)resources.GetObject("$this.Icon");
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SaveRequiredForm";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Tag = "DLG_NOTIFY_TITLE1";
      this.Load += new EventHandler(this.SaveRequiredForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
