/*
 * Shows a dialog that edits a cloned PrintManager, previews the printed page and prints the chart.
 * Load fills the controls from the clone and from the list of installed printers. Choosing a
 * printer rebuilds the paper sizes, paper sources, orientation and margins from that printer's
 * defaults. Most other control changes go through UpdatePrintPreview, which first copies every
 * control back into the clone through UpdatePrintManager. It then builds a PrintDocument and
 * passes it to the preview control, with a newly rendered chart bitmap when asked. The
 * m_bUpdatePrintPreview flag gates both update methods, so control values set by code during load
 * or a printer switch do not trigger half-finished refreshes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.Runtime.InteropServices;
using Xceed.Chart.Resources;

namespace Xceed.Chart
{
	[ System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never ) ]
	[
	ClassInterface( ClassInterfaceType.AutoDual )
	]
	internal class PrintManagerDialog : System.Windows.Forms.Form
	{
		#region Initialize / Dispose

		public PrintManagerDialog( PrintManager PrintManager, Xceed.Chart.ChartControl chart )
		{
			// The dialog writes only to this clone, never to the object passed in, and disposes
			// the clone in Dispose.
			m_PrintManager = PrintManager.Clone();
			m_Chart = chart;
			// Stays false until Load has filled the controls, so change events raised while values
			// are set by code leave the preview alone.
			m_bUpdatePrintPreview = false;

			InitializeComponent();
		}
		#endregion //Initialize / Dispose

		#region PrintManagerDialog Members

		#region Initialize / Dispose

		override protected void Dispose( bool disposing )
		{
			if( disposing && components != null)
			{
				components.Dispose();
			}

			// The dialog owns the clone, so it is disposed whether or not disposing is true.
			m_PrintManager.Dispose();

			base.Dispose( disposing );
		}
		#endregion //Initialize / Dispose

		#region UI Initialize

		/// <summary>
		/// Builds the layout from resources. The margin and scale boxes show two decimals and step
		/// by 0.1. Margins go up to 10000 and the two scale boxes up to 1000. Copies is limited to
		/// 1 through 255.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintManagerDialog));
			this.PaperGroupBox = new System.Windows.Forms.GroupBox();
			this.PaperSourcesCombo = new System.Windows.Forms.ComboBox();
			this.PaperSizesCombo = new System.Windows.Forms.ComboBox();
			this.SourceLabel = new System.Windows.Forms.Label();
			this.SizeLabel = new System.Windows.Forms.Label();
			this.InstalledPrintersCombo = new System.Windows.Forms.ComboBox();
			this.InstalledPrintersLabel = new System.Windows.Forms.Label();
			this.OrientationCombo = new System.Windows.Forms.Label();
			this.PaperOrientationCombo = new System.Windows.Forms.ComboBox();
			this.MarginsGroupBox = new System.Windows.Forms.GroupBox();
			this.BottomMarginUpDown = new System.Windows.Forms.NumericUpDown();
			this.RightMarginUpDown = new System.Windows.Forms.NumericUpDown();
			this.TopMarginUpDown = new System.Windows.Forms.NumericUpDown();
			this.BottomMarginLabel = new System.Windows.Forms.Label();
			this.RightMarginLabel = new System.Windows.Forms.Label();
			this.TopMarginLabel = new System.Windows.Forms.Label();
			this.LeftMarginLabel = new System.Windows.Forms.Label();
			this.LeftMarginUpDown = new System.Windows.Forms.NumericUpDown();
			this.SettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.Scale2DObjectsUpDown = new System.Windows.Forms.NumericUpDown();
			this.Scale2DObjectsLabel = new System.Windows.Forms.Label();
			this.PrintBackgroundFrameCheckBox = new System.Windows.Forms.CheckBox();
			this.QualityScaleUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.AutomaticQualityScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.PrintGrayScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.CloseButton = new System.Windows.Forms.Button();
			this.PrintButton = new System.Windows.Forms.Button();
			this.UpdatePreviewChartBitmapButton = new System.Windows.Forms.Button();
			this.CopiesLabel = new System.Windows.Forms.Label();
			this.CopiesUpDown = new System.Windows.Forms.NumericUpDown();
			this.PrintPreviewControl = new Xceed.Chart.PrintPreviewControl();
			this.PaperGroupBox.SuspendLayout();
			this.MarginsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.BottomMarginUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RightMarginUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TopMarginUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftMarginUpDown)).BeginInit();
			this.SettingsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Scale2DObjectsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.QualityScaleUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CopiesUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// PaperGroupBox
			// 
			this.PaperGroupBox.AccessibleDescription = null;
			this.PaperGroupBox.AccessibleName = null;
			resources.ApplyResources(this.PaperGroupBox, "PaperGroupBox");
			this.PaperGroupBox.BackgroundImage = null;
			this.PaperGroupBox.Controls.Add(this.PaperSourcesCombo);
			this.PaperGroupBox.Controls.Add(this.PaperSizesCombo);
			this.PaperGroupBox.Controls.Add(this.SourceLabel);
			this.PaperGroupBox.Controls.Add(this.SizeLabel);
			this.PaperGroupBox.Font = null;
			this.PaperGroupBox.Name = "PaperGroupBox";
			this.PaperGroupBox.TabStop = false;
			// 
			// PaperSourcesCombo
			// 
			this.PaperSourcesCombo.AccessibleDescription = null;
			this.PaperSourcesCombo.AccessibleName = null;
			resources.ApplyResources(this.PaperSourcesCombo, "PaperSourcesCombo");
			this.PaperSourcesCombo.BackgroundImage = null;
			this.PaperSourcesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PaperSourcesCombo.Font = null;
			this.PaperSourcesCombo.Name = "PaperSourcesCombo";
			// 
			// PaperSizesCombo
			// 
			this.PaperSizesCombo.AccessibleDescription = null;
			this.PaperSizesCombo.AccessibleName = null;
			resources.ApplyResources(this.PaperSizesCombo, "PaperSizesCombo");
			this.PaperSizesCombo.BackgroundImage = null;
			this.PaperSizesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PaperSizesCombo.Font = null;
			this.PaperSizesCombo.Name = "PaperSizesCombo";
			this.PaperSizesCombo.SelectedIndexChanged += new System.EventHandler(this.PaperSizesCombo_SelectedIndexChanged);
			// 
			// SourceLabel
			// 
			this.SourceLabel.AccessibleDescription = null;
			this.SourceLabel.AccessibleName = null;
			resources.ApplyResources(this.SourceLabel, "SourceLabel");
			this.SourceLabel.Font = null;
			this.SourceLabel.Name = "SourceLabel";
			// 
			// SizeLabel
			// 
			this.SizeLabel.AccessibleDescription = null;
			this.SizeLabel.AccessibleName = null;
			resources.ApplyResources(this.SizeLabel, "SizeLabel");
			this.SizeLabel.Font = null;
			this.SizeLabel.Name = "SizeLabel";
			// 
			// InstalledPrintersCombo
			// 
			this.InstalledPrintersCombo.AccessibleDescription = null;
			this.InstalledPrintersCombo.AccessibleName = null;
			resources.ApplyResources(this.InstalledPrintersCombo, "InstalledPrintersCombo");
			this.InstalledPrintersCombo.BackgroundImage = null;
			this.InstalledPrintersCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.InstalledPrintersCombo.Font = null;
			this.InstalledPrintersCombo.Name = "InstalledPrintersCombo";
			this.InstalledPrintersCombo.SelectedIndexChanged += new System.EventHandler(this.InstalledPrintersCombo_SelectedIndexChanged);
			// 
			// InstalledPrintersLabel
			// 
			this.InstalledPrintersLabel.AccessibleDescription = null;
			this.InstalledPrintersLabel.AccessibleName = null;
			resources.ApplyResources(this.InstalledPrintersLabel, "InstalledPrintersLabel");
			this.InstalledPrintersLabel.Font = null;
			this.InstalledPrintersLabel.Name = "InstalledPrintersLabel";
			// 
			// OrientationCombo
			// 
			this.OrientationCombo.AccessibleDescription = null;
			this.OrientationCombo.AccessibleName = null;
			resources.ApplyResources(this.OrientationCombo, "OrientationCombo");
			this.OrientationCombo.Font = null;
			this.OrientationCombo.Name = "OrientationCombo";
			// 
			// PaperOrientationCombo
			// 
			this.PaperOrientationCombo.AccessibleDescription = null;
			this.PaperOrientationCombo.AccessibleName = null;
			resources.ApplyResources(this.PaperOrientationCombo, "PaperOrientationCombo");
			this.PaperOrientationCombo.BackgroundImage = null;
			this.PaperOrientationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PaperOrientationCombo.Font = null;
			this.PaperOrientationCombo.Name = "PaperOrientationCombo";
			this.PaperOrientationCombo.SelectedIndexChanged += new System.EventHandler(this.PaperOrientationCombo_SelectedIndexChanged);
			// 
			// MarginsGroupBox
			// 
			this.MarginsGroupBox.AccessibleDescription = null;
			this.MarginsGroupBox.AccessibleName = null;
			resources.ApplyResources(this.MarginsGroupBox, "MarginsGroupBox");
			this.MarginsGroupBox.BackgroundImage = null;
			this.MarginsGroupBox.Controls.Add(this.BottomMarginUpDown);
			this.MarginsGroupBox.Controls.Add(this.RightMarginUpDown);
			this.MarginsGroupBox.Controls.Add(this.TopMarginUpDown);
			this.MarginsGroupBox.Controls.Add(this.BottomMarginLabel);
			this.MarginsGroupBox.Controls.Add(this.RightMarginLabel);
			this.MarginsGroupBox.Controls.Add(this.TopMarginLabel);
			this.MarginsGroupBox.Controls.Add(this.LeftMarginLabel);
			this.MarginsGroupBox.Controls.Add(this.LeftMarginUpDown);
			this.MarginsGroupBox.Font = null;
			this.MarginsGroupBox.Name = "MarginsGroupBox";
			this.MarginsGroupBox.TabStop = false;
			// 
			// BottomMarginUpDown
			// 
			this.BottomMarginUpDown.AccessibleDescription = null;
			this.BottomMarginUpDown.AccessibleName = null;
			resources.ApplyResources(this.BottomMarginUpDown, "BottomMarginUpDown");
			this.BottomMarginUpDown.DecimalPlaces = 2;
			this.BottomMarginUpDown.Font = null;
			this.BottomMarginUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.BottomMarginUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.BottomMarginUpDown.Name = "BottomMarginUpDown";
			this.BottomMarginUpDown.ValueChanged += new System.EventHandler(this.BottomMarginUpDown_ValueChanged);
			this.BottomMarginUpDown.Leave += new System.EventHandler(this.BottomMarginUpDown_Leave);
			// 
			// RightMarginUpDown
			// 
			this.RightMarginUpDown.AccessibleDescription = null;
			this.RightMarginUpDown.AccessibleName = null;
			resources.ApplyResources(this.RightMarginUpDown, "RightMarginUpDown");
			this.RightMarginUpDown.DecimalPlaces = 2;
			this.RightMarginUpDown.Font = null;
			this.RightMarginUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.RightMarginUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.RightMarginUpDown.Name = "RightMarginUpDown";
			this.RightMarginUpDown.ValueChanged += new System.EventHandler(this.RightMarginUpDown_ValueChanged);
			this.RightMarginUpDown.Leave += new System.EventHandler(this.RightMarginUpDown_Leave);
			// 
			// TopMarginUpDown
			// 
			this.TopMarginUpDown.AccessibleDescription = null;
			this.TopMarginUpDown.AccessibleName = null;
			resources.ApplyResources(this.TopMarginUpDown, "TopMarginUpDown");
			this.TopMarginUpDown.DecimalPlaces = 2;
			this.TopMarginUpDown.Font = null;
			this.TopMarginUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.TopMarginUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.TopMarginUpDown.Name = "TopMarginUpDown";
			this.TopMarginUpDown.ValueChanged += new System.EventHandler(this.TopMarginUpDown_ValueChanged);
			this.TopMarginUpDown.Leave += new System.EventHandler(this.TopMarginUpDown_Leave);
			// 
			// BottomMarginLabel
			// 
			this.BottomMarginLabel.AccessibleDescription = null;
			this.BottomMarginLabel.AccessibleName = null;
			resources.ApplyResources(this.BottomMarginLabel, "BottomMarginLabel");
			this.BottomMarginLabel.Font = null;
			this.BottomMarginLabel.Name = "BottomMarginLabel";
			// 
			// RightMarginLabel
			// 
			this.RightMarginLabel.AccessibleDescription = null;
			this.RightMarginLabel.AccessibleName = null;
			resources.ApplyResources(this.RightMarginLabel, "RightMarginLabel");
			this.RightMarginLabel.Font = null;
			this.RightMarginLabel.Name = "RightMarginLabel";
			// 
			// TopMarginLabel
			// 
			this.TopMarginLabel.AccessibleDescription = null;
			this.TopMarginLabel.AccessibleName = null;
			resources.ApplyResources(this.TopMarginLabel, "TopMarginLabel");
			this.TopMarginLabel.Font = null;
			this.TopMarginLabel.Name = "TopMarginLabel";
			// 
			// LeftMarginLabel
			// 
			this.LeftMarginLabel.AccessibleDescription = null;
			this.LeftMarginLabel.AccessibleName = null;
			resources.ApplyResources(this.LeftMarginLabel, "LeftMarginLabel");
			this.LeftMarginLabel.Font = null;
			this.LeftMarginLabel.Name = "LeftMarginLabel";
			// 
			// LeftMarginUpDown
			// 
			this.LeftMarginUpDown.AccessibleDescription = null;
			this.LeftMarginUpDown.AccessibleName = null;
			resources.ApplyResources(this.LeftMarginUpDown, "LeftMarginUpDown");
			this.LeftMarginUpDown.DecimalPlaces = 2;
			this.LeftMarginUpDown.Font = null;
			this.LeftMarginUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.LeftMarginUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.LeftMarginUpDown.Name = "LeftMarginUpDown";
			this.LeftMarginUpDown.ValueChanged += new System.EventHandler(this.LeftMarginUpDown_ValueChanged);
			this.LeftMarginUpDown.Leave += new System.EventHandler(this.LeftMarginUpDown_Leave);
			// 
			// SettingsGroupBox
			// 
			this.SettingsGroupBox.AccessibleDescription = null;
			this.SettingsGroupBox.AccessibleName = null;
			resources.ApplyResources(this.SettingsGroupBox, "SettingsGroupBox");
			this.SettingsGroupBox.BackgroundImage = null;
			this.SettingsGroupBox.Controls.Add(this.Scale2DObjectsUpDown);
			this.SettingsGroupBox.Controls.Add(this.Scale2DObjectsLabel);
			this.SettingsGroupBox.Controls.Add(this.PrintBackgroundFrameCheckBox);
			this.SettingsGroupBox.Controls.Add(this.QualityScaleUpDown);
			this.SettingsGroupBox.Controls.Add(this.label1);
			this.SettingsGroupBox.Controls.Add(this.AutomaticQualityScaleCheckBox);
			this.SettingsGroupBox.Controls.Add(this.PrintGrayScaleCheckBox);
			this.SettingsGroupBox.Font = null;
			this.SettingsGroupBox.Name = "SettingsGroupBox";
			this.SettingsGroupBox.TabStop = false;
			// 
			// Scale2DObjectsUpDown
			// 
			this.Scale2DObjectsUpDown.AccessibleDescription = null;
			this.Scale2DObjectsUpDown.AccessibleName = null;
			resources.ApplyResources(this.Scale2DObjectsUpDown, "Scale2DObjectsUpDown");
			this.Scale2DObjectsUpDown.DecimalPlaces = 2;
			this.Scale2DObjectsUpDown.Font = null;
			this.Scale2DObjectsUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.Scale2DObjectsUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.Scale2DObjectsUpDown.Name = "Scale2DObjectsUpDown";
			// 
			// Scale2DObjectsLabel
			// 
			this.Scale2DObjectsLabel.AccessibleDescription = null;
			this.Scale2DObjectsLabel.AccessibleName = null;
			resources.ApplyResources(this.Scale2DObjectsLabel, "Scale2DObjectsLabel");
			this.Scale2DObjectsLabel.Font = null;
			this.Scale2DObjectsLabel.Name = "Scale2DObjectsLabel";
			// 
			// PrintBackgroundFrameCheckBox
			// 
			this.PrintBackgroundFrameCheckBox.AccessibleDescription = null;
			this.PrintBackgroundFrameCheckBox.AccessibleName = null;
			resources.ApplyResources(this.PrintBackgroundFrameCheckBox, "PrintBackgroundFrameCheckBox");
			this.PrintBackgroundFrameCheckBox.BackgroundImage = null;
			this.PrintBackgroundFrameCheckBox.Font = null;
			this.PrintBackgroundFrameCheckBox.Name = "PrintBackgroundFrameCheckBox";
			this.PrintBackgroundFrameCheckBox.CheckedChanged += new System.EventHandler(this.PrintBackgroundFrameCheckBox_CheckedChanged);
			// 
			// QualityScaleUpDown
			// 
			this.QualityScaleUpDown.AccessibleDescription = null;
			this.QualityScaleUpDown.AccessibleName = null;
			resources.ApplyResources(this.QualityScaleUpDown, "QualityScaleUpDown");
			this.QualityScaleUpDown.DecimalPlaces = 2;
			this.QualityScaleUpDown.Font = null;
			this.QualityScaleUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.QualityScaleUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.QualityScaleUpDown.Name = "QualityScaleUpDown";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// AutomaticQualityScaleCheckBox
			// 
			this.AutomaticQualityScaleCheckBox.AccessibleDescription = null;
			this.AutomaticQualityScaleCheckBox.AccessibleName = null;
			resources.ApplyResources(this.AutomaticQualityScaleCheckBox, "AutomaticQualityScaleCheckBox");
			this.AutomaticQualityScaleCheckBox.BackgroundImage = null;
			this.AutomaticQualityScaleCheckBox.Font = null;
			this.AutomaticQualityScaleCheckBox.Name = "AutomaticQualityScaleCheckBox";
			this.AutomaticQualityScaleCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticQualityScaleCheckBox_CheckedChanged);
			// 
			// PrintGrayScaleCheckBox
			// 
			this.PrintGrayScaleCheckBox.AccessibleDescription = null;
			this.PrintGrayScaleCheckBox.AccessibleName = null;
			resources.ApplyResources(this.PrintGrayScaleCheckBox, "PrintGrayScaleCheckBox");
			this.PrintGrayScaleCheckBox.BackgroundImage = null;
			this.PrintGrayScaleCheckBox.Font = null;
			this.PrintGrayScaleCheckBox.Name = "PrintGrayScaleCheckBox";
			this.PrintGrayScaleCheckBox.CheckedChanged += new System.EventHandler(this.PrintGrayScaleCheckBox_CheckedChanged);
			// 
			// CloseButton
			// 
			this.CloseButton.AccessibleDescription = null;
			this.CloseButton.AccessibleName = null;
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.BackgroundImage = null;
			this.CloseButton.Font = null;
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// PrintButton
			// 
			this.PrintButton.AccessibleDescription = null;
			this.PrintButton.AccessibleName = null;
			resources.ApplyResources(this.PrintButton, "PrintButton");
			this.PrintButton.BackgroundImage = null;
			this.PrintButton.Font = null;
			this.PrintButton.Name = "PrintButton";
			this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
			// 
			// UpdatePreviewChartBitmapButton
			// 
			this.UpdatePreviewChartBitmapButton.AccessibleDescription = null;
			this.UpdatePreviewChartBitmapButton.AccessibleName = null;
			resources.ApplyResources(this.UpdatePreviewChartBitmapButton, "UpdatePreviewChartBitmapButton");
			this.UpdatePreviewChartBitmapButton.BackgroundImage = null;
			this.UpdatePreviewChartBitmapButton.Font = null;
			this.UpdatePreviewChartBitmapButton.Name = "UpdatePreviewChartBitmapButton";
			this.UpdatePreviewChartBitmapButton.Click += new System.EventHandler(this.UpdatePreviewChartBitmapButton_Click);
			// 
			// CopiesLabel
			// 
			this.CopiesLabel.AccessibleDescription = null;
			this.CopiesLabel.AccessibleName = null;
			resources.ApplyResources(this.CopiesLabel, "CopiesLabel");
			this.CopiesLabel.Font = null;
			this.CopiesLabel.Name = "CopiesLabel";
			// 
			// CopiesUpDown
			// 
			this.CopiesUpDown.AccessibleDescription = null;
			this.CopiesUpDown.AccessibleName = null;
			resources.ApplyResources(this.CopiesUpDown, "CopiesUpDown");
			this.CopiesUpDown.Font = null;
			this.CopiesUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this.CopiesUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.CopiesUpDown.Name = "CopiesUpDown";
			this.CopiesUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// PrintPreviewControl
			// 
			this.PrintPreviewControl.AccessibleDescription = null;
			this.PrintPreviewControl.AccessibleName = null;
			resources.ApplyResources(this.PrintPreviewControl, "PrintPreviewControl");
			this.PrintPreviewControl.BackgroundImage = null;
			this.PrintPreviewControl.Font = null;
			this.PrintPreviewControl.Name = "PrintPreviewControl";
			// 
			// PrintManagerDialog
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.PrintPreviewControl);
			this.Controls.Add(this.CopiesUpDown);
			this.Controls.Add(this.CopiesLabel);
			this.Controls.Add(this.UpdatePreviewChartBitmapButton);
			this.Controls.Add(this.PrintButton);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.SettingsGroupBox);
			this.Controls.Add(this.MarginsGroupBox);
			this.Controls.Add(this.PaperOrientationCombo);
			this.Controls.Add(this.OrientationCombo);
			this.Controls.Add(this.InstalledPrintersLabel);
			this.Controls.Add(this.InstalledPrintersCombo);
			this.Controls.Add(this.PaperGroupBox);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintManagerDialog";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.PrintManagerDialog_Load);
			this.PaperGroupBox.ResumeLayout(false);
			this.MarginsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.BottomMarginUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RightMarginUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TopMarginUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LeftMarginUpDown)).EndInit();
			this.SettingsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Scale2DObjectsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.QualityScaleUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CopiesUpDown)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion //UI Initialize

		#region Event handlers

		private void PrintManagerDialog_Load(object sender, System.EventArgs e)
		{
			ArrayList printerList = new ArrayList();
			int defaultPrinterIndex;

			// Index 0 is portrait and index 1 is landscape; UpdatePrintManager and
			// UpdatePrinterDependentSettings both depend on this order.
			PaperOrientationCombo.Items.Add( Xceed_Chart.PaperOrientationCombo_Portrait );
			PaperOrientationCombo.Items.Add( Xceed_Chart.PaperOrientationCombo_Landscape );

			QualityScaleUpDown.Value = (decimal)m_PrintManager.QualityScale;
			Scale2DObjectsUpDown.Value = (decimal)m_PrintManager.Scale2DObjects;

			AutomaticQualityScaleCheckBox.Checked = m_PrintManager.AutomaticQualityScale;
			PrintGrayScaleCheckBox.Checked = m_PrintManager.PrintGrayScale;
			PrintBackgroundFrameCheckBox.Checked = m_PrintManager.PrintBackgroundFrame;
			CopiesUpDown.Value = m_PrintManager.Copies;

			// Fills printerList. The returned index is used as the default selection, and -1 means
			// there is no default.
			defaultPrinterIndex = m_PrintManager.EnumerateInstalledPrinters( printerList );
			
			// With no printers, a placeholder entry is shown and the flag stays false, so no
			// preview is ever built.
			if( printerList.Count == 0 )
			{
				InstalledPrintersCombo.Items.Add( Xceed_Chart.PaperOrientationCombo_NoPrintersInstalled );
				InstalledPrintersCombo.SelectedIndex = 0;

				//Disable all the controls, except for the Close button.
				foreach( Control control in Controls )
				{
					// Disabling a group box also disables the controls inside it, so only Close
					// stays usable.
					if( control != CloseButton )
						control.Enabled = false;
				}

				return;
			}

			foreach( string s in printerList )
			{
				InstalledPrintersCombo.Items.Add( s );
			}

			// Setting SelectedIndex here raises SelectedIndexChanged, but
			// UpdatePrinterDependentSettings returns at once because the flag is still false.
			if( defaultPrinterIndex != -1 )
				InstalledPrintersCombo.SelectedIndex = defaultPrinterIndex;
			else
				InstalledPrintersCombo.SelectedIndex = 0;

			// The flag is raised only now, which is why the printer-dependent settings are
			// refreshed here by an explicit call.
			m_bUpdatePrintPreview = true;
			UpdatePrinterDependentSettings(); //Update all the printer dependent UI objects.
			UpdatePrintPreview(true);  //Update the print preview, and re-render the chart too!
		}

		private void InstalledPrintersCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdatePrinterDependentSettings();
		}

		/// <summary>
		/// Reloads every printer-dependent control for the selected printer. The flag is lowered
		/// while controls are filled, so each assignment's change handler returns early. It is
		/// raised again at the end, followed by a single refresh with a re-rendered chart.
		/// </summary>
		protected void UpdatePrinterDependentSettings()
		{
			if( !m_bUpdatePrintPreview )
				return;
			using( PrintDocument printDocument = new PrintDocument() )
			{
				m_bUpdatePrintPreview = false;
				// Once PrinterName is set, DefaultPageSettings and PrinterSettings describe that
				// printer.
				printDocument.PrinterSettings.PrinterName = (string)InstalledPrintersCombo.Items[ InstalledPrintersCombo.SelectedIndex ];
				if( (printDocument.DefaultPageSettings.Landscape) )
				{
					PaperOrientationCombo.SelectedIndex = 1;	
				}
				else
				{
					PaperOrientationCombo.SelectedIndex = 0;
				}

				//Build Ui items :
				PaperSizesCombo.Items.Clear();
				foreach( PaperSize ps in printDocument.PrinterSettings.PaperSizes )
				{
					PaperSizesCombo.Items.Add( ps.PaperName );
				}
				// Selecting the first entry leaves PaperSizesCombo.SelectedItem non-null whenever
				// the printer reports any paper sizes.
				if( PaperSizesCombo.Items.Count != 0 )
					PaperSizesCombo.SelectedIndex = 0;

				PaperSourcesCombo.Items.Clear();
				foreach( PaperSource ps in printDocument.PrinterSettings.PaperSources )
				{
					PaperSourcesCombo.Items.Add( ps.SourceName );
				}	
				if( PaperSourcesCombo.Items.Count != 0 )
					PaperSourcesCombo.SelectedIndex = 0;

				// Margins come in hundredths of an inch and are shown in inches; for example, 100
				// becomes 1.00.
				LeftMarginUpDown.Value		= (decimal)(printDocument.PrinterSettings.DefaultPageSettings.Margins.Left/100.0f);
				RightMarginUpDown.Value		= (decimal)(printDocument.PrinterSettings.DefaultPageSettings.Margins.Right/100.0f);
				TopMarginUpDown.Value		= (decimal)(printDocument.PrinterSettings.DefaultPageSettings.Margins.Top/100.0f);
				BottomMarginUpDown.Value	= (decimal)(printDocument.PrinterSettings.DefaultPageSettings.Margins.Bottom/100.0f);

				m_bUpdatePrintPreview = true;
				UpdatePrintPreview(true); //Update the print preview, and re-render the chart too
			}
		}

		private void CloseButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Only enables or disables the quality box; the preview is not refreshed.
		/// </summary>
		private void AutomaticQualityScaleCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if( AutomaticQualityScaleCheckBox.CheckState == CheckState.Checked )
			{
				QualityScaleUpDown.Enabled = false;
			}
			else //CheckState.Unchecked
			{
				QualityScaleUpDown.Enabled = true;
			}
		}

		/// <summary>
		/// A change of orientation updates the page layout only, so the chart is not re-rendered.
		/// </summary>
		private void PaperOrientationCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		/// <summary>
		/// Copies the state of every control into m_PrintManager. It is not gated by the flag, so
		/// PrintButton_Click also uses it.
		/// </summary>
		protected void UpdatePrintManager()
		{
			m_PrintManager.PrinterName			= InstalledPrintersCombo.SelectedItem.ToString();
			m_PrintManager.Copies				= (Int16)CopiesUpDown.Value;
			// Index 0 is portrait, so any other index means landscape.
			if( PaperOrientationCombo.SelectedIndex == 0 )
			{
				m_PrintManager.Landscape = false;
			}
			else
			{
				m_PrintManager.Landscape = true;
			}

			// Turns inches back into hundredths. For example, 0.75 * 100 gives 75, and the int
			// cast drops any fraction.
			m_PrintManager.Margins				= new Margins( (int)((float)LeftMarginUpDown.Value*100), (int)((float)RightMarginUpDown.Value*100),
				(int)((float)TopMarginUpDown.Value*100), (int)((float)BottomMarginUpDown.Value*100) );
			// An empty paper list leaves SelectedItem null, and the previous PaperSize is then
			// kept.
			if( PaperSizesCombo.SelectedItem != null )
				m_PrintManager.PaperSize			= PaperSizesCombo.SelectedItem.ToString();
			if( PaperSourcesCombo.SelectedItem != null )
				m_PrintManager.PaperSource			= PaperSourcesCombo.SelectedItem.ToString();
			m_PrintManager.AutomaticQualityScale = (AutomaticQualityScaleCheckBox.CheckState == CheckState.Checked)? true : false;
			m_PrintManager.QualityScale			= (float)QualityScaleUpDown.Value;
			m_PrintManager.Scale2DObjects		= (float)Scale2DObjectsUpDown.Value;
			
			m_PrintManager.PrintGrayScale		= (PrintGrayScaleCheckBox.CheckState == CheckState.Checked)? true : false;
			m_PrintManager.PrintBackgroundFrame = (PrintBackgroundFrameCheckBox.CheckState == CheckState.Checked)? true : false;
		}
		/// <summary>
		/// Refreshes the preview from the current controls. With bUpdatePreviewChart false, no
		/// chart is rendered and a null bitmap is passed to SetPrintInfo.
		/// </summary>
		protected void UpdatePrintPreview( bool bUpdatePreviewChart )
		{
			if( !m_bUpdatePrintPreview )
				return;
			Bitmap PreviewChartBitmap = null;

			UpdatePrintManager();//Copy the UI settings, to the m_PrintManager object

			PrintDocument printDocument = m_PrintManager.GetPrintDocument();
			// No preview is built when the chosen printer's settings are not valid.
			if( !printDocument.PrinterSettings.IsValid )
				return;

			if( bUpdatePreviewChart )
				PreviewChartBitmap = m_PrintManager.RenderToBitmap( printDocument );

			PrintPreviewControl.SetPrintInfo( printDocument, PreviewChartBitmap );
		}

		private void LeftMarginUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		private void TopMarginUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		private void RightMarginUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		private void BottomMarginUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		private void PrintGrayScaleCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}

		private void PrintBackgroundFrameCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}

		private void PaperSizesCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );
		}

		/// <summary>
		/// Prints from the clone after copying the current control values into it. Any exception is
		/// shown in a message box, and the dialog stays open.
		/// </summary>
		private void PrintButton_Click(object sender, System.EventArgs e)
		{
			UpdatePrintManager();
			try
			{
				m_PrintManager.Print();
			}
			catch( Exception ex )
			{
				MessageBox.Show( this, "An error occured while printing the document. The error message returned by the printer is:\n\n" + ex.Message, "Print error", 
					MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		private void UpdatePreviewChartBitmapButton_Click(object sender, System.EventArgs e)
		{
			//Voluntarily simulate a change in the printed-out page, so that the printer will re-render to chart.
			UpdatePrintPreview( true );
		}

		/// <summary>
		/// Leaving a margin box also refreshes the preview, which catches a typed value that
		/// reaches Value only when the box loses focus.
		/// </summary>
		private void BottomMarginUpDown_Leave(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}

		private void RightMarginUpDown_Leave(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}

		private void TopMarginUpDown_Leave(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}

		private void LeftMarginUpDown_Leave(object sender, System.EventArgs e)
		{
			UpdatePrintPreview( false );		
		}
		#endregion //Event handlers

		#region Private attributes and properties

		private System.Windows.Forms.GroupBox PaperGroupBox;
		private System.Windows.Forms.Label SizeLabel;
		private System.Windows.Forms.Label SourceLabel;
		private System.Windows.Forms.Label InstalledPrintersLabel;
		/// <summary>
		/// Despite its name, this is the Label for the orientation combo.
		/// </summary>
		private System.Windows.Forms.Label OrientationCombo;
		private System.Windows.Forms.GroupBox MarginsGroupBox;
		private System.Windows.Forms.Label LeftMarginLabel;
		private System.Windows.Forms.Label TopMarginLabel;
		private System.Windows.Forms.GroupBox SettingsGroupBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.Button PrintButton;
		private System.Windows.Forms.ComboBox InstalledPrintersCombo;
		private System.Windows.Forms.ComboBox PaperOrientationCombo;
		private System.Windows.Forms.NumericUpDown LeftMarginUpDown;
		private System.Windows.Forms.NumericUpDown TopMarginUpDown;
		private System.Windows.Forms.NumericUpDown RightMarginUpDown;
		private System.Windows.Forms.NumericUpDown BottomMarginUpDown;
		private System.Windows.Forms.ComboBox PaperSizesCombo;
		private System.Windows.Forms.ComboBox PaperSourcesCombo;
		private System.Windows.Forms.Label RightMarginLabel;
		private System.Windows.Forms.Label BottomMarginLabel;
		private System.Windows.Forms.NumericUpDown QualityScaleUpDown;
		private System.Windows.Forms.CheckBox AutomaticQualityScaleCheckBox;
		private System.Windows.Forms.CheckBox PrintGrayScaleCheckBox;
		private System.Windows.Forms.CheckBox PrintBackgroundFrameCheckBox;

		private Xceed.Chart.PrintPreviewControl PrintPreviewControl;

		private Xceed.Chart.ChartControl m_Chart;
		private PrintManager m_PrintManager;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Shared gate for UpdatePrinterDependentSettings and UpdatePrintPreview. While false, both
		/// return without touching the clone or the preview.
		/// </summary>
		private bool m_bUpdatePrintPreview;
		private System.Windows.Forms.Button UpdatePreviewChartBitmapButton;
		private System.Windows.Forms.Label Scale2DObjectsLabel;
		private System.Windows.Forms.NumericUpDown Scale2DObjectsUpDown;
		private System.Windows.Forms.Label CopiesLabel;
		private System.Windows.Forms.NumericUpDown CopiesUpDown;

		#endregion //Private attributes and properties

		#endregion //PrintManagerDialog Members

	} //Class PrintManagerDialog


} //Namespace Xceed.Chart
