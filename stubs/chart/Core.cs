// Stand-in for the chart library's core part: charts, axes, views and their collections.
// Plain: members that only style store their value; the chart control paints from these values.
using System;
using System.Collections;
using System.Drawing;

namespace Xceed.Chart.Core
{
	using Xceed.Chart.Standard;

	public enum StandardAxis { PrimaryY, PrimaryX, SecondaryY, SecondaryX, PrimaryZ }
	public enum AxisScaleMode { Normal, DateTime }
	public enum ChartWallType { Plane }
	public enum LinePattern { Solid, Dot }
	public enum ValueFormat { General, ShortTime, Number }
	public enum MajorTickModeDateTime { Interval }
	public enum MajorTickModeNumeric { Interval }
	public enum MarginMode { Relative }
	public enum ProjectionType { Orthogonal, Perspective }

	/// <summary>
	/// The order follows the toolbar's projection menu, FrontPerspective comes after it.
	/// </summary>
	public enum PredefinedProjection
	{
		Orthogonal, OrthogonalElevated, OrthogonalHorizontalLeft, OrthogonalHorizontalRight,
		OrthogonalHalf, OrthogonalHalfHorizontalLeft, OrthogonalHalfHorizontalRight, OrthogonalHalfRotated,
		OrthogonalHalfElevated, OrthogonalTop, Perspective, PerspectiveHorizontalLeft,
		PerspectiveHorizontalRight, PerspectiveRotated, PerspectiveElevated, PerspectiveTilted,
		FrontPerspective
	}

	/// <summary>
	/// The order follows the toolbar's light scheme menu.
	/// </summary>
	public enum LightScheme
	{
		None, SoftTopLeft, SoftFrontal, SoftTopRight, ShinyTopLeft, ShinyFrontal, ShinyTopRight,
		MetallicLustre, NorthernLights
	}

	#region Chart
	[Serializable]
	public class Chart
	{
		string		m_Name = "Chart";
		float		m_Width = 55f;
		float		m_Height = 55f;
		float		m_Depth = 55f;
		RectangleF	m_Margins = new RectangleF(10, 10, 80, 80);
		MarginMode	m_MarginMode;
		ViewBase	m_View = new ViewBase();
		LightModel	m_LightModel = new LightModel();
		Axis[]		m_Axes;
		Wall[]		m_Walls = new Wall[] { new Wall() };
		SeriesCollection m_Series = new SeriesCollection();

		public Chart()
		{
			m_Axes = new Axis[5];
			for (int i = 0; i < m_Axes.Length; i++)
				m_Axes[i] = new Axis();
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public float Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public float Height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public float Depth
		{
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		/// <summary>
		/// Left, top, width and height of the plot area in percent of the control.
		/// </summary>
		public RectangleF Margins
		{
			get { return m_Margins; }
			set { m_Margins = value; }
		}

		public MarginMode MarginMode
		{
			get { return m_MarginMode; }
			set { m_MarginMode = value; }
		}

		public ViewBase View
		{
			get { return m_View; }
		}

		public LightModel LightModel
		{
			get { return m_LightModel; }
		}

		public SeriesCollection Series
		{
			get { return m_Series; }
		}

		public Axis Axis(StandardAxis axis)
		{
			return m_Axes[(int)axis];
		}

		public Wall Wall(ChartWallType wall)
		{
			return m_Walls[(int)wall];
		}
	}

	/// <summary>
	/// Holds one chart from the start; ActiveChart is the index the toolbar works on.
	/// </summary>
	[Serializable]
	public class ChartCollection : CollectionBase
	{
		int m_ActiveChart;

		public ChartCollection()
		{
			Add();
		}

		public Chart this[int index]
		{
			get { return (Chart)List[index]; }
		}

		public int ActiveChart
		{
			get { return m_ActiveChart; }
			set { m_ActiveChart = value; }
		}

		public Chart Add()
		{
			Chart chart = new Chart();
			chart.Name = "Chart" + (Count + 1);
			List.Add(chart);
			return chart;
		}
	}
	#endregion

	#region View, light, wall
	[Serializable]
	public class ViewBase
	{
		float m_Rotation;
		float m_Elevation;
		float m_Zoom = 100f;
		float m_ViewerRotation;
		float m_XDepth;
		float m_YDepth;
		ProjectionType m_Projection;
		PredefinedProjection m_PredefinedProjection;

		public float Rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}

		public float Elevation
		{
			get { return m_Elevation; }
			set { m_Elevation = value; }
		}

		public float Zoom
		{
			get { return m_Zoom; }
			set { m_Zoom = value; }
		}

		public float ViewerRotation
		{
			get { return m_ViewerRotation; }
			set { m_ViewerRotation = value; }
		}

		public float XDepth
		{
			get { return m_XDepth; }
			set { m_XDepth = value; }
		}

		public float YDepth
		{
			get { return m_YDepth; }
			set { m_YDepth = value; }
		}

		public ProjectionType Projection
		{
			get { return m_Projection; }
			set { m_Projection = value; }
		}

		public void SetPredefinedProjection(PredefinedProjection projection)
		{
			m_PredefinedProjection = projection;
		}
	}

