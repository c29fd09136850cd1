/*
 * Shows a fixed-size dialog with one centred text label; its OK button both sets DialogResult.OK
 * and closes the form, and Enter presses it as the accept button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HTSHelper
{
  /// <summary>
  /// About box: the program's name, version, date and author, and an OK button that closes it.
  /// </summary>
  public class AboutDialog : Form
  {
    private Label AboutLabel;
    private Button OkButton;

    private void InitializeComponent()
    {
      AboutLabel = new Label();
      OkButton = new Button();
      SuspendLayout();
      AboutLabel.AutoEllipsis = true;
      AboutLabel.Location = new Point(10, 17);
      AboutLabel.Name = "AboutLabel";
      AboutLabel.Size = new Size(400, 40);
      AboutLabel.TabIndex = 0;
      AboutLabel.Text = "HTSHelper utility. Version 1.0 / Mar 14, 2012. Written by John Smith.";
      AboutLabel.TextAlign = ContentAlignment.MiddleCenter;
      OkButton.DialogResult = DialogResult.OK;
      OkButton.Location = new Point(172, 70);
      OkButton.Name = "OkButton";
      OkButton.Size = new Size(66, 30);
      OkButton.TabIndex = 1;
      OkButton.Text = "OK";
      OkButton.UseVisualStyleBackColor = true;
      OkButton.Click += new EventHandler(this.OkButton_Click);
      AcceptButton = OkButton;
      AutoScaleDimensions = new SizeF(8f, 16f);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(420, 112);
      Controls.Add(OkButton);
      Controls.Add(AboutLabel);
      Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = nameof (AboutDialog);
      Text = "About HTS Helper";
      ResumeLayout(false);
    }

    public AboutDialog()
    {
      this.InitializeComponent();
    }

    private void OkButton_Click(object sender,EventArgs e)
    {
      this.Close();
    }
  }
}
