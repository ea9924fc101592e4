// Stand-in for the chart library's chart control: it keeps its charts, axes, series values,
// labels and legends as the code sets them, paints line series as plain GDI+ lines, answers hit
// tests from the same data, and hands printing and image export to Windows Forms and GDI+.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Xceed.Chart
{
	using Xceed.Chart.Core;
	using Xceed.Chart.Graphics2D;
	using Xceed.Chart.GraphicsCore;
	using Xceed.Chart.Standard;

	/// <summary>
	/// Holds the key the chart library is given; nothing reads it.
	/// </summary>
	public static class Licenser
	{
		static string s_LicenseKey = "";

		public static string LicenseKey
		{
			get { return s_LicenseKey; }
			set { s_LicenseKey = value; }
		}
	}

	/// <summary>
	/// A property set to null (a designer resource that is not there) gets the default object.
	/// </summary>
	[ToolboxItem(true)]
	public class ChartControl : Control
	{
		ChartCollection			m_Charts = new ChartCollection();
		LegendCollection		m_Legends = new LegendCollection();
		ChartLabelCollection	m_Labels = new ChartLabelCollection();
		InteractivityOperationsCollection m_InteractivityOperations = new InteractivityOperationsCollection();
		Background				m_Background = new Background();
		Settings				m_Settings = new Settings();
		WatermarkCollection		m_Watermarks = new WatermarkCollection();
		PrintManager			m_PrintManager;
		ImageExport				m_ImageExport;
		ChartState				m_State;
		ChartWizard				m_Wizard;
		ToolTip					m_ToolTip = new ToolTip();
		string					m_TooltipText = "";

		public ChartControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			m_PrintManager = new PrintManager(this);
			m_ImageExport = new ImageExport(this);
			m_State = new ChartState(this);
			m_Wizard = new ChartWizard(this);
		}

		#region Properties
		public ChartCollection Charts
		{
			get { return m_Charts; }
			set { m_Charts = value ?? new ChartCollection(); }
		}

		public LegendCollection Legends
		{
			get { return m_Legends; }
			set { m_Legends = value ?? new LegendCollection(); }
		}

		public ChartLabelCollection Labels
		{
			get { return m_Labels; }
			set { m_Labels = value ?? new ChartLabelCollection(); }
		}

		public InteractivityOperationsCollection InteractivityOperations
		{
			get { return m_InteractivityOperations; }
			set { m_InteractivityOperations = value ?? new InteractivityOperationsCollection(); }
		}

		public Background Background
		{
			get { return m_Background; }
			set { m_Background = value ?? new Background(); }
		}

		public Settings Settings
		{
			get { return m_Settings; }
			set { m_Settings = value ?? new Settings(); }
		}

		public WatermarkCollection Watermarks
		{
			get { return m_Watermarks; }
			set { m_Watermarks = value ?? new WatermarkCollection(); }
		}

		public PrintManager PrintManager
		{
			get { return m_PrintManager; }
		}

		public ImageExport ImageExport
		{
			get { return m_ImageExport; }
		}

		public ChartState State
		{
			get { return m_State; }
		}

		public ChartWizard Wizard
		{
			get { return m_Wizard; }
		}

		internal Chart ActiveChart
		{
			get
			{
				int index = m_Charts.ActiveChart;
				return (index >= 0 && index < m_Charts.Count) ? m_Charts[index] : null;
			}
		}
		#endregion

		/// <summary>
		/// Back to one empty chart and one empty legend, without labels or watermarks.
		/// </summary>
		public void Clear()
		{
			m_Charts = new ChartCollection();
			m_Legends = new LegendCollection();
			m_Labels.Clear();
			m_Watermarks.Clear();
		}

		/// <summary>
		/// The chart whose plot area holds the point and, within 6 pixels, the nearest data point
		/// of its line series.
		/// </summary>
		public HitTestResult HitTest(int x, int y)
		{
			for (int c = 0; c < m_Charts.Count; c++)
			{
				Chart chart = m_Charts[c];
				ChartLayout layout = new ChartLayout(chart, ClientRectangle);
				if (!layout.Area.Contains(x, y))
					continue;

				SeriesBase hitSeries = null;
				int hitIndex = -1;
				double best = 6 * 6;
				foreach (SeriesPoints points in layout.Series)
				{
					for (int i = 0; i < points.Valid.Length; i++)
					{
						if (!points.Valid[i])
							continue;
						PointF p = layout.Map(points.X[i], points.Y[i]);
						double distance = (p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y);
						if (distance <= best)
						{
							best = distance;
							hitSeries = points.Series;
							hitIndex = i;
						}
					}
				}
				return new HitTestResult(chart, c, hitSeries, hitIndex);
			}
			return new HitTestResult(null, -1, null, -1);
		}

		/// <summary>
		/// Edits the chart control's properties in a property grid.
		/// </summary>
		public void ShowEditor()
		{
			using (PropertiesDialog dialog = new PropertiesDialog(this, "Chart Editor"))
				dialog.ShowDialog();
		}

		/// <summary>
		/// Data usually arrives on another thread; the repaint is done on the control's own
		/// thread.
		/// </summary>
		public override void Refresh()
		{
			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(base.Refresh));
			else
				base.Refresh();
		}

		internal Bitmap RenderToBitmap(Size size)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
			using (Graphics g = Graphics.FromImage(bitmap))
				ChartPainter.Paint(this, g, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			return bitmap;
		}

		internal void SetTooltip(string text)
		{
			if (text == m_TooltipText)
				return;
			m_TooltipText = text;
			m_ToolTip.SetToolTip(this, text);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ChartPainter.Paint(this, e.Graphics, ClientRectangle);
			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			foreach (InteractivityOperation operation in m_InteractivityOperations)
				operation.OnMouseDown(this, e);
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			foreach (InteractivityOperation operation in m_InteractivityOperations)
				operation.OnMouseMove(this, e);
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			foreach (InteractivityOperation operation in m_InteractivityOperations)
				operation.OnMouseUp(this, e);
			base.OnMouseUp(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_ToolTip.Dispose();
				m_PrintManager.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Saves the chart control's charts, legends, labels, background, settings and watermarks to
	/// a file and loads them back.
	/// </summary>
	public class ChartState
	{
		ChartControl m_Chart;

		internal ChartState(ChartControl chart)
		{
			m_Chart = chart;
		}

		public void SaveToFile(string fileName)
		{
			object[] state = new object[] { m_Chart.Charts, m_Chart.Legends, m_Chart.Labels, m_Chart.Background, m_Chart.Settings, m_Chart.Watermarks };
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
				new BinaryFormatter().Serialize(stream, state);
		}

		public void LoadFromFile(string fileName)
		{
			object[] state;
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				state = (object[])new BinaryFormatter().Deserialize(stream);
			m_Chart.Charts = (ChartCollection)state[0];
			m_Chart.Legends = (LegendCollection)state[1];
			m_Chart.Labels = (ChartLabelCollection)state[2];
			m_Chart.Background = (Background)state[3];
			m_Chart.Settings = (Settings)state[4];
			m_Chart.Watermarks = (WatermarkCollection)state[5];
		}
	}

	/// <summary>
	/// Edits the active chart's properties in a property grid.
	/// </summary>
	public class ChartWizard
	{
		ChartControl m_Chart;

		internal ChartWizard(ChartControl chart)
		{
			m_Chart = chart;
		}

		public DialogResult ShowDialog()
		{
			Chart chart = m_Chart.ActiveChart;
			if (chart == null)
				return DialogResult.Cancel;
			using (PropertiesDialog dialog = new PropertiesDialog(chart, "Chart Wizard"))
				return dialog.ShowDialog();
		}
	}
}