	[Serializable]
	public class LightModel
	{
		LightScheme m_Scheme;

		public void SetPredefinedScheme(LightScheme scheme)
		{
			m_Scheme = scheme;
		}
	}

	[Serializable]
	public class Wall
	{
		Interactivity m_Interactivity = new Interactivity();

		public Interactivity Interactivity
		{
			get { return m_Interactivity; }
		}
	}
	#endregion

	#region Axis
	[Serializable]
	public class Axis
	{
		AxisScaleMode		m_ScaleMode;
		NumericAxisScale	m_NumericScale = new NumericAxisScale();
		DateTimeAxisScale	m_DateTimeScale = new DateTimeAxisScale();
		DimensionAxisScale	m_DimensionScale = new DimensionAxisScale();
		ValueFormatting		m_ValueFormatting = new ValueFormatting();
		LineProperties		m_MajorGridLine = new LineProperties(Color.LightGray, 1);
		LineProperties		m_Border = new LineProperties(Color.Black, 1);
		LineProperties		m_OuterTickLine = new LineProperties(Color.Black, 1);
		LineProperties		m_InnerTickLine = new LineProperties(Color.Black, 1);
		Interactivity		m_Interactivity = new Interactivity();
		float	m_OuterTickLength = 2f;
		float	m_MinorTickLength = 1f;
		bool	m_StaggerTexts;
		float	m_StaggerOffset;
		bool	m_Visible = true;
		bool[]	m_MajorShowAtWall = new bool[] { true };

		public AxisScaleMode ScaleMode
		{
			get { return m_ScaleMode; }
			set { m_ScaleMode = value; }
		}

		public NumericAxisScale NumericScale
		{
			get { return m_NumericScale; }
		}

		public DateTimeAxisScale DateTimeScale
		{
			get { return m_DateTimeScale; }
		}

		public DimensionAxisScale DimensionScale
		{
			get { return m_DimensionScale; }
		}

		public ValueFormatting ValueFormatting
		{
			get { return m_ValueFormatting; }
		}

		public LineProperties MajorGridLine
		{
			get { return m_MajorGridLine; }
		}

		public LineProperties Border
		{
			get { return m_Border; }
		}

		public LineProperties OuterTickLine
		{
			get { return m_OuterTickLine; }
		}

		public LineProperties InnerTickLine
		{
			get { return m_InnerTickLine; }
		}

		public Interactivity Interactivity
		{
			get { return m_Interactivity; }
		}

		public float OuterTickLength
		{
			get { return m_OuterTickLength; }
			set { m_OuterTickLength = value; }
		}

		public float MinorTickLength
		{
			get { return m_MinorTickLength; }
			set { m_MinorTickLength = value; }
		}

		public bool StaggerTexts
		{
			get { return m_StaggerTexts; }
			set { m_StaggerTexts = value; }
		}

		public float StaggerOffset
		{
			get { return m_StaggerOffset; }
			set { m_StaggerOffset = value; }
		}

		public bool Visible
		{
			get { return m_Visible; }
			set { m_Visible = value; }
		}

