/*
 * Drives a dialog that gathers a correction method, input and output files, their formats, rows
 * per plate, a t-test level and output precision, then runs one HTSHelper job. Change handlers
 * keep dependent controls in step: choosing a method renames the output file, typing an input path
 * picks an input format and toggles the rows-per-plate controls, and an output extension picks the
 * output format. On Execute, list positions are mapped to Actions and FileFormats values and
 * passed to an HTSHelper. Its errors reach the form through the nested WinUI and are shown
 * together, and the form closes only after success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace HTSHelper
{
  public class MainForm : Form
  {
    private IContainer components;
    private ComboBox ActionBox;
    private TextBox InputFileTextBox;
    private Button ChooseFileButton;
    private TextBox OutputFileTextBox;
    private ComboBox InputFormatBox;
    private Label RowsPerPlateLabel;
    private NumericUpDown RowsPerPlate;
    private Label RowsDescr;
    private ComboBox OutputFormatBox;
    private Label TTestProbLevel;
    private ComboBox TTestLevelBox;
    private NumericUpDown OutputPrecision;
    private Label PrecisionDesr;
    private Button ExitButton;
    private Button ExecuteButton;
    private Button AboutButton;
    private LinkLabel WebLink;
    /// <summary>
    /// Filled by WinUI.Error during one Execute, and recreated just before each run so earlier
    /// messages are not shown again.
    /// </summary>
    protected List<string> Errors;
    /// <summary>
    /// Parallel to the TTestLevelBox items added in InitAlphaLevels, so a selected index reads its
    /// alpha directly; adding or reordering one without the other reads the wrong level.
    /// </summary>
    protected static double[] Alphas = new double[]{0.3, 0.25, 0.2, 0.15, 0.1, 0.05, 0.025, 0.02, 0.015, 0.01, 0.005, 0.001};

    /// <summary>
    /// Adapter handed to HTSHelper: log text is dropped, Warning returns false for every prompt,
    /// and Abort closes the owning form.
    /// </summary>
    private class WinUI : UserInterface
    {
      MainForm Win;

      internal WinUI(MainForm F)
      {
        this.Win = F;
      }

      public override void Run()
      { }

      public override void Abort()
      {
        this.Win.Close();
      }

      public override void LogWrite(string Text)
      { }

      public override void LogWriteLine(string Text)
      { }

      public override bool Warning(string Text)
      {
        return false;
      }

      // Collects the error message for display after execution
      public override void Error(string Text)
      {
        this.Win.Errors.Add(Text);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing&&this.components!=null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and places every control and wires its handlers; Execute and the rows-per-plate
    /// controls start disabled until an input path enables them.
    /// </summary>
    private void InitializeComponent()
    {
      Label ActionLabel;
      Label InputFileLabel;
      Label OutputFileLabel;
      Label InputFormatLabel;
      Label OutputFormatLabel;
      Label OutputPecisionLabel;
      ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (MainForm));
      ActionLabel = new Label();
      ActionBox = new ComboBox();
      InputFileLabel = new Label();
      InputFileTextBox = new TextBox();
      ChooseFileButton = new Button();
      OutputFileLabel = new Label();
      OutputFileTextBox = new TextBox();
      InputFormatLabel = new Label();
      InputFormatBox = new ComboBox();
      RowsPerPlateLabel = new Label();
      RowsPerPlate = new NumericUpDown();
      RowsDescr = new Label();
      OutputFormatLabel = new Label();
      OutputFormatBox = new ComboBox();
      TTestProbLevel = new Label();
      TTestLevelBox = new ComboBox();
      OutputPecisionLabel = new Label();
      OutputPrecision = new NumericUpDown();
      PrecisionDesr = new Label();
      ExitButton = new Button();
      ExecuteButton = new Button();
      AboutButton = new Button();
      WebLink = new LinkLabel();
      ((ISupportInitialize)RowsPerPlate).BeginInit();
      ((ISupportInitialize)OutputPrecision).BeginInit();
      SuspendLayout();
      ActionLabel.AutoEllipsis = true;
      ActionLabel.AutoSize = true;
      ActionLabel.Location = new Point(10, 17);
      ActionLabel.Margin = new Padding(0, 0, 3, 0);
      ActionLabel.Name = "ActionLabel";
      ActionLabel.Size = new Size(164, 17);
      ActionLabel.TabIndex = 0;
      ActionLabel.Text = "Error Correction Method:";
      ActionLabel.TextAlign = ContentAlignment.MiddleLeft;
      InputFileLabel.AutoEllipsis = true;
      InputFileLabel.AutoSize = true;
      InputFileLabel.Location = new Point(10, 87);
      InputFileLabel.Margin = new Padding(0, 0, 3, 0);
      InputFileLabel.Name = "InputFileLabel";
      InputFileLabel.Size = new Size(144, 17);
      InputFileLabel.TabIndex = 0;
      InputFileLabel.Text = "Input Data File Name:";
      InputFileLabel.TextAlign = ContentAlignment.MiddleLeft;
      OutputFileLabel.AutoEllipsis = true;
      OutputFileLabel.AutoSize = true;
      OutputFileLabel.Location = new Point(10, 192);
      OutputFileLabel.Margin = new Padding(0, 0, 3, 0);
      OutputFileLabel.Name = "OutputFileLabel";
      OutputFileLabel.Size = new Size(122, 17);
      OutputFileLabel.TabIndex = 0;
      OutputFileLabel.Text = "Output File Name:";
      OutputFileLabel.TextAlign = ContentAlignment.MiddleLeft;
      InputFormatLabel.AutoEllipsis = true;
      InputFormatLabel.AutoSize = true;
      InputFormatLabel.Location = new Point(10, 122);
      InputFormatLabel.Margin = new Padding(0, 0, 3, 0);
      InputFormatLabel.Name = "InputFormatLabel";
      InputFormatLabel.Size = new Size(155, 17);
      InputFormatLabel.TabIndex = 0;
      InputFormatLabel.Text = "Input Data File Format: ";
      InputFormatLabel.TextAlign = ContentAlignment.MiddleLeft;
      OutputFormatLabel.AutoEllipsis = true;
      OutputFormatLabel.AutoSize = true;
      OutputFormatLabel.Location = new Point(10, 227);
      OutputFormatLabel.Margin = new Padding(0, 0, 3, 0);
      OutputFormatLabel.Name = "OutputFormatLabel";
      OutputFormatLabel.Size = new Size(133, 17);
      OutputFormatLabel.TabIndex = 0;
      OutputFormatLabel.Text = "Output File Format: ";
      OutputFormatLabel.TextAlign = ContentAlignment.MiddleLeft;
      OutputPecisionLabel.AutoEllipsis = true;
      OutputPecisionLabel.AutoSize = true;
      OutputPecisionLabel.Location = new Point(10, 262);
      OutputPecisionLabel.Margin = new Padding(0, 0, 3, 0);
      OutputPecisionLabel.Name = "OutputPecisionLabel";
      OutputPecisionLabel.Size = new Size(117, 17);
      OutputPecisionLabel.TabIndex = 0;
      OutputPecisionLabel.Text = "Output Precision:";
      OutputPecisionLabel.TextAlign = ContentAlignment.MiddleLeft;
      ActionBox.DropDownStyle = ComboBoxStyle.DropDownList;
      ActionBox.FormattingEnabled = true;
      ActionBox.Items.AddRange(new object[8]
      {
        "Matrix Error Amendment (MEA), T-test error detection",
        "Partial Mean Polish (PMP), T-test error detection",
        "Well Correction (WC)",
        "Well Correction + Matrix Error Amendment, T-test error detection",
        "Well Correction + Partial Mean Polish, T-test error detection",
        "B-score normalization",
        "Z-score normalization",
        "No Correction, Data Format Conversion "
      });
      ActionBox.Location = new Point(184, 13);
      ActionBox.Name = "ActionBox";
      ActionBox.Size = new Size(388, 24);
      ActionBox.TabIndex = 1;
      ActionBox.SelectedIndexChanged += new EventHandler(this.ActionBox_SelectedIndexChanged);
      InputFileTextBox.Location = new Point(184, 84);
      InputFileTextBox.MaxLength = 1000;
      InputFileTextBox.Name = "InputFileTextBox";
      InputFileTextBox.Size = new Size(354, 23);
      InputFileTextBox.TabIndex = 3;
      InputFileTextBox.TextChanged += new EventHandler(this.InputFileTextBox_TextChanged);
      ChooseFileButton.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
      ChooseFileButton.Location = new Point(541, 83);
      ChooseFileButton.Name = "ChooseFileButton";
      ChooseFileButton.Size = new Size(31, 25);
      ChooseFileButton.TabIndex = 4;
      ChooseFileButton.Text = "...";
      ChooseFileButton.UseVisualStyleBackColor = true;
      ChooseFileButton.Click += new EventHandler(this.ChooseFileButton_Click);
      OutputFileTextBox.Location = new Point(184, 189);
      OutputFileTextBox.MaxLength = 1010;
      OutputFileTextBox.Name = "OutputFileTextBox";
      OutputFileTextBox.Size = new Size(388, 23);
      OutputFileTextBox.TabIndex = 7;
      OutputFileTextBox.TextChanged += new EventHandler(this.OutputFileTextBox_TextChanged);
      InputFormatBox.DropDownStyle = ComboBoxStyle.DropDownList;
      InputFormatBox.FormattingEnabled = true;
      InputFormatBox.Items.AddRange(new object[5]
      {
        "Automatic (based on file extension)",
        ".mtx - Pseudo XML (HTS Corrector ver 5+)",
        ".mtr - Tabbed Values (HTS Corrector)",
        ".csv - Comma Separated HTS Data",
        ".csv - Comma Separated Database Table"
      });
      InputFormatBox.Location = new Point(184, 118);
      InputFormatBox.Name = "InputFormatBox";
      InputFormatBox.Size = new Size(388, 24);
      InputFormatBox.TabIndex = 5;
      InputFormatBox.SelectedIndexChanged += new EventHandler(this.InputFormatBox_SelectedIndexChanged);
      RowsPerPlateLabel.AutoEllipsis = true;
      RowsPerPlateLabel.AutoSize = true;
      RowsPerPlateLabel.Enabled = false;
      RowsPerPlateLabel.Location = new Point(10, 157);
      RowsPerPlateLabel.Margin = new Padding(0, 0, 3, 0);
      RowsPerPlateLabel.Name = "RowsPerPlateLabel";
      RowsPerPlateLabel.Size = new Size(168, 17);
      RowsPerPlateLabel.TabIndex = 0;
      RowsPerPlateLabel.Text = "Input File Rows per Plate:";
      RowsPerPlateLabel.TextAlign = ContentAlignment.MiddleLeft;
      RowsPerPlate.Enabled = false;
      RowsPerPlate.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 0);
      RowsPerPlate.Location = new Point(184, 153);
      RowsPerPlate.Name = "RowsPerPlate";
      RowsPerPlate.RightToLeft = RightToLeft.No;
      RowsPerPlate.Size = new Size(46, 24);
      RowsPerPlate.TabIndex = 6;
      RowsPerPlate.TextAlign = HorizontalAlignment.Right;
      RowsPerPlate.Value = new Decimal(1);
      RowsPerPlate.ValueChanged += new EventHandler(this.RowsPerPlate_ValueChanged);
      RowsDescr.AutoEllipsis = true;
      RowsDescr.Enabled = false;
      RowsDescr.Location = new Point(238, 154);
      RowsDescr.Name = "RowsDescr";
      RowsDescr.Size = new Size(333, 23);
      RowsDescr.TabIndex = 0;
      RowsDescr.TextAlign = ContentAlignment.MiddleLeft;
      OutputFormatBox.DropDownStyle = ComboBoxStyle.DropDownList;
      OutputFormatBox.FormattingEnabled = true;
      OutputFormatBox.Items.AddRange(new object[6]
      {
        "Same as the Input File Format",
        ".mtx - Pseudo XML (HTS Corrector ver 5+)",
        ".mtr - Tabbed Values (HTS Corrector)",
        ".csv - Comma Separated HTS Data",
        ".csv - Comma Separated Database Table",
        ".html - Web Page"
      });
      OutputFormatBox.Location = new Point(184, 225);
      OutputFormatBox.Name = "OutputFormatBox";
      OutputFormatBox.Size = new Size(388, 24);
      OutputFormatBox.TabIndex = 8;
      TTestProbLevel.AutoEllipsis = true;
      TTestProbLevel.AutoSize = true;
      TTestProbLevel.Location = new Point(10, 52);
      TTestProbLevel.Margin = new Padding(0, 0, 3, 0);
      TTestProbLevel.Name = "TTestProbLevel";
      TTestProbLevel.Size = new Size(157, 17);
      TTestProbLevel.TabIndex = 0;
      TTestProbLevel.Text = "T-test Probability Level:";
      TTestProbLevel.TextAlign = ContentAlignment.MiddleLeft;
      TTestLevelBox.DropDownStyle = ComboBoxStyle.DropDownList;
      TTestLevelBox.FormattingEnabled = true;
      TTestLevelBox.Location = new Point(184, 48);
      TTestLevelBox.Name = "TTestLevelBox";
      TTestLevelBox.Size = new Size(74, 24);
      TTestLevelBox.TabIndex = 2;
      OutputPrecision.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 0);
      OutputPrecision.Location = new Point(184, 259);
      OutputPrecision.Maximum = new Decimal(15);
      OutputPrecision.Minimum = new Decimal(1);
      OutputPrecision.Name = "OutputPrecision";
      OutputPrecision.Size = new Size(46, 24);
      OutputPrecision.TabIndex = 12;
      OutputPrecision.TextAlign = HorizontalAlignment.Right;
      OutputPrecision.Value = new Decimal(1);
      OutputPrecision.ValueChanged += new EventHandler(this.OutputPrecision_ValueChanged);
      PrecisionDesr.AutoEllipsis = true;
      PrecisionDesr.Location = new Point(238, 261);
      PrecisionDesr.Name = "PrecisionDesr";
      PrecisionDesr.Size = new Size(333, 23);
      PrecisionDesr.TabIndex = 0;
      PrecisionDesr.TextAlign = ContentAlignment.MiddleLeft;
      ExitButton.AutoEllipsis = true;
      ExitButton.DialogResult = DialogResult.Cancel;
      ExitButton.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 0);
      ExitButton.ForeColor = Color.Maroon;
      ExitButton.Location = new Point(504, 308);
      ExitButton.Name = "ExitButton";
      ExitButton.Size = new Size(66, 35);
      ExitButton.TabIndex = 25;
      ExitButton.Text = "Exit";
      ExitButton.UseVisualStyleBackColor = true;
      ExitButton.Click += new EventHandler(this.ExitButton_Click);
      ExecuteButton.AutoEllipsis = true;
      ExecuteButton.DialogResult = DialogResult.OK;
      ExecuteButton.Enabled = false;
      ExecuteButton.Font = new Font("Microsoft Sans Serif", 14f, FontStyle.Bold, GraphicsUnit.Point, 0);
      ExecuteButton.ForeColor = Color.Green;
      ExecuteButton.Location = new Point(285, 308);
      ExecuteButton.Name = "ExecuteButton";
      ExecuteButton.Size = new Size(211, 35);
      ExecuteButton.TabIndex = 20;
      ExecuteButton.Text = "E X E C U T E";
      ExecuteButton.UseVisualStyleBackColor = true;
      ExecuteButton.Click += new EventHandler(this.ExecuteButton_Click);
      AboutButton.FlatAppearance.BorderColor = Color.FromArgb(224, 224, 224);
      AboutButton.FlatAppearance.BorderSize = 0;
      AboutButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(224, 224, 224);
      AboutButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(224, 224, 224);
      AboutButton.FlatStyle = FlatStyle.Flat;
      AboutButton.Image = Properties.Resources.Info;
      AboutButton.Location = new Point(13, 319);
      AboutButton.Margin = new Padding(0);
      AboutButton.Name = "AboutButton";
      AboutButton.Size = new Size(16, 16);
      AboutButton.TabIndex = 26;

      AboutButton.UseVisualStyleBackColor = true;
      AboutButton.Click += new EventHandler(this.AboutButton_Click);
      WebLink.AutoEllipsis = true;
      WebLink.AutoSize = true;
      WebLink.LinkBehavior = LinkBehavior.HoverUnderline;
      WebLink.Location = new Point(36, 319);
      WebLink.Name = "WebLink";
      WebLink.Size = new Size(236, 17);
      WebLink.TabIndex = 27;
      WebLink.TabStop = true;
      WebLink.Text = "http://www.screening-tools.example/HTSHelper";
      WebLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.WebLink_LinkClicked);
      AutoScaleDimensions = new SizeF(8f, 16f);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(584, 362);
      Controls.Add(WebLink);
      Controls.Add(AboutButton);
      Controls.Add(ExitButton);
      Controls.Add(ExecuteButton);
      Controls.Add(PrecisionDesr);
      Controls.Add(OutputPrecision);
      Controls.Add(OutputPecisionLabel);
      Controls.Add(TTestLevelBox);
      Controls.Add(TTestProbLevel);
      Controls.Add(OutputFormatBox);
      Controls.Add(OutputFormatLabel);
      Controls.Add(RowsDescr);
      Controls.Add(RowsPerPlate);
      Controls.Add(RowsPerPlateLabel);
      Controls.Add(InputFormatBox);
      Controls.Add(InputFormatLabel);
      Controls.Add(OutputFileTextBox);
      Controls.Add(OutputFileLabel);
      Controls.Add(ChooseFileButton);
      Controls.Add(InputFileTextBox);
      Controls.Add(InputFileLabel);
      Controls.Add(ActionBox);
      Controls.Add(ActionLabel);
      Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
      Margin = new Padding(4);
      MaximizeBox = false;
      Name = nameof (MainForm);
      Text = "HTS Helper";
      Load += new EventHandler(this.MainForm_Load);
      ((ISupportInitialize)RowsPerPlate).EndInit();
      ((ISupportInitialize)OutputPrecision).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }

    public MainForm()
    {
      this.InitializeComponent();
    }

    private void InitAlphaLevels()
    {
      // Each alpha is shown with format 0.0##, e.g. 0.3 as 0.3 and 0.025 as 0.025; index 4
      // preselects 0.1.
      foreach (double level in MainForm.Alphas)
        this.TTestLevelBox.Items.Add(level.ToString("0.0##"));
      this.TTestLevelBox.SelectedIndex = 4;
    }

    private void MainForm_Load(object sender,EventArgs e)
    {
      // Setting each SelectedIndex fires its change handler; exceptions are swallowed one at a
      // time so the later defaults are still applied.
      try
      {
        this.ActionBox.SelectedIndex = 0;
      }
      catch
      {}
      try
      {
        this.InputFormatBox.SelectedIndex = 0;
      }
      catch
      {}
      try
      {
        this.OutputFormatBox.SelectedIndex = 0;
      }
      catch
      {}
      this.InitAlphaLevels();

      // Changing from the designer value of 1 fires OutputPrecision_ValueChanged, which fills the
      // precision preview.
      this.OutputPrecision.Value = 2M;
      // Zero fires RowsPerPlate_ValueChanged, which sets the blank-line separation description.
      this.RowsPerPlate.Value = 0M;

      this.RowsPerPlate.Enabled = false;
      this.RowsPerPlateLabel.Enabled = false;
      this.RowsDescr.Visible = false;

      // The link is shown only once the clock reaches the fixed calendar date in this comparison.
      this.WebLink.Visible = DateTime.Now.CompareTo(new DateTime(2012, 4, 1)) >= 0;
    }

    private void ExecuteButton_Click(object sender,EventArgs e)
    {
      // Reads all settings, maps list positions to enum values and runs the selected action; with
      // no method selected the action stays Undefined.
      string inputFile = this.InputFileTextBox.Text.Trim();
      string outputFile = this.OutputFileTextBox.Text.Trim();
      Actions action = Actions.Undefined;
      int index = this.ActionBox.SelectedIndex;
      if (index==0)
        action = Actions.MEA;
      else if (index==1)
        action = Actions.PMP;
      else if (index==2)
        action = Actions.WC;
      else if (index==3)
        action = Actions.WC_MEA;
      else if (index==4)
        action = Actions.WC_PMP;
      else if (index==5)
        action = Actions.Bscore;
      else if (index==6)
        action = Actions.Zscore;
      else if (index==7)
        action = Actions.Convert;

      double alpha = 0.0;
      try
      {
        // With no level selected the index is -1, the exception is swallowed, alpha stays 0 and
        // the current Plate.TTest_Alpha is left unchanged.
        alpha = MainForm.Alphas[this.TTestLevelBox.SelectedIndex];
      }
      catch
      {}

      FileFormats inputFormat = FileFormats.Unknown;
      FileFormats outputFormat = FileFormats.Unknown;
      index = this.InputFormatBox.SelectedIndex;
      if (index==0)
        inputFormat = FileFormats.Auto;
      else if (index==1)
        inputFormat = FileFormats.Mtx;
      else if (index==2)
        inputFormat = FileFormats.Mtr;
      else if (index==3)
        inputFormat = FileFormats.CsvData;
      else if (index==4)
        inputFormat = FileFormats.CsvDB;
      
      // Unlike input, an unselected output list (index -1) falls through to Auto rather than
      // Unknown.
      index = this.OutputFormatBox.SelectedIndex;
      if (index==1)
        outputFormat = FileFormats.Mtx;
      else if (index==2)
        outputFormat = FileFormats.Mtr;
      else if (index==3)
        outputFormat = FileFormats.CsvData;
      else if (index==4)
        outputFormat = FileFormats.CsvDB;
      else if (index==5)
        outputFormat = FileFormats.Html;
      else if (index==0)
        outputFormat = FileFormats.SameAsInput;
      else
        outputFormat = FileFormats.Auto;
      
      // Set values and report errors to the user, if any
      HTSHelper hts = new HTSHelper();
      hts.InputFileName = inputFile;
      hts.OutputFileName = outputFile;
      if (inputFormat!=FileFormats.Unknown)
        hts.InputFormat = inputFormat;
      if (outputFormat!=FileFormats.Unknown)
        hts.OutputFormat = outputFormat;
      hts.Precision = (int)this.OutputPrecision.Value;
      // Zero, the blank-line separated mode, leaves PlateRows at whatever HTSHelper already holds.
      int rows = (int)this.RowsPerPlate.Value;
      if (rows>0)
        hts.PlateRows = rows;
      // Plate.TTest_Alpha is static, so the chosen level stays in effect for later runs in this
      // process.
      if (alpha>0.0)
        Plate.TTest_Alpha = alpha;
      hts.SetUI(new MainForm.WinUI(this));
    
      // Must be set before Execute, since WinUI.Error adds to this list.
      this.Errors = new List<string>();
      if (!hts.Execute(action))
      {
        // Messages are joined with newlines, so two errors become two lines in one box, and the
        // form stays open so the settings can be corrected.
        string message = "";
        foreach (string error in this.Errors)
        {
          if (message.Length>0)
            message = message+Environment.NewLine;
          message = message+error;
        }
        MessageBox.Show(message,"ERROR",MessageBoxButtons.OK);
      }
      else
      {
        MessageBox.Show("Action has been completed successfully!","Success",MessageBoxButtons.OK);
        this.Close();
      }
    }

    private void ExitButton_Click(object sender,EventArgs e)
    {
      this.Close();
    }

    private void ActionBox_SelectedIndexChanged(object sender,EventArgs e)
    {
      int i = this.ActionBox.SelectedIndex;
      // Only the four methods with t-test error detection, MEA, PMP and their WC combinations, use
      // the probability level.
      if (i==0||i==1||i==3||i==4)
      {
        this.TTestLevelBox.Enabled = true;
        this.TTestProbLevel.Enabled = true;
      }
      else
      {
        this.TTestLevelBox.Enabled = false;
        this.TTestProbLevel.Enabled = false;
      }
      UpdateOutputFileName();
    }

    private void ChooseFileButton_Click(object sender,EventArgs e)
    {
      OpenFileDialog diag = new OpenFileDialog();
      diag.Multiselect = false;
      diag.Filter = "Comma Separated Values (*.csv)|*.csv|MTX Files, HTS Corrector 5+ (*.mtx)|*.mtx|MTR Files, HTS Corrector (*.mtr)|*.mtr|All Files (*.*)|*.*";
      diag.FilterIndex = 0;
      diag.RestoreDirectory = true;

      // Setting the text fires InputFileTextBox_TextChanged, which updates the output name and
      // formats; the caret is then placed at the end.
      if (diag.ShowDialog()==DialogResult.OK)
      {
        string fname = diag.FileName;
        this.InputFileTextBox.Text = fname;
        this.InputFileTextBox.SelectionStart = fname.Length;
        this.InputFileTextBox.SelectionLength = 0;
      }
      diag.Dispose();
    }

    private void OutputPrecision_ValueChanged(object sender,EventArgs e)
    {
      // The value returned for the precision is used as a numeric format string and previewed on
      // pi.
      string s = G.NumFormat((int)this.OutputPrecision.Value);
      s = s+", pi="+Math.PI.ToString(s);
      this.PrecisionDesr.Text = s;
    }

    private void RowsPerPlate_ValueChanged(object sender,EventArgs e)
    {
      // Makes the spinner skip 1 to 3: rising from 0 gives 1, which becomes 4, and falling from 4
      // gives 3, which becomes 0. Reassigning Value fires this handler again, but 0 and 4 are kept
      // as they are, so it settles. Only 0 means plates separated by blank lines.
      int i = (int)this.RowsPerPlate.Value;
      if (i==1)
        i = 4;
      else if (i==3)
        i = 0;
      string s = (i==0?"Plates are separated by at least one blank line":"All blank lines in the file will be ignored.");
      this.RowsPerPlate.Value = i;
      this.RowsDescr.Text = s;
    }

    private void InputFileTextBox_TextChanged(object sender,EventArgs e)
    {
      // Runs first so the output name follows the input; that assignment in turn fires
      // OutputFileTextBox_TextChanged.
      this.UpdateOutputFileName();

      string s = G.FileExtension(this.InputFileTextBox.Text);
      s = s.ToLower();
      
      // An .mtx or .mtr extension forces the matching format, and any other extension resets such
      // a format to Automatic, e.g. data.mtx then data.csv goes from index 1 to 0.
      if (s=="mtx")
        this.InputFormatBox.SelectedIndex = 1;
      else if (s=="mtr")
        this.InputFormatBox.SelectedIndex = 2;
      else if (this.InputFormatBox.SelectedIndex==1||this.InputFormatBox.SelectedIndex==2)
        this.InputFormatBox.SelectedIndex = 0;
      
      // Rows per plate applies to csv HTS data, not to the database-table layout at index 4.
      if (s=="csv"&&this.InputFormatBox.SelectedIndex!=4)
      {
        this.RowsPerPlate.Enabled = true;
        this.RowsPerPlateLabel.Enabled = true;
        this.RowsDescr.Visible = true;
      }
      else
      {
        this.RowsPerPlate.Enabled = false;
        this.RowsPerPlateLabel.Enabled = false;
        this.RowsDescr.Visible = false;
      }
      // Execute is enabled only for a non-blank input path.
      this.ExecuteButton.Enabled = (this.InputFileTextBox.Text.Trim().Length>0);
    }

    private void OutputFileTextBox_TextChanged(object sender,EventArgs e)
    {
      string s = G.FileExtension(this.OutputFileTextBox.Text);
      s = s.ToLower();
      
      // Unrecognized extensions leave the selected output format unchanged; .csv always picks HTS
      // data, never the database table.
      if (s=="mtx")
        this.OutputFormatBox.SelectedIndex = 1;
      else if (s=="mtr")
        this.OutputFormatBox.SelectedIndex = 2;
      else if (s=="csv")
        this.OutputFormatBox.SelectedIndex = 3;
      else if (s.StartsWith("htm"))
        this.OutputFormatBox.SelectedIndex = 5;
    }

    private void WebLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Starts the label text itself, so the shown text and the opened target stay the same.
      Process.Start(this.WebLink.Text);
    }

    private void UpdateOutputFileName()
    {
      string s = this.InputFileTextBox.Text;
      s = G.FileNameWithoutExtension(s);
      
      // A blank input name leaves the output box as it is.
      if (s.Trim()=="")
        return;

      // The suffix follows the method list order, and Conversion and no selection both give
      // _CONVERTED; e.g. a name plates with WC gives plates_WC.
      int i = this.ActionBox.SelectedIndex;
      if (i==0)
        s = s+"_MEA";
      else if (i==1)
        s = s+"_PMP";
      else if (i==2)
        s = s+"_WC";
      else if (i==3)
        s = s+"_WC_MEA";
      else if (i==4)
        s = s+"_WC_PMP";
      else if (i==5)
        s = s+"_BSCORE";
      else if (i==6)
        s = s+"_ZSCORE";
      else
        s = s+"_CONVERTED";

      this.OutputFileTextBox.Text = s;
      this.OutputFileTextBox.SelectionStart = s.Length;
      this.OutputFileTextBox.SelectionLength = 0;
    }

    private void InputFormatBox_SelectedIndexChanged(object sender,EventArgs e)
    {
      bool show = false;
      // Shows rows per plate for an explicit csv HTS data choice, or for Automatic or no choice
      // when the input path ends in csv.
      if (this.InputFormatBox.SelectedIndex==3) 
        show = true;
      if (this.InputFormatBox.SelectedIndex<1&&G.FileExtension(this.InputFileTextBox.Text).ToLower()=="csv")
        show = true;

      if (show)
      {
        this.RowsPerPlate.Enabled = true;
        this.RowsPerPlateLabel.Enabled = true;
        this.RowsDescr.Visible = true;
      }
      else
      {
        this.RowsPerPlate.Enabled = false;
        this.RowsPerPlateLabel.Enabled = false;
        this.RowsDescr.Visible = false;
      }
    }

    private void AboutButton_Click(object sender, EventArgs e)
    {
      // Shown modelessly, so the main form stays usable while it is open.
      AboutDialog Diag = new AboutDialog();
      Diag.Show();
    }
  }
}
