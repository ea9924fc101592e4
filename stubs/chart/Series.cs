// Stand-in for the chart library's series and legends: values are kept as the code sets them,
// the chart control draws line series from them; members that only style store their value.
using System;
using System.Collections;
using System.Drawing;

namespace Xceed.Chart.Core
{
	using Xceed.Chart.Standard;

	public enum SeriesType { Line }
	public enum MultiLineMode { None }
	public enum DataLabelsMode { None, ValueY }
	public enum EmptyDataPointsAppearanceMode { None, Show }
	public enum PointStyle { Star4 }
	public enum SeriesLegendMode { None, SeriesName }
	public enum LegendMode { MultiColumn }
	public enum LegendExpandMode { Row, Column }
	public enum LegendMarkShape { Rectangle, Ellipse }

	#region Series
	[Serializable]
	public abstract class SeriesBase
	{
		string			m_Name = "";
		DataSeries		m_Values = new DataSeries();
		DataLabels		m_DataLabels = new DataLabels();
		SeriesLegend	m_Legend = new SeriesLegend();
		Interactivity	m_Interactivity = new Interactivity();

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// The Y values; DBNull marks an empty data point.
		/// </summary>
		public DataSeries Values
		{
			get { return m_Values; }
		}

		public DataLabels DataLabels
		{
			get { return m_DataLabels; }
		}

		public SeriesLegend Legend
		{
			get { return m_Legend; }
		}

		public Interactivity Interactivity
		{
			get { return m_Interactivity; }
		}
	}

	/// <summary>
	/// Drawn as lines between neighbouring data points; an empty point breaks the line.
	/// </summary>
	[Serializable]
	public class LineSeries : SeriesBase
	{
		DataSeries		m_XValues = new DataSeries();
		bool			m_UseXValues;
		LineProperties	m_LineBorder = new LineProperties(Color.Black, 1);
		FillEffect		m_LineFillEffect = new FillEffect();
		MultiLineMode	m_MultiLineMode;
		Markers			m_Markers = new Markers();
		EmptyDataPointsAppearance m_EmptyDataPointsAppearance = new EmptyDataPointsAppearance();

		public DataSeries XValues
		{
			get { return m_XValues; }
		}

		/// <summary>
		/// When false the index of a value is its X position.
		/// </summary>
		public bool UseXValues
		{
			get { return m_UseXValues; }
			set { m_UseXValues = value; }
		}

		public LineProperties LineBorder
		{
			get { return m_LineBorder; }
		}

		public FillEffect LineFillEffect
		{
			get { return m_LineFillEffect; }
		}

		public MultiLineMode MultiLineMode
		{
			get { return m_MultiLineMode; }
			set { m_MultiLineMode = value; }
		}

		public Markers Markers
		{
			get { return m_Markers; }
		}

		public EmptyDataPointsAppearance EmptyDataPointsAppearance
		{
			get { return m_EmptyDataPointsAppearance; }
		}

		public void AddXY(double y, double x)
		{
			Values.Add(y);
			m_XValues.Add(x);
		}
	}

	[Serializable]
	public class DataSeries : ArrayList
	{
		public object GetValueForIndex(int index)
		{
			return this[index];
		}
	}

	[Serializable]
	public class SeriesCollection : CollectionBase
	{
		public SeriesBase this[int index]
		{
			get { return (SeriesBase)List[index]; }
		}

		public SeriesBase Add(SeriesType type)
		{
			SeriesBase series = new LineSeries();
			List.Add(series);
			return series;
		}
	}

	/// <summary>
	/// Value labels are drawn at the data points whose index is in Subset; Format, when set, is
	/// the label's text.
	/// </summary>
	[Serializable]
	public class DataLabels
	{
		DataLabelsMode	m_Mode;
		Subset			m_Subset = new Subset();
		string			m_Format = "";
		float			m_ArrowLength;
		LineProperties	m_ArrowLine = new LineProperties(Color.Black, 1);
		TextProperties	m_Text = new TextProperties();
		VertAlign		m_VertAlign = VertAlign.Bottom;

		public DataLabelsMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}

		public Subset Subset
		{
			get { return m_Subset; }
		}

