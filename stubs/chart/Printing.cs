// Stand-in for the chart library's printing and image export: the print settings are handed to
// a Windows Forms PrintDocument that prints the chart rendered to a bitmap; the preview is the
// Windows Forms PrintPreviewControl; export saves the rendered chart with Bitmap.Save.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Xceed.Chart
{
	/// <summary>
	/// Print settings of a chart control; ShowDialog opens the PrintManagerDialog on a copy.
	/// Margins are in hundredths of an inch.
	/// </summary>
	public class PrintManager : IDisposable
	{
		ChartControl	m_Chart;
		PrintDocument	m_Document;
		string	m_PrinterName = "";
		short	m_Copies = 1;
		bool	m_Landscape;
		Margins	m_Margins = new Margins(50, 50, 50, 50);
		string	m_PaperSize = "";
		string	m_PaperSource = "";
		bool	m_AutomaticQualityScale = true;
		float	m_QualityScale = 1f;
		float	m_Scale2DObjects = 1f;
		bool	m_PrintGrayScale;
		bool	m_PrintBackgroundFrame;

		internal PrintManager(ChartControl chart)
		{
			m_Chart = chart;
		}

		#region Properties
		public string PrinterName
		{
			get { return m_PrinterName; }
			set { m_PrinterName = value; }
		}

		public short Copies
		{
			get { return m_Copies; }
			set { m_Copies = value; }
		}

		public bool Landscape
		{
			get { return m_Landscape; }
			set { m_Landscape = value; }
		}

		public Margins Margins
		{
			get { return m_Margins; }
			set { m_Margins = value; }
		}

		public string PaperSize
		{
			get { return m_PaperSize; }
			set { m_PaperSize = value; }
		}

		public string PaperSource
		{
			get { return m_PaperSource; }
			set { m_PaperSource = value; }
		}

		public bool AutomaticQualityScale
		{
			get { return m_AutomaticQualityScale; }
			set { m_AutomaticQualityScale = value; }
		}

		public float QualityScale
		{
			get { return m_QualityScale; }
			set { m_QualityScale = value; }
		}

		public float Scale2DObjects
		{
			get { return m_Scale2DObjects; }
			set { m_Scale2DObjects = value; }
		}

		public bool PrintGrayScale
		{
			get { return m_PrintGrayScale; }
			set { m_PrintGrayScale = value; }
		}

		public bool PrintBackgroundFrame
		{
			get { return m_PrintBackgroundFrame; }
			set { m_PrintBackgroundFrame = value; }
		}
		#endregion

		public PrintManager Clone()
		{
			PrintManager copy = (PrintManager)MemberwiseClone();
			copy.m_Margins = (Margins)m_Margins.Clone();
			copy.m_Document = null;
			return copy;
		}

		public void Dispose()
		{
			if (m_Document != null)
				m_Document.Dispose();
			m_Document = null;
		}

		/// <summary>
		/// Adds the names of the installed printers; returns the index of the default printer, or
		/// -1.
		/// </summary>
		public int EnumerateInstalledPrinters(ArrayList printers)
		{
			string defaultPrinter = new PrinterSettings().PrinterName;
			int defaultIndex = -1;
			foreach (string name in PrinterSettings.InstalledPrinters)
			{
				if (name == defaultPrinter)
					defaultIndex = printers.Count;
				printers.Add(name);
			}
			return defaultIndex;
		}

		/// <summary>
		/// A print document with these settings that prints the chart on one page.
		/// </summary>
		public PrintDocument GetPrintDocument()
		{
			Dispose();
			m_Document = new PrintDocument();
			PrinterSettings printer = m_Document.PrinterSettings;
			if (m_PrinterName.Length > 0)
				printer.PrinterName = m_PrinterName;
			printer.Copies = m_Copies;
			m_Document.DefaultPageSettings.Landscape = m_Landscape;
			m_Document.DefaultPageSettings.Margins = (Margins)m_Margins.Clone();
			if (printer.IsValid)
			{
				foreach (PaperSize size in printer.PaperSizes)
				{
					if (size.PaperName == m_PaperSize)
						m_Document.DefaultPageSettings.PaperSize = size;
				}
				foreach (PaperSource source in printer.PaperSources)
				{
					if (source.SourceName == m_PaperSource)
						m_Document.DefaultPageSettings.PaperSource = source;
				}
			}
			m_Document.PrintPage += new PrintPageEventHandler(PrintPage);
			return m_Document;
		}

		/// <summary>
		/// The chart rendered at the size of the document's printable area, one pixel for each
		/// hundredth of an inch.
		/// </summary>
		public Bitmap RenderToBitmap(PrintDocument document)
		{
			PageSettings page = document.DefaultPageSettings;
			Rectangle bounds = page.Bounds;
			Size size = new Size(bounds.Width - page.Margins.Left - page.Margins.Right, bounds.Height - page.Margins.Top - page.Margins.Bottom);
			return m_Chart.RenderToBitmap(size);
		}

		public void Print()
		{
			GetPrintDocument().Print();
		}

		public DialogResult ShowDialog()
		{
			using (PrintManagerDialog dialog = new PrintManagerDialog(this, m_Chart))
				return dialog.ShowDialog();
		}

		void PrintPage(object sender, PrintPageEventArgs e)
		{
			using (Bitmap bitmap = RenderToBitmap((PrintDocument)sender))
				e.Graphics.DrawImage(bitmap, e.MarginBounds);
		}
	}

	/// <summary>
	/// Shows the page that a print document gives, with the chart bitmap in its margins; a null
	/// bitmap keeps the last one.
	/// </summary>
	public class PrintPreviewControl : System.Windows.Forms.PrintPreviewControl
	{
		Bitmap m_Bitmap;

		public void SetPrintInfo(PrintDocument document, Bitmap bitmap)
		{
			if (bitmap != null)
			{
				if (m_Bitmap != null)
					m_Bitmap.Dispose();
				m_Bitmap = bitmap;
			}
			PrintDocument preview = new PrintDocument();
			preview.PrinterSettings = document.PrinterSettings;
			preview.DefaultPageSettings = (PageSettings)document.DefaultPageSettings.Clone();
			preview.PrintPage += new PrintPageEventHandler(PrintPage);
			if (Document != null)
				Document.Dispose();
			Document = preview;
			InvalidatePreview();
		}

		void PrintPage(object sender, PrintPageEventArgs e)
		{
			if (m_Bitmap != null)
				e.Graphics.DrawImage(m_Bitmap, e.MarginBounds);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Bitmap != null)
				m_Bitmap.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Saves the chart, rendered at the control's size, as a PNG, BMP, JPEG or GIF file.
	/// </summary>
	public class ImageExport
	{
		ChartControl m_Chart;

		internal ImageExport(ChartControl chart)
		{
			m_Chart = chart;
		}

		public DialogResult ShowDialog()
		{
			ImageFormat[] formats = new ImageFormat[] { ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Gif };
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg|GIF (*.gif)|*.gif";
				DialogResult result = dialog.ShowDialog();
				if (result == DialogResult.OK)
				{
					using (Bitmap bitmap = m_Chart.RenderToBitmap(m_Chart.ClientSize))
						bitmap.Save(dialog.FileName, formats[dialog.FilterIndex - 1]);
				}
				return result;
			}
		}
	}
}
