// Stand-in for the chart library's drawing part: the device that labels render to, the render
// settings (stored only), and the plain GDI+ painter that draws charts, line series, axes,
// legends and labels. ChartLayout is shared by painting and hit testing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Xceed.Chart.GraphicsCore
{
	public enum RenderDevice { GDIPlus, OpenGL, Gdi }
	public enum TargetRenderSurface { Bitmap, RenderWindow, Chart }

	/// <summary>
	/// The graphics and the control area that a chart element draws into.
	/// </summary>
	public class GraphicsDeviceBase
	{
		Graphics	m_Graphics;
		Rectangle	m_Bounds;

		public GraphicsDeviceBase(Graphics graphics, Rectangle bounds)
		{
			m_Graphics = graphics;
			m_Bounds = bounds;
		}

		public Graphics Graphics
		{
			get { return m_Graphics; }
		}

		public Rectangle Bounds
		{
			get { return m_Bounds; }
		}
	}

	[Serializable]
	public class Settings
	{
		RenderDevice		m_RenderDevice;
		TargetRenderSurface	m_RenderSurface;

		public RenderDevice RenderDevice
		{
			get { return m_RenderDevice; }
			set { m_RenderDevice = value; }
		}

		public TargetRenderSurface RenderSurface
		{
			get { return m_RenderSurface; }
			set { m_RenderSurface = value; }
		}
	}
}

namespace Xceed.Chart.Utilities
{
	/// <summary>
	/// An ArrayList that knows the type of its elements.
	/// </summary>
	[Serializable]
	public class RebindableArrayList : ArrayList
	{
		Type m_ElementType;

		public RebindableArrayList(Type elementType)
		{
			m_ElementType = elementType;
		}

		public Type ElementType
		{
			get { return m_ElementType; }
		}
	}
}

namespace Xceed.Chart.Graphics2D
{
	using Xceed.Chart.Core;
	using Xceed.Chart.GraphicsCore;
	using Xceed.Chart.Standard;

	/// <summary>
	/// The points of a line series taken at one moment; Valid is false for an empty data point
	/// (DBNull, null, NaN or infinite).
	/// </summary>
	internal class SeriesPoints
	{
		public readonly LineSeries Series;
		public readonly double[] X;
		public readonly double[] Y;
		public readonly bool[] Valid;