		/// <summary>
		/// Whether the major grid lines of this axis are drawn on the given wall.
		/// </summary>
		public void SetMajorShowAtWall(ChartWallType wall, bool show)
		{
			m_MajorShowAtWall[(int)wall] = show;
		}

		internal bool GetMajorShowAtWall(ChartWallType wall)
		{
			return m_MajorShowAtWall[(int)wall];
		}
	}

	[Serializable]
	public class NumericAxisScale
	{
		bool	m_AutoMin = true;
		bool	m_AutoMax = true;
		double	m_Min;
		double	m_Max;
		int		m_MaxTickCount = 6;
		int		m_MinorTickCount;
		MajorTickModeNumeric m_MajorTickMode;

		public bool AutoMin
		{
			get { return m_AutoMin; }
			set { m_AutoMin = value; }
		}

		public bool AutoMax
		{
			get { return m_AutoMax; }
			set { m_AutoMax = value; }
		}

		/// <summary>
		/// Lower end of the axis when AutoMin is false.
		/// </summary>
		public double Min
		{
			get { return m_Min; }
			set { m_Min = value; }
		}

		/// <summary>
		/// Upper end of the axis when AutoMax is false.
		/// </summary>
		public double Max
		{
			get { return m_Max; }
			set { m_Max = value; }
		}

		public int MaxTickCount
		{
			get { return m_MaxTickCount; }
			set { m_MaxTickCount = value; }
		}

		public int MinorTickCount
		{
			get { return m_MinorTickCount; }
			set { m_MinorTickCount = value; }
		}

		public MajorTickModeNumeric MajorTickMode
		{
			get { return m_MajorTickMode; }
			set { m_MajorTickMode = value; }
		}
	}

	[Serializable]
	public class DateTimeAxisScale
	{
		bool	m_AutoMin = true;
		bool	m_AutoMax = true;
		int		m_MaxTickCount = 6;
		TimeSpan m_CustomStep;
		MajorTickModeDateTime m_MajorTickMode;

		public bool AutoMin
		{
			get { return m_AutoMin; }
			set { m_AutoMin = value; }
		}

		public bool AutoMax
		{
			get { return m_AutoMax; }
			set { m_AutoMax = value; }
		}

		public int MaxTickCount
		{
			get { return m_MaxTickCount; }
			set { m_MaxTickCount = value; }
		}

		public TimeSpan CustomStep
		{
			get { return m_CustomStep; }
			set { m_CustomStep = value; }
		}

		public MajorTickModeDateTime MajorTickMode
		{
			get { return m_MajorTickMode; }
			set { m_MajorTickMode = value; }
		}
	}

	[Serializable]
	public class DimensionAxisScale
	{
		bool m_AutoLabels = true;

		public bool AutoLabels
		{
			get { return m_AutoLabels; }
			set { m_AutoLabels = value; }
		}
	}

	/// <summary>
	/// CustomFormat, when set, is the .NET format string of the axis labels.
	/// </summary>
	[Serializable]
	public class ValueFormatting
	{
		ValueFormat	m_Format;
		string		m_CustomFormat = "";

		public ValueFormat Format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}

		public string CustomFormat
		{
			get { return m_CustomFormat; }
			set { m_CustomFormat = value; }
		}
	}
	#endregion

	#region HitTestResult
	/// <summary>
	/// Chart is null when the point is outside every plot area; DataPointIndex is -1 when no
	/// data point of a line series lies near the point.
	/// </summary>
	public class HitTestResult
	{
		Chart		m_Chart;
		int			m_ChartIndex = -1;
		SeriesBase	m_Series;
		int			m_DataPointIndex = -1;

		internal HitTestResult(Chart chart, int chartIndex, SeriesBase series, int dataPointIndex)
		{
			m_Chart = chart;
			m_ChartIndex = chartIndex;
			m_Series = series;
			m_DataPointIndex = dataPointIndex;
		}

		public Chart Chart
		{
			get { return m_Chart; }
		}

		public int ChartIndex
		{
			get { return m_ChartIndex; }
		}

		public SeriesBase Series
		{
			get { return m_Series; }
		}

		public int DataPointIndex
		{
			get { return m_DataPointIndex; }
		}
	}
	#endregion
}
