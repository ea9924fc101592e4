// Stand-in for the chart library's standard part: labels, text, backplanes, fill effects,
// background, interactivity settings and the small editors. Style members store their value;
// text, backplanes and fills are drawn plainly with GDI+.
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Xceed.Chart.Standard
{
	using Xceed.Chart.Core;
	using Xceed.Chart.Graphics2D;
	using Xceed.Chart.GraphicsCore;

	public enum HorzAlign { Near, Center }
	public enum VertAlign { Near, Center, Bottom }
	public enum ShadowType { None, LowerRight }
	public enum BackplaneStyle { Rectangular, Horizontal }
	public enum GradientStyle { Horizontal }
	public enum GradientVariant { None, ToBottom }
	public enum CursorType { Arrow, Wait }
	public enum SeriesTooltipMode { No, Yes }
	public enum FrameType { Empty, Standard, Image }

	/// <summary>
	/// Values 1 to 5 follow the toolbar's border menu.
	/// </summary>
	public enum PredefinedStandardFrame { None, SingleFixed, Sunken, Raised, SunkenRaised, RaisedSunken }

	/// <summary>
	/// The order follows the image frame entries of the toolbar's border menu.
	/// </summary>
	public enum PredefinedImageFrame
	{
		Common, Embed, Emboss, Rounded, RoundedBorder, Rectangular, Thin, Thick, OuterRounded,
		OpenLeft, OpenRight
	}

	#region ChartLabel
	/// <summary>
	/// A text placed at HorizontalMargin, VerticalMargin (percent of the control); the text
	/// properties' alignment says which side of the text sits at that point.
	/// </summary>
	[Serializable]
	public class ChartLabel
	{
		string			m_Text = "";
		TextProperties	m_TextProps = new TextProperties();
		float			m_HorizontalMargin = 50f;
		float			m_VerticalMargin = 2f;

		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public TextProperties TextProps
		{
			get { return m_TextProps; }
		}

		public float HorizontalMargin
		{
			get { return m_HorizontalMargin; }
			set { m_HorizontalMargin = value; }
		}

		public float VerticalMargin
		{
			get { return m_VerticalMargin; }
			set { m_VerticalMargin = value; }
		}

		/// <summary>
		/// Centred at the top of the control.
		/// </summary>
		public void InitAsHeader()
		{
			m_HorizontalMargin = 50f;
			m_VerticalMargin = 2f;
			m_TextProps.HorzAlign = HorzAlign.Center;
			m_TextProps.VertAlign = VertAlign.Near;
		}

		/// <summary>
		/// Centred at the bottom of the control.
		/// </summary>
		public void InitAsFooter()
		{
			m_HorizontalMargin = 50f;
			m_VerticalMargin = 98f;
			m_TextProps.HorzAlign = HorzAlign.Center;
			m_TextProps.VertAlign = VertAlign.Bottom;
		}

		public void Render2D(GraphicsDeviceBase device)
		{
			Rectangle bounds = device.Bounds;
			PointF anchor = new PointF(bounds.X + bounds.Width * m_HorizontalMargin / 100f, bounds.Y + bounds.Height * m_VerticalMargin / 100f);
			ChartPainter.DrawText(device.Graphics, m_Text, m_TextProps, anchor, m_TextProps.HorzAlign, m_TextProps.VertAlign);
		}

		public void Render(GraphicsDeviceBase device)
		{
			Render2D(device);
		}
	}

	public class ChartLabelCollectionEditor : CollectionEditor
	{
		public ChartLabelCollectionEditor() : base(typeof(ChartLabelCollection))
		{
		}

		protected override Type CreateCollectionItemType()
		{
			return typeof(ChartLabel);
		}
	}
	#endregion

	#region Text and backplane
	/// <summary>
	/// Orientation is the text's angle in degrees, counter-clockwise.
	/// </summary>
	[Serializable]
	public class TextProperties
	{
		Font		m_Font = new Font("Arial", 10f);
		HorzAlign	m_HorzAlign = HorzAlign.Center;
		VertAlign	m_VertAlign = VertAlign.Center;
		float		m_Orientation;
		Backplane	m_Backplane = new Backplane();
		Shadow		m_Shadow = new Shadow();

		public Font Font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public HorzAlign HorzAlign
		{
			get { return m_HorzAlign; }
			set { m_HorzAlign = value; }
		}

		public VertAlign VertAlign
		{
			get { return m_VertAlign; }
			set { m_VertAlign = value; }
		}

		public float Orientation
		{
			get { return m_Orientation; }
			set { m_Orientation = value; }
		}

		public Backplane Backplane
		{
			get { return m_Backplane; }
		}

		public Shadow Shadow
		{
			get { return m_Shadow; }
		}
	}

	/// <summary>
	/// The filled box behind a text or legend, Inflate larger than the text on each side.
	/// </summary>
	[Serializable]
	public class Backplane
	{
		bool			m_Visible = true;
		BackplaneStyle	m_Style;
		Shadow			m_Shadow = new Shadow();
		FillEffect		m_FillEffect = new FillEffect();
		SizeF			m_Inflate = new SizeF(2f, 2f);

		public bool Visible
		{
			get { return m_Visible; }
			set { m_Visible = value; }
		}

		public BackplaneStyle Style
		{
			get { return m_Style; }
			set { m_Style = value; }
		}

		public Shadow Shadow
		{
			get { return m_Shadow; }
		}

		public FillEffect FillEffect
		{
			get { return m_FillEffect; }
		}

		public SizeF Inflate
		{
			get { return m_Inflate; }
			set { m_Inflate = value; }
		}
	}

	[Serializable]
	public class Shadow
	{
		ShadowType m_Type;

		public ShadowType Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}
	}

	[Serializable]
	public class LineProperties
	{
		Color		m_Color;
		int			m_Width;
		LinePattern	m_Pattern;

		public LineProperties(Color color, int width)
		{
			m_Color = color;
			m_Width = width;
		}

		public Color Color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public int Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public LinePattern Pattern
		{
			get { return m_Pattern; }
			set { m_Pattern = value; }
		}
	}
	#endregion

	#region FillEffect
	/// <summary>
	/// A solid colour or a two colour gradient, with a transparency in percent.
	/// </summary>
	[Serializable]
	[Editor(typeof(FillEffectTypeEditor), typeof(UITypeEditor))]
	public class FillEffect
	{
		bool			m_Gradient;
		Color			m_BeginColor = Color.White;
		Color			m_EndColor = Color.White;
		GradientStyle	m_GradientStyle;
		GradientVariant	m_GradientVariant;
		int				m_Transparency;

		public Color BeginColor
		{
			get { return m_BeginColor; }
			set { m_BeginColor = value; }
		}

		public Color EndColor
		{
			get { return m_EndColor; }
			set { m_EndColor = value; }
		}

		public int Transparency
		{
			get { return m_Transparency; }
			set { m_Transparency = value; }
		}

		public void SetSolidColor(Color color)
		{
			m_Gradient = false;
			m_BeginColor = m_EndColor = color;
		}

		public void SetGradient(GradientStyle style, GradientVariant variant, Color beginColor, Color endColor)
		{
			m_Gradient = true;
			m_GradientStyle = style;
			m_GradientVariant = variant;
			m_BeginColor = beginColor;
			m_EndColor = endColor;
		}

		public void SetTransparencyPercent(int percent)
		{
			m_Transparency = percent;
		}

		public Bitmap CreatePreviewBitmap(Size size)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = CreateBrush(new RectangleF(0, 0, bitmap.Width, bitmap.Height)))
			{
				g.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
			}
			return bitmap;
		}

		/// <summary>
		/// Edits this fill effect in the FillEffectDialog; OK copies the edited values back.
		/// </summary>
		public void ShowEditor()
		{
			FillEffect edited = this;
			using (FillEffectDialog dialog = new FillEffectDialog(ref edited))
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					FillEffect result = dialog.FillEffect;
					m_Gradient = result.m_Gradient;
					m_BeginColor = result.m_BeginColor;
					m_EndColor = result.m_EndColor;
					m_Transparency = result.m_Transparency;
				}
			}
		}

		internal FillEffect Clone()
		{
			return (FillEffect)MemberwiseClone();
		}

		internal Brush CreateBrush(RectangleF rect)
		{
			int alpha = 255 * (100 - Math.Max(0, Math.Min(100, m_Transparency))) / 100;
			Color begin = Color.FromArgb(alpha * m_BeginColor.A / 255, m_BeginColor);
			if (!m_Gradient || rect.Width < 1 || rect.Height < 1)
				return new SolidBrush(begin);
			Color end = Color.FromArgb(alpha * m_EndColor.A / 255, m_EndColor);
			return new LinearGradientBrush(rect, begin, end, LinearGradientMode.Vertical);
		}
	}

	/// <summary>
	/// Edits a copy of a fill effect in a property grid.
	/// </summary>
	internal class FillEffectDialog : PropertiesDialog
	{
		FillEffect m_FillEffect;

		public FillEffectDialog(ref FillEffect fillEffect) : this(fillEffect.Clone())
		{
		}

		FillEffectDialog(FillEffect copy) : base(copy, "Fill Effect")
		{
			m_FillEffect = copy;
		}

		public FillEffect FillEffect
		{
			get { return m_FillEffect; }
		}
	}

	/// <summary>
	/// A property grid over one object with OK and Cancel.
	/// </summary>
	internal class PropertiesDialog : Form
	{
		public PropertiesDialog(object selected, string title)
		{
			PropertyGrid grid = new PropertyGrid();
			Button ok = new Button();
			Button cancel = new Button();
			FlowLayoutPanel buttons = new FlowLayoutPanel();

			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = selected;
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Height = 34;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);

			Text = title;
			ClientSize = new Size(320, 360);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(grid);
			Controls.Add(buttons);
		}
	}
	#endregion

	#region Background
	[Serializable]
	public class Background
	{
		FillEffect		m_FillEffect = new FillEffect();
		FrameType		m_FrameType;
		StandardFrame	m_StandardFrame = new StandardFrame();
		ImageFrame		m_ImageFrame = new ImageFrame();

		public FillEffect FillEffect
		{
			get { return m_FillEffect; }
		}

		public FrameType FrameType
		{
			get { return m_FrameType; }
			set { m_FrameType = value; }
		}

		public StandardFrame StandardFrame
		{
			get { return m_StandardFrame; }
		}

		public ImageFrame ImageFrame
		{
			get { return m_ImageFrame; }
		}
	}

	[Serializable]
	public class StandardFrame
	{
		PredefinedStandardFrame m_Style;

		public void SetPredefinedFrameStyle(PredefinedStandardFrame style)
		{
			m_Style = style;
		}
	}

	[Serializable]
	public class ImageFrame
	{
		PredefinedImageFrame m_Style;

		public void SetPredefinedFrameStyle(PredefinedImageFrame style)
		{
			m_Style = style;
		}
	}

	[Serializable]
	public class WatermarkCollection : CollectionBase
	{
	}
	#endregion

	#region Interactivity
	/// <summary>
	/// What the mouse shows over a chart element: a tooltip, a cursor; for a series the tooltip
	/// is TooltipFormat when TooltipMode is Yes.
	/// </summary>
	[Serializable]
	public class Interactivity
	{
		string				m_Tooltip = "";
		CursorType			m_CursorType;
		SeriesTooltipMode	m_TooltipMode;
		string				m_TooltipFormat = "";

		public string Tooltip
		{
			get { return m_Tooltip; }
			set { m_Tooltip = value; }
		}

		public CursorType CursorType
		{
			get { return m_CursorType; }
			set { m_CursorType = value; }
		}

		public SeriesTooltipMode TooltipMode
		{
			get { return m_TooltipMode; }
			set { m_TooltipMode = value; }
		}

		public string TooltipFormat
		{
			get { return m_TooltipFormat; }
			set { m_TooltipFormat = value; }
		}
	}
	#endregion
}