		public SeriesPoints(LineSeries series)
		{
			object[] values = series.Values.ToArray();
			object[] xValues = series.XValues.ToArray();
			Series = series;
			X = new double[values.Length];
			Y = new double[values.Length];
			Valid = new bool[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] == null || values[i] is DBNull)
					continue;
				Y[i] = Convert.ToDouble(values[i]);
				X[i] = (series.UseXValues && i < xValues.Length) ? Convert.ToDouble(xValues[i]) : i;
				Valid[i] = !double.IsNaN(Y[i]) && !double.IsInfinity(Y[i]);
			}
		}
	}

	/// <summary>
	/// Plot area of a chart in control coordinates, the points of its line series and their
	/// value ranges.
	/// </summary>
	internal class ChartLayout
	{
		public readonly RectangleF Area;
		public readonly double MinX, MaxX, MinY, MaxY;
		public readonly List<SeriesPoints> Series = new List<SeriesPoints>();

		public ChartLayout(Chart chart, Rectangle bounds)
		{
			RectangleF m = chart.Margins;
			Area = new RectangleF(bounds.X + bounds.Width * m.X / 100f, bounds.Y + bounds.Height * m.Y / 100f,
				bounds.Width * m.Width / 100f, bounds.Height * m.Height / 100f);

			MinX = MinY = double.MaxValue;
			MaxX = MaxY = double.MinValue;
			for (int s = 0; s < chart.Series.Count; s++)
			{
				LineSeries series = chart.Series[s] as LineSeries;
				if (series == null)
					continue;
				SeriesPoints points = new SeriesPoints(series);
				Series.Add(points);
				for (int i = 0; i < points.Valid.Length; i++)
				{
					if (!points.Valid[i])
						continue;
					MinX = Math.Min(MinX, points.X[i]);
					MaxX = Math.Max(MaxX, points.X[i]);
					MinY = Math.Min(MinY, points.Y[i]);
					MaxY = Math.Max(MaxY, points.Y[i]);
				}
			}
			if (MinX > MaxX)
			{
				MinX = 0;
				MaxX = 1;
			}
			if (MinY > MaxY)
			{
				MinY = 0;
				MaxY = 1;
			}

			NumericAxisScale scale = chart.Axis(StandardAxis.PrimaryY).NumericScale;
			if (!scale.AutoMin)
				MinY = scale.Min;
			if (!scale.AutoMax)
				MaxY = scale.Max;
			if (MaxX <= MinX)
				MaxX = MinX + 1;
			if (MaxY <= MinY)
			{
				MinY -= 1;
				MaxY = MinY + 2;
			}
		}

		public PointF Map(double x, double y)
		{
			return new PointF((float)(Area.Left + (x - MinX) / (MaxX - MinX) * Area.Width),
				(float)(Area.Bottom - (y - MinY) / (MaxY - MinY) * Area.Height));
		}
	}

	/// <summary>
	/// Draws a chart control's background, charts, legends and labels.
	/// </summary>
	internal static class ChartPainter
	{
		static readonly Font s_AxisFont = new Font("Arial", 7f);

		public static void Paint(ChartControl control, Graphics g, Rectangle bounds)
		{
			using (Brush brush = control.Background.FillEffect.CreateBrush(bounds))
				g.FillRectangle(brush, bounds);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			ChartCollection charts = control.Charts;
			for (int i = 0; i < charts.Count; i++)
				PaintChart(g, new ChartLayout(charts[i], bounds), charts[i]);
			LegendCollection legends = control.Legends;
			for (int i = 0; i < legends.Count; i++)
				PaintLegend(g, bounds, legends[i]);
			control.Labels.Render2D(new GraphicsDeviceBase(g, bounds));
		}

		static void PaintChart(Graphics g, ChartLayout layout, Chart chart)
		{
			RectangleF area = layout.Area;
			if (area.Width < 1 || area.Height < 1)
				return;

			Axis yAxis = chart.Axis(StandardAxis.PrimaryY);
			g.FillRectangle(Brushes.White, area);
			PaintAxis(g, layout, chart.Axis(StandardAxis.PrimaryX), true);
			PaintAxis(g, layout, yAxis, false);
			using (Pen border = new Pen(yAxis.Border.Color))
				g.DrawRectangle(border, area.X, area.Y, area.Width, area.Height);

			GraphicsState state = g.Save();
			g.SetClip(area);
			foreach (SeriesPoints points in layout.Series)
				PaintLineSeries(g, layout, points);
			g.Restore(state);

			foreach (SeriesPoints points in layout.Series)
				PaintDataLabels(g, layout, points);
		}

		static void PaintAxis(Graphics g, ChartLayout layout, Axis axis, bool horizontal)
		{
			if (!axis.Visible)
				return;

			RectangleF area = layout.Area;
			int ticks = (horizontal && axis.ScaleMode == AxisScaleMode.DateTime) ? axis.DateTimeScale.MaxTickCount : axis.NumericScale.MaxTickCount;
			ticks = Math.Max(2, Math.Min(ticks, 20));
			double min = horizontal ? layout.MinX : layout.MinY;
			double max = horizontal ? layout.MaxX : layout.MaxY;

			using (Pen grid = new Pen(axis.MajorGridLine.Color))
			using (Brush text = new SolidBrush(axis.Border.Color))
			{
				if (axis.MajorGridLine.Pattern == LinePattern.Dot)
					grid.DashStyle = DashStyle.Dot;
				for (int i = 0; i < ticks; i++)
				{
					double value = min + (max - min) * i / (ticks - 1);
					string label = FormatValue(axis, value);
					SizeF size = g.MeasureString(label, s_AxisFont);
					if (horizontal)
					{
						float x = layout.Map(value, min).X;
						if (axis.GetMajorShowAtWall(ChartWallType.Plane))
							g.DrawLine(grid, x, area.Top, x, area.Bottom);
						float y = area.Bottom + axis.OuterTickLength + ((axis.StaggerTexts && i % 2 == 1) ? size.Height : 0);
						g.DrawString(label, s_AxisFont, text, x - size.Width / 2, y);
					}
					else
					{
						float y = layout.Map(layout.MinX, value).Y;
						if (axis.GetMajorShowAtWall(ChartWallType.Plane))
							g.DrawLine(grid, area.Left, y, area.Right, y);
						g.DrawString(label, s_AxisFont, text, area.Left - axis.OuterTickLength - size.Width, y - size.Height / 2);
					}
				}
			}
		}

		static string FormatValue(Axis axis, double value)
		{
			string format = axis.ValueFormatting.CustomFormat;
			if (axis.ScaleMode == AxisScaleMode.DateTime)
				return DateTime.FromOADate(value).ToString(String.IsNullOrEmpty(format) ? "g" : format);
			return value.ToString(String.IsNullOrEmpty(format) ? "G5" : format);
		}

		static void PaintLineSeries(Graphics g, ChartLayout layout, SeriesPoints data)
		{
			LineSeries series = data.Series;
			List<PointF> points = new List<PointF>();
			using (Pen pen = new Pen(series.LineBorder.Color, Math.Max(1, series.LineBorder.Width)))
			using (Pen marker = new Pen(series.Markers.Border.Color))
			{
				for (int i = 0; i <= data.Valid.Length; i++)
				{
					if (i < data.Valid.Length && data.Valid[i])
					{
						PointF p = layout.Map(data.X[i], data.Y[i]);
						points.Add(p);
						if (series.Markers.Visible)
						{
							g.DrawLine(marker, p.X - 3, p.Y, p.X + 3, p.Y);
							g.DrawLine(marker, p.X, p.Y - 3, p.X, p.Y + 3);
						}
						continue;
					}
					if (points.Count > 1)
						g.DrawLines(pen, points.ToArray());
					points.Clear();
				}
			}
		}

		static void PaintDataLabels(Graphics g, ChartLayout layout, SeriesPoints data)
		{
			DataLabels labels = data.Series.DataLabels;
			if (labels.Mode == DataLabelsMode.None)
				return;
			foreach (int index in labels.Subset.Indices)
			{
				if (index >= data.Valid.Length || !data.Valid[index])
					continue;
				PointF p = layout.Map(data.X[index], data.Y[index]);
				string text = String.IsNullOrEmpty(labels.Format) ? data.Y[index].ToString() : labels.Format;
				DrawText(g, text, labels.Text, new PointF(p.X, p.Y - labels.ArrowLength), HorzAlign.Center, labels.VertAlign);
			}
		}

		static void PaintLegend(Graphics g, Rectangle bounds, Legend legend)
		{
			LegendData data = legend.Data;
			int count = data.Items.Count;
			if (count == 0)
				return;

			Font font = data.TextProps.Font;
			int rows = (data.RowCount > 0) ? Math.Min(data.RowCount, count) : count;
			int cols = (count + rows - 1) / rows;
			float mark = data.MarkSize;
			float lineHeight = Math.Max(font.GetHeight(g), mark) + 2;
			float colWidth = 0;
			for (int i = 0; i < count; i++)
				colWidth = Math.Max(colWidth, g.MeasureString(data.Items[i].Text, font).Width);
			colWidth += mark + 8;

			SizeF size = new SizeF(cols * colWidth + 4, rows * lineHeight + 4);
			float top = bounds.Top + 2;
			if (legend.VertAlign == VertAlign.Center)
				top = bounds.Top + (bounds.Height - size.Height) / 2;
			else if (legend.VertAlign == VertAlign.Bottom)
				top = bounds.Bottom - size.Height - 2;
			RectangleF box = new RectangleF(bounds.Right - size.Width - 2, top, size.Width, size.Height);

			if (legend.Backplane.Visible)
			{
				using (Brush brush = legend.Backplane.FillEffect.CreateBrush(box))
					g.FillRectangle(brush, box);
				g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
			}
			for (int i = 0; i < count; i++)
			{
				LegendDataItem item = data.Items[i];
				int col = (data.ExpandMode == LegendExpandMode.Column) ? i / rows : i % cols;
				int row = (data.ExpandMode == LegendExpandMode.Column) ? i % rows : i / cols;
				PointF p = new PointF(box.X + 2 + col * colWidth, box.Y + 2 + row * lineHeight);
				RectangleF markRect = new RectangleF(p.X, p.Y + (lineHeight - mark) / 2, mark, mark);
				using (Brush brush = item.MarkFillEffect.CreateBrush(markRect))
				{
					if (item.MarkShape == LegendMarkShape.Ellipse)
						g.FillEllipse(brush, markRect);
					else
						g.FillRectangle(brush, markRect);
				}
				g.DrawString(item.Text, font, Brushes.Black, p.X + mark + 4, p.Y);
			}
		}

		/// <summary>
		/// Draws a text with its backplane; the alignment says which side of the text lies at
		/// the anchor point, and the text turns about that point by its orientation.
		/// </summary>
		public static void DrawText(Graphics g, string text, TextProperties props, PointF anchor, HorzAlign horz, VertAlign vert)
		{
			if (String.IsNullOrEmpty(text))
				return;

			SizeF size = g.MeasureString(text, props.Font);
			float x = (horz == HorzAlign.Near) ? 0 : -size.Width / 2;
			float y = (vert == VertAlign.Near) ? 0 : (vert == VertAlign.Center) ? -size.Height / 2 : -size.Height;
			RectangleF rect = new RectangleF(x, y, size.Width, size.Height);

			GraphicsState state = g.Save();
			g.TranslateTransform(anchor.X, anchor.Y);
			g.RotateTransform(-props.Orientation);
			if (props.Backplane.Visible)
			{
				RectangleF plane = RectangleF.Inflate(rect, props.Backplane.Inflate.Width, props.Backplane.Inflate.Height);
				using (Brush brush = props.Backplane.FillEffect.CreateBrush(plane))
					g.FillRectangle(brush, plane);
				g.DrawRectangle(Pens.Gray, plane.X, plane.Y, plane.Width, plane.Height);
			}
			g.DrawString(text, props.Font, Brushes.Black, rect.Location);
			g.Restore(state);
		}
	}
}
