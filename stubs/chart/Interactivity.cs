// Stand-in for the chart library's mouse interactivity: the chart control hands its mouse
// events to the operations in InteractivityOperations. Drag operations change the stored view
// and margin values; DataZoomTool reports the start and end of a drag.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Chart.Core
{
	using Xceed.Chart.Standard;

	public abstract class InteractivityOperation
	{
		internal virtual void OnMouseDown(ChartControl control, MouseEventArgs e)
		{
		}

		internal virtual void OnMouseMove(ChartControl control, MouseEventArgs e)
		{
		}

		internal virtual void OnMouseUp(ChartControl control, MouseEventArgs e)
		{
		}
	}

	public class InteractivityOperationsCollection : CollectionBase
	{
		public int Add(InteractivityOperation operation)
		{
			return List.Add(operation);
		}

		public InteractivityOperation this[int index]
		{
			get { return (InteractivityOperation)List[index]; }
		}
	}

	/// <summary>
	/// Sets the control's cursor from the wall interactivity of the chart under the mouse.
	/// </summary>
	public class CursorChangeInteractivityOperation : InteractivityOperation
	{
		internal override void OnMouseMove(ChartControl control, MouseEventArgs e)
		{
			HitTestResult result = control.HitTest(e.X, e.Y);
			Cursor cursor = Cursors.Default;
			if (result.Chart != null && result.Chart.Wall(ChartWallType.Plane).Interactivity.CursorType == CursorType.Wait)
				cursor = Cursors.WaitCursor;
			if (control.Cursor != cursor)
				control.Cursor = cursor;
		}
	}

	/// <summary>
	/// Shows the tooltip of the series whose data point is under the mouse.
	/// </summary>
	public class TooltipInteractivityOperation : InteractivityOperation
	{
		internal override void OnMouseMove(ChartControl control, MouseEventArgs e)
		{
			HitTestResult result = control.HitTest(e.X, e.Y);
			string text = "";
			if (result.Series != null && result.Series.Interactivity.TooltipMode == SeriesTooltipMode.Yes)
				text = result.Series.Interactivity.TooltipFormat;
			control.SetTooltip(text);
		}
	}

	/// <summary>
	/// Follows a drag with the left button: BeginDrag at the press, OnDrag for each move by the
	/// moved distance, EndDrag at the release.
	/// </summary>
	public abstract class DragOperation : InteractivityOperation
	{
		bool	m_Dragging;
		Point	m_Last;

		public event EventHandler BeginDrag;
		public event EventHandler EndDrag;

		internal override void OnMouseDown(ChartControl control, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			m_Dragging = true;
			m_Last = e.Location;
			if (BeginDrag != null)
				BeginDrag(this, EventArgs.Empty);
		}

		internal override void OnMouseMove(ChartControl control, MouseEventArgs e)
		{
			if (!m_Dragging)
				return;
			int dx = e.X - m_Last.X;
			int dy = e.Y - m_Last.Y;
			m_Last = e.Location;
			Chart chart = control.ActiveChart;
			if (chart != null && (dx != 0 || dy != 0))
			{
				OnDrag(control, chart, dx, dy);
				control.Invalidate();
			}
		}

		internal override void OnMouseUp(ChartControl control, MouseEventArgs e)
		{
			if (!m_Dragging)
				return;
			m_Dragging = false;
			if (EndDrag != null)
				EndDrag(this, EventArgs.Empty);
		}

		internal virtual void OnDrag(ChartControl control, Chart chart, int dx, int dy)
		{
		}
	}

	public class TrackballDragOperation : DragOperation
	{
		internal override void OnDrag(ChartControl control, Chart chart, int dx, int dy)
		{
			chart.View.Rotation += dx;
			chart.View.Elevation += dy;
		}
	}

	public class ZoomDragOperation : DragOperation
	{
		internal override void OnDrag(ChartControl control, Chart chart, int dx, int dy)
		{
			chart.View.Zoom -= dy;
		}
	}

	/// <summary>
	/// Moves the active chart's plot area with the mouse.
	/// </summary>
	public class OffsetDragOperation : DragOperation
	{
		internal override void OnDrag(ChartControl control, Chart chart, int dx, int dy)
		{
			RectangleF margins = chart.Margins;
			margins.Offset(dx * 100f / Math.Max(1, control.Width), dy * 100f / Math.Max(1, control.Height));
			chart.Margins = margins;
		}
	}

	/// <summary>
	/// Reports drags over the chart; the axis ids and minimum page sizes are stored.
	/// </summary>
	public class DataZoomTool : DragOperation
	{
		int		m_HorizontalAxisId;
		int		m_VerticalAxisId;
		float	m_MinHorzPageSize;
		float	m_MinVertPageSize;

		public int HorizontalAxisId
		{
			get { return m_HorizontalAxisId; }
			set { m_HorizontalAxisId = value; }
		}

		public int VerticalAxisId
		{
			get { return m_VerticalAxisId; }
			set { m_VerticalAxisId = value; }
		}

		public float MinHorzPageSize
		{
			get { return m_MinHorzPageSize; }
			set { m_MinHorzPageSize = value; }
		}

		public float MinVertPageSize
		{
			get { return m_MinVertPageSize; }
			set { m_MinVertPageSize = value; }
		}
	}
}