		public string Format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}

		public float ArrowLength
		{
			get { return m_ArrowLength; }
			set { m_ArrowLength = value; }
		}

		public LineProperties ArrowLine
		{
			get { return m_ArrowLine; }
		}

		public TextProperties Text
		{
			get { return m_Text; }
		}

		public VertAlign VertAlign
		{
			get { return m_VertAlign; }
			set { m_VertAlign = value; }
		}
	}

	[Serializable]
	public class Subset
	{
		ArrayList m_Indices = new ArrayList();

		public void Clear()
		{
			m_Indices.Clear();
		}

		public void AddIndex(int index)
		{
			m_Indices.Add(index);
		}

		internal ICollection Indices
		{
			get { return m_Indices; }
		}
	}

	[Serializable]
	public class Markers
	{
		bool			m_Visible;
		LineProperties	m_Border = new LineProperties(Color.Black, 1);
		PointStyle		m_Style;
		float			m_Width = 2f;
		float			m_Height = 2f;
		bool			m_AutoDepth;

		public bool Visible
		{
			get { return m_Visible; }
			set { m_Visible = value; }
		}

		public LineProperties Border
		{
			get { return m_Border; }
		}

		public PointStyle Style
		{
			get { return m_Style; }
			set { m_Style = value; }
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

		public bool AutoDepth
		{
			get { return m_AutoDepth; }
			set { m_AutoDepth = value; }
		}
	}

	[Serializable]
	public class SeriesLegend
	{
		SeriesLegendMode m_Mode;

		public SeriesLegendMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}
	}

	[Serializable]
	public class EmptyDataPointsAppearance
	{
		EmptyDataPointsAppearanceMode m_Mode;

		public EmptyDataPointsAppearanceMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}
	}
	#endregion

	#region Legend
	/// <summary>
	/// Drawn at the right edge of the control with its items in RowCount rows.
	/// </summary>
	[Serializable]
	public class Legend
	{
		LegendData	m_Data = new LegendData();
		LegendMode	m_Mode;
		float		m_VerticalMargin;
		Backplane	m_Backplane = new Backplane();
		VertAlign	m_VertAlign = VertAlign.Near;

		public LegendData Data
		{
			get { return m_Data; }
		}

		public LegendMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}

		public float VerticalMargin
		{
			get { return m_VerticalMargin; }
			set { m_VerticalMargin = value; }
		}

		public Backplane Backplane
		{
			get { return m_Backplane; }
		}

		public VertAlign VertAlign
		{
			get { return m_VertAlign; }
			set { m_VertAlign = value; }
		}
	}

	[Serializable]
	public class LegendData
	{
		LegendExpandMode	m_ExpandMode;
		int					m_RowCount;
		int					m_MarkSize = 8;
		TextProperties		m_TextProps = new TextProperties();
		LegendDataItemCollection m_Items = new LegendDataItemCollection();

		/// <summary>
		/// Column fills the rows of one column before the next, Row fills a row first.
		/// </summary>
		public LegendExpandMode ExpandMode
		{
			get { return m_ExpandMode; }
			set { m_ExpandMode = value; }
		}

		/// <summary>
		/// Number of rows; 0 puts all items in one column.
		/// </summary>
		public int RowCount
		{
			get { return m_RowCount; }
			set { m_RowCount = value; }
		}

		public int MarkSize
		{
			get { return m_MarkSize; }
			set { m_MarkSize = value; }
		}

		public TextProperties TextProps
		{
			get { return m_TextProps; }
		}

		public LegendDataItemCollection Items
		{
			get { return m_Items; }
		}
	}

	[Serializable]
	public class LegendDataItem
	{
		string			m_Text = "";
		LegendMarkShape	m_MarkShape;
		FillEffect		m_MarkFillEffect = new FillEffect();
		Interactivity	m_Interactivity = new Interactivity();

		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public LegendMarkShape MarkShape
		{
			get { return m_MarkShape; }
			set { m_MarkShape = value; }
		}

		public FillEffect MarkFillEffect
		{
			get { return m_MarkFillEffect; }
		}

		public Interactivity Interactivity
		{
			get { return m_Interactivity; }
		}
	}

	[Serializable]
	public class LegendDataItemCollection : CollectionBase
	{
		public LegendDataItem this[int index]
		{
			get { return (LegendDataItem)List[index]; }
		}

		public int Add(LegendDataItem item)
		{
			return List.Add(item);
		}
	}

	/// <summary>
	/// Holds one legend from the start.
	/// </summary>
	[Serializable]
	public class LegendCollection : CollectionBase
	{
		public LegendCollection()
		{
			List.Add(new Legend());
		}

		public Legend this[int index]
		{
			get { return (Legend)List[index]; }
		}
	}
	#endregion
}
