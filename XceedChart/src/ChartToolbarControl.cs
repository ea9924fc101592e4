/*
 * Builds a toolbar that drives a ChartControl. It creates one ToolBarButton per
 * ChartToolbarButtons value up front, then shows only the ids listed in the ButtonsConfig array,
 * in that order. A click or drop-down reaches ToolBar_ButtonClick or ToolBar_ButtonDropDown and is
 * passed to the overridable OnToolbarButtonClicked or OnToolbarButtonDropDown; a true result makes
 * the handler refresh the chart control. Most commands act on the chart selected by
 * Charts.ActiveChart, changing its view, margins or size by the step properties. Drop-down buttons
 * either cycle a stored index on a plain click or let a popup item pick one directly, and every
 * button lookup depends on each enum value matching its position in the predefined button list.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;

using Xceed.Chart.Core;
using Xceed.Chart.GraphicsCore;
using Xceed.Chart.UIControls;
using Xceed.Chart.Standard;

using ToolBar = Xceed.Chart.UIControls.ToolBar;
using ToolBarButton = Xceed.Chart.UIControls.ToolBarButton;
using ToolBarButtonStyle = Xceed.Chart.UIControls.ToolBarButtonStyle;

namespace Xceed.Chart
{
	using Chart = Xceed.Chart.Core.Chart;

	/// <summary>
	/// Toolbar control for a Chart object
	/// </summary>
	[Serializable()]
	[ToolboxItem(true)]
	[System.Drawing.ToolboxBitmap(typeof(ChartToolbarControl))]
	[Designer(typeof(ChartToolbarControlDesigner))]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class ChartToolbarControl:ToolBar
	{
		// Serialisation variables
		protected int							m_nBorderType;
		/// <summary>
		/// These cycle counters, with m_nBorderType above, hold the index last reached by clicking
		/// a drop-down button. Each wraps to 0 once it reaches its popup's item count. Picking a
		/// popup item does not update them, except the render device popup, which goes through
		/// SetRenderDevice.
		/// </summary>
		protected int							m_nActiveChart;
		protected int							m_nProjection;
		protected int							m_nLightScheme;
		protected int							m_nRenderDevice;
		/// <summary>
		/// Target of every command. While it is null, clicks and drop-downs return true at once and
		/// the handlers skip the refresh.
		/// </summary>
		protected ChartControl					m_ChartControl;					// The chart control that refresh toolbar events
		/// <summary>
		/// Ordered ids that UpdateButtonsFromConfig turns into the visible buttons; each Separator
		/// entry becomes a new separator button.
		/// </summary>
		protected ChartToolbarButtonsArray		m_ButtonConfig;					// toolbar buttons configuration

		// run-time variables
		protected ArrayList						m_arrPredefinedButtons;			// predefined ToolBarButtons
		/// <summary>
		/// Small image list filled from the embedded resource set in the constructor; each button's
		/// ImageIndex points into it.
		/// </summary>
		protected ImageList						m_ImageListS;

		// popup menus
		protected PopupWindow					m_ActiveChartMenu;
		/// <summary>
		/// Each popup is attached as ContextMenu to one drop-down button. Their items are fixed
		/// text added in the constructor, except the active chart popup, which
		/// UpdateActiveChartMenu rebuilds from the chart list on drop-down.
		/// </summary>
		protected PopupWindow					m_LightSchemeMenu;
		protected PopupWindow					m_ProjectionMenu;
		protected PopupWindow					m_BorderMenu;
		protected PopupWindow					m_RenderDeviceMenu;


		// step values used by the toolbar commands
		protected float							m_fElevationStep;
		/// <summary>
		/// Added to or subtracted from the active chart per click; m_fRotationStep serves both the
		/// Rotation and the ViewerRotation commands.
		/// </summary>
		protected float							m_fRotationStep;
		protected float							m_fZoomStep;
		protected float							m_fOffsetStep;
		protected float							m_fChartSizeStep;

		/// <summary>
		/// Sets the step defaults, the image list, the popups and one button per command. The
		/// popups must exist before the buttons that take them as ContextMenu. Nothing is added to
		/// Buttons here, so the visible set comes from assigning ButtonsConfig or calling
		/// ResetDefaults.
		/// </summary>
		public ChartToolbarControl()
		{
			// default values
			m_fElevationStep		= 10f;
			m_fRotationStep			= 10f;
			m_fZoomStep				= 5f;
			m_fOffsetStep			= 5f;
			m_fChartSizeStep		= 5f;

			// initialize the array of predefined buttons
			m_arrPredefinedButtons	= new ArrayList();

			// Create the button configuration array
			m_ButtonConfig			= new ChartToolbarButtonsArray(this);

			// Create the toolbar images
			m_ImageListS			= new ImageList();
			// Loads one small icon per ChartToolbarButtons field except Separator; the ImageIndex
			// values set below assume those images sit at the enum values' positions.
			CreateImageList(m_ImageListS, "Xceed.Chart.ImagesToolbar", false);
			base.ImageList			= m_ImageListS;

			// default values
			m_nActiveChart			= 0;
			m_nProjection			= 0;
			m_nLightScheme			= 0;
			m_nBorderType			= 0;
			m_nRenderDevice			= 0;

			// Create the popups
			m_ActiveChartMenu			= new PopupWindow();
			m_ProjectionMenu			= new PopupWindow();
			m_LightSchemeMenu			= new PopupWindow();
			m_BorderMenu				= new PopupWindow();
			m_RenderDeviceMenu			= new PopupWindow();

			// Setup the toolbar events
			m_ActiveChartMenu.MenuItemClicked		+= new EventHandler(ActiveChartMenuItemClicked);
			m_ProjectionMenu.MenuItemClicked		+= new EventHandler(ProjectionMenuItemClicked);
			m_LightSchemeMenu.MenuItemClicked		+= new EventHandler(LightSchemeMenuItemClicked);
			m_BorderMenu.MenuItemClicked			+= new EventHandler(ImageBorderMenuItemClicked);
			m_RenderDeviceMenu.MenuItemClicked		+= new EventHandler(RenderDeviceMenuItemClicked);

			// Setup the popups
			AddMenuItem(m_ProjectionMenu,	"Orthogonal");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Elevated");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Horizontal Left");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Horizontal Right");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Half");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Half Horizontal Left");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Half Horizontal Right");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Half Rotated");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Half Elevated");
			AddMenuItem(m_ProjectionMenu,	"Orthogonal Top");
			AddMenuItem(m_ProjectionMenu,	"Perspective");
			AddMenuItem(m_ProjectionMenu,	"Perspective Horizontal Left");
			AddMenuItem(m_ProjectionMenu,	"Perspective Horizontal Right");
			AddMenuItem(m_ProjectionMenu,	"Perspective Rotated");
			AddMenuItem(m_ProjectionMenu,	"Perspective Elevated");
			AddMenuItem(m_ProjectionMenu,	"Perspective Tilted");
			// Positions are cast to LightScheme, so these nine entries must follow that enum's
			// order.
			AddMenuItem(m_LightSchemeMenu,	"None");
			AddMenuItem(m_LightSchemeMenu,	"Soft Top Left");
			AddMenuItem(m_LightSchemeMenu,	"Soft Frontal");
			AddMenuItem(m_LightSchemeMenu,	"Soft Top Right");
			AddMenuItem(m_LightSchemeMenu,	"Shiny Top Left");
			AddMenuItem(m_LightSchemeMenu,	"Shiny Frontal");
			AddMenuItem(m_LightSchemeMenu,	"Shiny Top Right");
			AddMenuItem(m_LightSchemeMenu,	"Metallic Lustre");
			AddMenuItem(m_LightSchemeMenu,	"Northern Lights");
			// SetBackgroundFrame reads these seventeen entries. Position 0 clears the frame, 1 to
			// 5 select standard frames, and 6 to 16 select image frames at position minus 6.
			AddMenuItem(m_BorderMenu,		"None" );
			AddMenuItem(m_BorderMenu,		"Single Fixed");
			AddMenuItem(m_BorderMenu,		"Sunken");
			AddMenuItem(m_BorderMenu,		"Raised");
			AddMenuItem(m_BorderMenu,		"Sunken-Raised");
			AddMenuItem(m_BorderMenu,		"Raised-Sunken" );
			AddMenuItem(m_BorderMenu,		"Common (image frame)" );
			AddMenuItem(m_BorderMenu,		"Embed (image frame)" );
			AddMenuItem(m_BorderMenu,		"Emboss (image frame)" );
			AddMenuItem(m_BorderMenu,		"Rounded (image frame)" );
			AddMenuItem(m_BorderMenu,		"RoundedBorder (image frame)" );
			AddMenuItem(m_BorderMenu,		"Rectangular (image frame)" );
			AddMenuItem(m_BorderMenu,		"Thin (image frame)" );
			AddMenuItem(m_BorderMenu,		"Thick (image frame)" );
			AddMenuItem(m_BorderMenu,		"OuterRounded (image frame)" );
			AddMenuItem(m_BorderMenu,		"OpenLeft (image frame)" );
			AddMenuItem(m_BorderMenu,		"OpenRight (image frame)" );

			// Positions 0 to 3 match the cases in SetRenderDevice and the index computed by
			// UpdateRenderDeviceMenu: 0 for GDI+ or 2 for OpenGL, plus 1 for a window surface.
			AddMenuItem(m_RenderDeviceMenu,	"GDI+ Bitmap");
			AddMenuItem(m_RenderDeviceMenu,	"GDI+ Window");
			AddMenuItem(m_RenderDeviceMenu,	"OpenGL Bitmap");
			AddMenuItem(m_RenderDeviceMenu,	"OpenGL Window");

			ToolBarButton button;
			// Supplies localized properties for the buttons built with ApplyResources; the later
			// buttons set their tooltip text directly instead.
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartToolbarControl));


			// construct all predifined buttons
			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Load;
			resources.ApplyResources(button, "ChartToolbarButtons.Load");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Save;
			resources.ApplyResources(button, "ChartToolbarButtons.Save");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ImageExport;
			resources.ApplyResources(button, "ChartToolbarButtons.ImageExport");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Print;
			resources.ApplyResources(button, "ChartToolbarButtons.Print");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ActiveChart;
			resources.ApplyResources(button, "ChartToolbarButtons.ActiveChart");
			// A plain click on this button cycles the active chart. Its drop-down event goes to
			// OnToolbarButtonDropDown, which rebuilds this popup from the current chart list.
			button.Style            = ToolBarButtonStyle.DropDownButton;
			button.ContextMenu      = m_ActiveChartMenu;
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Wizard;
			resources.ApplyResources(button, "ChartToolbarButtons.Wizard");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ChartEditor;
			resources.ApplyResources(button, "ChartToolbarButtons.ChartEditor");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.RotateLeft;
			resources.ApplyResources(button, "ChartToolbarButtons.RotateLeft");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.RotateRight;
			resources.ApplyResources(button, "ChartToolbarButtons.RotateRight");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ElevationUp;
			resources.ApplyResources(button, "ChartToolbarButtons.ElevationUp");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ElevationDown;
			resources.ApplyResources(button, "ChartToolbarButtons.ElevationDown");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ZoomIn;
			resources.ApplyResources(button, "ChartToolbarButtons.ZoomIn");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ZoomOut;
			resources.ApplyResources(button, "ChartToolbarButtons.ZoomOut");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ViewerRotationLeft;
			resources.ApplyResources(button, "ChartToolbarButtons.ViewerRotationLeft");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ViewerRotationRight;
			resources.ApplyResources(button, "ChartToolbarButtons.ViewerRotationRight");
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.OffsetXLeft;
			// From here on, tooltips are plain strings rather than resource lookups.
			button.ToolTipText      = "OffsetX Left";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.OffsetXRight;
			button.ToolTipText      = "OffsetX Right";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.OffsetYUp;
			button.ToolTipText      = "OffsetY Up";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.OffsetYDown;
			button.ToolTipText      = "OffsetY Down";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.IncreaseChartWidth;
			button.ToolTipText      = "Increase Chart Width";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.IncreaseChartHeight;
			button.ToolTipText      = "Increase Chart Height";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.IncreaseChartDepth;
			button.ToolTipText      = "Increase Chart Depth";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.DecreaseChartWidth;
			button.ToolTipText      = "Decrease Chart Width";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.DecreaseChartHeight;
			button.ToolTipText      = "Decrease Chart Height";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.DecreaseChartDepth;
			button.ToolTipText      = "Decrease Chart Depth";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Orthogonal;
			button.ToolTipText      = "Orthogonal";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.Perspective;
			button.ToolTipText      = "Perspective";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.View2D;
			button.ToolTipText      = "View 2D";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.PredefinedProjection;
			button.ToolTipText      = "Apply Predefined Projection";
			button.Style            = ToolBarButtonStyle.DropDownButton;
			button.ContextMenu      = m_ProjectionMenu;
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			// OnToolbarButtonClicked toggles the four mouse buttons as a group and pushes exactly
			// one of them each time.
			button.ImageIndex       = (int)ChartToolbarButtons.MouseDisabled;
			button.ToolTipText      = "Mouse Disabled";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.MouseTrackball;
			button.ToolTipText      = "Mouse Trackball";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.MouseZoom;
			button.ToolTipText      = "Mouse Zoom";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.MouseOffset;
			button.ToolTipText      = "Mouse Offset";
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.PredefinedLightScheme;
			button.ToolTipText      = "Apply Predefined Light Scheme";
			button.Style            = ToolBarButtonStyle.DropDownButton;
			button.ContextMenu      = m_LightSchemeMenu;
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.ImageBorder;
			button.ToolTipText      = "Apply Predefined Border";
			button.Style            = ToolBarButtonStyle.DropDownButton;
			button.ContextMenu      = m_BorderMenu;
			m_arrPredefinedButtons.Add(button);

			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.BackgroundFillEffect;
			button.ToolTipText      = "Background Fill Effect";
			m_arrPredefinedButtons.Add(button);

			// Neither this button nor ImageExport is in the ResetDefaults layout, so they appear
			// only if a ButtonsConfig lists them.
			button                  = new ToolBarButton();
			button.ImageIndex       = (int)ChartToolbarButtons.RenderDevice;
			button.ToolTipText      = "OpenGL / GDI+";
			button.Style            = ToolBarButtonStyle.DropDownButton;
			button.ContextMenu      = m_RenderDeviceMenu;
			m_arrPredefinedButtons.Add(button);

			// Hook toolbar events
			ButtonClick				+= new EventHandler(ToolBar_ButtonClick);
			ButtonDropDown			+= new EventHandler(ToolBar_ButtonDropDown);
		}


		// Public properties
		[Description("Specifies the controlled chart object")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ChartControl ChartControl
		{
			get
			{
				return m_ChartControl;
			}
			set
			{
				// Only stores the reference. No refresh, button rebuild or menu update follows, so
				// the counters and pushed states keep their old values.
				m_ChartControl	= value;
			}

		}

		[Description("Specifies the controlled chart object")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ChartToolbarButtonsArray ButtonsConfig
		{
			get
			{
				return m_ButtonConfig;
			}
			set
			{
				// The back-reference is reset so the assigned array points at this toolbar, then
				// the visible buttons are rebuilt from it and the control is repainted.
				m_ButtonConfig			= value;
				m_ButtonConfig.m_Toolbar= this;
				UpdateButtonsFromConfig();
				Refresh();
			}

		}

		[Description("Step for the RatateLeft and RotateRight commands")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public float RotationStep
		{
			get
			{
				return m_fRotationStep;
			}
			set
			{
				// No range check is made. A negative step reverses both paired commands and zero
				// makes them do nothing; the same holds for the other step properties.
				m_fRotationStep			= value;
			}

		}

		[Description("Step for the ElevationUp and ElevationDown commands")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public float ElevationStep
		{
			get
			{
				return m_fElevationStep;
			}
			set
			{
				m_fElevationStep		= value;
			}

		}

		[Description("Step for the Offset commands")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public float OffsetStep
		{
			get
			{
				return m_fOffsetStep;
			}
			set
			{
				m_fOffsetStep		= value;
			}

		}

		[Description("Step for the Zoom commands")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public float ZoomStep
		{
			get
			{
				return m_fZoomStep;
			}
			set
			{
				m_fZoomStep			= value;
			}

		}
		
		[Description("Step for the Chart size commands (Increase and Decrease)")]
		[Category("Chart Toolbar Control")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public float ChartSizeStep
		{
			get
			{
				return m_fChartSizeStep;
			}
			set
			{
				// Applied to Width, Height and Depth alike, with no lower limit imposed here.
				m_fChartSizeStep= value;
			}

		}

		/// <summary>
		/// Replaces the configuration with a fixed layout of groups divided by separators, then
		/// rebuilds the visible buttons. Unlike the ButtonsConfig setter, it does not call Refresh.
		/// </summary>
		public void ResetDefaults()
		{
			// Fill the configuration with default values
			m_ButtonConfig.Clear();
			m_ButtonConfig.Add(ChartToolbarButtons.Load);
			m_ButtonConfig.Add(ChartToolbarButtons.Save);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.Print);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.ActiveChart);
			m_ButtonConfig.Add(ChartToolbarButtons.Wizard);
			m_ButtonConfig.Add(ChartToolbarButtons.ChartEditor);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.RotateLeft);
			m_ButtonConfig.Add(ChartToolbarButtons.RotateRight);
			m_ButtonConfig.Add(ChartToolbarButtons.ElevationUp);
			m_ButtonConfig.Add(ChartToolbarButtons.ElevationDown);
			m_ButtonConfig.Add(ChartToolbarButtons.ZoomIn);
			m_ButtonConfig.Add(ChartToolbarButtons.ZoomOut);
			m_ButtonConfig.Add(ChartToolbarButtons.ViewerRotationLeft);
			m_ButtonConfig.Add(ChartToolbarButtons.ViewerRotationRight);
			m_ButtonConfig.Add(ChartToolbarButtons.OffsetXLeft);
			m_ButtonConfig.Add(ChartToolbarButtons.OffsetXRight);
			m_ButtonConfig.Add(ChartToolbarButtons.OffsetYUp);
			m_ButtonConfig.Add(ChartToolbarButtons.OffsetYDown);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.IncreaseChartWidth);
			m_ButtonConfig.Add(ChartToolbarButtons.IncreaseChartHeight);
			m_ButtonConfig.Add(ChartToolbarButtons.IncreaseChartDepth);
			m_ButtonConfig.Add(ChartToolbarButtons.DecreaseChartWidth);
			m_ButtonConfig.Add(ChartToolbarButtons.DecreaseChartHeight);
			m_ButtonConfig.Add(ChartToolbarButtons.DecreaseChartDepth);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.Orthogonal);
			m_ButtonConfig.Add(ChartToolbarButtons.Perspective);
			m_ButtonConfig.Add(ChartToolbarButtons.View2D);
			m_ButtonConfig.Add(ChartToolbarButtons.PredefinedProjection);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.MouseTrackball);
			m_ButtonConfig.Add(ChartToolbarButtons.MouseZoom);
			m_ButtonConfig.Add(ChartToolbarButtons.MouseOffset);
			m_ButtonConfig.Add(ChartToolbarButtons.MouseDisabled);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.PredefinedLightScheme);
			m_ButtonConfig.Add(ChartToolbarButtons.Separator);
			m_ButtonConfig.Add(ChartToolbarButtons.ImageBorder);
			m_ButtonConfig.Add(ChartToolbarButtons.BackgroundFillEffect);
			UpdateButtonsFromConfig();
		}


		/// <summary>
		/// Compares the sender with each predefined button in turn and runs the first matching
		/// command. A true result tells ToolBar_ButtonClick to refresh the chart control. False is
		/// returned for a button this method does not handle and for RenderDevice, so overrides can
		/// tell handled from unhandled clicks.
		/// </summary>
		public virtual bool OnToolbarButtonClicked(ToolBarButton button, EventArgs e)
		{
			if(m_ChartControl == null)
				return true;

			if(button == GetButtonFromId(ChartToolbarButtons.Load))
			{
				OpenFileDialog fileDlg	= new OpenFileDialog();
				fileDlg.Filter			= "Xceed Chart Files (*.xcf)|*.xcf|All Files (*.*)|*.*";
				fileDlg.DefaultExt		= "ncf";
				// A cancelled dialog still returns true, so the chart is refreshed although
				// nothing was loaded; the Save branch behaves the same way.
				if(fileDlg.ShowDialog() == DialogResult.Cancel)
					return true;

				m_ChartControl.State.LoadFromFile(fileDlg.FileName);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.Save))
			{
				SaveFileDialog fileDlg	= new SaveFileDialog();
				fileDlg.Filter			= "Xceed Chart Files (*.xcf)|*.xcf|All Files (*.*)|*.*";
				fileDlg.DefaultExt		= "ncf";
				if(fileDlg.ShowDialog() == DialogResult.Cancel)
					return true;

				m_ChartControl.State.SaveToFile(fileDlg.FileName);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ImageExport))
		      m_ChartControl.ImageExport.ShowDialog();
			else if(button == GetButtonFromId(ChartToolbarButtons.Print))
			   m_ChartControl.PrintManager.ShowDialog();
			else if(button == GetButtonFromId(ChartToolbarButtons.ActiveChart))
			{
				// Only UpdateActiveChartMenu fills this popup, on drop-down, so before the first
				// drop-down it is empty and a click does nothing. Otherwise the toolbar's own
				// counter steps on: with 3 items and a counter of 2 it becomes 3, wraps to 0, and
				// chart 0 becomes active. The counter is not read back from Charts.ActiveChart.
				if(m_ActiveChartMenu.MenuItems.Count > 0)
				{
					++m_nActiveChart;
					if(m_nActiveChart >= m_ActiveChartMenu.MenuItems.Count)
						m_nActiveChart	= 0;

					m_ChartControl.Charts.ActiveChart	= m_nActiveChart;
				}
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.Wizard))
			   m_ChartControl.Wizard.ShowDialog();
			else if(button == GetButtonFromId(ChartToolbarButtons.ChartEditor))
			   m_ChartControl.ShowEditor();
			else if(button == GetButtonFromId(ChartToolbarButtons.RotateLeft))
			{
				// Each view command fetches the active chart, returns true without a change if
				// there is none, and applies one step. With the default step of 10, a Rotation of
				// 30 becomes 20.
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Rotation -= m_fRotationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.RotateRight))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Rotation += m_fRotationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ElevationUp))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// ElevationUp subtracts the step and ElevationDown adds it.
				chart.View.Elevation -= m_fElevationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ElevationDown))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Elevation += m_fElevationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ZoomIn))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// ZoomIn adds the step and ZoomOut subtracts it; no bounds are applied here.
				chart.View.Zoom += m_fZoomStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ZoomOut))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Zoom -= m_fZoomStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ViewerRotationLeft))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// Viewer rotation uses the same step as Rotation.
				chart.View.ViewerRotation -= m_fRotationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ViewerRotationRight))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.ViewerRotation += m_fRotationStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.OffsetXLeft) )
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// Margins returns a RectangleF struct value, so a new rectangle with only X or Y
				// shifted is built and assigned back, keeping Width and Height. With the default
				// step of 5, OffsetXLeft turns an X of 10 into 5.
				RectangleF margins		= chart.Margins;
				chart.Margins			= new RectangleF(margins.X - m_fOffsetStep, margins.Y, margins.Width, margins.Height);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.OffsetXRight))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				RectangleF margins		= chart.Margins;
				chart.Margins			= new RectangleF(margins.X + m_fOffsetStep, margins.Y, margins.Width, margins.Height);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.OffsetYUp) )
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				RectangleF margins		= chart.Margins;
				chart.Margins			= new RectangleF(margins.X, margins.Y - m_fOffsetStep, margins.Width, margins.Height);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.OffsetYDown))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				RectangleF margins		= chart.Margins;
				chart.Margins			= new RectangleF(margins.X, margins.Y + m_fOffsetStep, margins.Width, margins.Height);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.Orthogonal))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Projection	= ProjectionType.Orthogonal;
				// Besides switching the projection, this resets both depth factors to 0.25,
				// whereas the Perspective branch changes only the projection.
				chart.View.XDepth		= 0.25f;
				chart.View.YDepth		= 0.25f;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.Perspective))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.View.Projection	= ProjectionType.Perspective;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.View2D))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// Flattens the view with orthogonal projection, zero depth, zero elevation and
				// zero rotation; ViewerRotation is left unchanged.
				chart.View.Projection	= ProjectionType.Orthogonal;
				chart.View.XDepth		= 0;
				chart.View.YDepth		= 0;
				chart.View.Elevation	= 0;
				chart.View.Rotation		= 0;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.PredefinedProjection))
			{
				// The counter advances before use, so the first click after construction applies
				// position 1, not 0. It wraps after 16 items and still advances when there is no
				// active chart.
				++m_nProjection;
				if(m_nProjection >= m_ProjectionMenu.MenuItems.Count)
					m_nProjection		= 0;

				Chart chart		= GetActiveChart();
				if(chart != null)
					chart.View.SetPredefinedProjection((PredefinedProjection)m_nProjection);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.IncreaseChartDepth))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				// Size commands change Depth, Height or Width by the chart size step; with the
				// default 5, a width of 60 becomes 65 or 55.
				chart.Depth += m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.IncreaseChartHeight))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.Height += m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.IncreaseChartWidth))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.Width += m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.DecreaseChartDepth))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.Depth -= m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.DecreaseChartHeight))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.Height -= m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.DecreaseChartWidth))
			{
				Chart chart		= GetActiveChart();
				if(chart == null)
					return true;
				chart.Width -= m_fChartSizeStep;
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.MouseDisabled))
			{
				// Pushed states are set on all four mouse buttons so only the chosen one shows
				// pressed. The drag operations are then cleared, and the disabled mode adds none
				// back.
				GetButtonFromId(ChartToolbarButtons.MouseDisabled).Pushed		= true;
				GetButtonFromId(ChartToolbarButtons.MouseTrackball).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseOffset).Pushed			= false;
				GetButtonFromId(ChartToolbarButtons.MouseZoom).Pushed			= false;

				m_ChartControl.InteractivityOperations.Clear();
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.MouseTrackball))
			{
				GetButtonFromId(ChartToolbarButtons.MouseDisabled).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseTrackball).Pushed		= true;
				GetButtonFromId(ChartToolbarButtons.MouseOffset).Pushed			= false;
				GetButtonFromId(ChartToolbarButtons.MouseZoom).Pushed			= false;

				m_ChartControl.InteractivityOperations.Clear();
				// Each mouse mode leaves a single drag operation registered, replacing everything
				// that was there before, including operations added outside the toolbar.
				m_ChartControl.InteractivityOperations.Add(new TrackballDragOperation());
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.MouseZoom))
			{
				GetButtonFromId(ChartToolbarButtons.MouseDisabled).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseTrackball).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseOffset).Pushed			= false;
				GetButtonFromId(ChartToolbarButtons.MouseZoom).Pushed			= true;

				m_ChartControl.InteractivityOperations.Clear();
				m_ChartControl.InteractivityOperations.Add(new ZoomDragOperation());
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.MouseOffset))
			{
				GetButtonFromId(ChartToolbarButtons.MouseDisabled).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseTrackball).Pushed		= false;
				GetButtonFromId(ChartToolbarButtons.MouseOffset).Pushed			= true;
				GetButtonFromId(ChartToolbarButtons.MouseZoom).Pushed			= false;

				m_ChartControl.InteractivityOperations.Clear();
				m_ChartControl.InteractivityOperations.Add(new OffsetDragOperation());
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.PredefinedLightScheme) )
			{
				// Cycles like the projection branch: nine schemes, advanced before use, and
				// counted even when there is no active chart.
				++m_nLightScheme;
				if(m_nLightScheme >= m_LightSchemeMenu.MenuItems.Count)
					m_nLightScheme		= 0;

				Chart chart		= GetActiveChart();
				if(chart != null)
					chart.LightModel.SetPredefinedScheme((LightScheme)m_nLightScheme);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.ImageBorder) )
			{
				// Cycles through all seventeen border entries. SetBackgroundFrame applies the
				// index to the chart control's background, not to the active chart.
				++m_nBorderType;

				if(m_nBorderType >= m_BorderMenu.MenuItems.Count)
					m_nBorderType		= 0;

				SetBackgroundFrame(m_nBorderType);
			}
			else if(button == GetButtonFromId(ChartToolbarButtons.BackgroundFillEffect) )
				m_ChartControl.Background.FillEffect.ShowEditor();
			else if(button == GetButtonFromId(ChartToolbarButtons.RenderDevice) )
			{
				// The next index comes from m_nRenderDevice, which only SetRenderDevice changes,
				// so a device switched elsewhere is not seen here. Returning false makes
				// ToolBar_ButtonClick skip the refresh.
				int nNewIndex		= m_nRenderDevice + 1;
				if(nNewIndex >= m_RenderDeviceMenu.MenuItems.Count)
					nNewIndex		= 0;

				SetRenderDevice(	nNewIndex );
				return false;
			}
			else
				return false;

			return true;
		}


		/// <summary>
		/// Updates the two popups whose items depend on the chart control's current state when
		/// their drop-down fires. Other drop-down buttons have fixed items and return false. The
		/// true/false result means the same as in OnToolbarButtonClicked.
		/// </summary>
		public virtual bool OnToolbarButtonDropDown(ToolBarButton button, EventArgs e)
		{
			if(m_ChartControl == null)
				return true;

			if(button == GetButtonFromId(ChartToolbarButtons.ActiveChart))
				UpdateActiveChartMenu();
			else if(button == GetButtonFromId(ChartToolbarButtons.RenderDevice))
				UpdateRenderDeviceMenu();
			else
				return false;

			return true;
		}


		// Events from the toolbar
		private void ToolBar_ButtonClick(object sender, EventArgs e)
		{
			// Forward this event to the user
			if(!OnToolbarButtonClicked(sender as ToolBarButton, e))
				return;

			// Reached only when the click was reported as handled; this null check covers the true
			// result returned when no chart control is set.
			if(m_ChartControl != null)
				m_ChartControl.Refresh();
		}

		private void ToolBar_ButtonDropDown(object sender, EventArgs e)
		{
			// Forward this event to the user
			if(!OnToolbarButtonDropDown(sender as ToolBarButton, e))
				return;

			if(m_ChartControl != null)
				m_ChartControl.Refresh();
		}

		// use reflection to load the toolbar images
		protected void CreateImageList(	ImageList list,
										String resource,
										bool bLarge )
		{
			// Resource names are the size prefix plus the enum field name, so S and Load give
			// SLoad. Fields are taken in the order GetFields returns them. A missing or non-Icon
			// resource shows a message box and adds no image, and the loop goes on with the next
			// field.
			ResourceManager resources	= new System.Resources.ResourceManager(resource, GetType().Assembly);
			String prefix				= (bLarge)? "L" : "S";
			FieldInfo[] aicons			= typeof(ChartToolbarButtons).GetFields(BindingFlags.Public | BindingFlags.Static);

			foreach(FieldInfo fi in aicons)
			{
			  if(fi.Name == "Separator")
				continue;	//  skip separator buttons
			  try
			  {
				Object	o;
				o	= resources.GetObject(prefix + fi.Name);
				Icon	icon;
				icon = (Icon) o;
				list.Images.Add(icon);
			  }
			  catch(Exception)
			  {
				MessageBox.Show("Error loading toolbar image: " + prefix + fi.Name);
			  }
			}
		}

		/// <summary>
		/// Appends a plain text item; its position in the popup is the index the menu click
		/// handlers receive.
		/// </summary>
		protected void AddMenuItem(PopupWindow popup, String sItemText)
		{
			PopupItem item			= new PopupItem();
			item.Text				= sItemText;
			popup.MenuItems.Add(item);
		}

		/// <summary>
		/// Clears the visible buttons first, so a null configuration leaves no buttons. Each
		/// non-separator id maps to the shared predefined button, so an id listed twice adds the
		/// same instance twice. Every Separator gets a new button.
		/// </summary>
		internal void UpdateButtonsFromConfig()
		{
			Buttons.Clear();
			if(m_ButtonConfig == null)
				return;

			foreach(ChartToolbarButtons config in m_ButtonConfig)
			{
				ToolBarButton	button	= null;
				if(config == ChartToolbarButtons.Separator)
				{
					button				= new ToolBarButton();
					button.Style		= ToolBarButtonStyle.Separator;
					button.ToolTipText	= "";
				}
				else
				   button				= GetButtonFromId(config);

				Buttons.Add(button);
			}
		}

		/// <summary>
		/// Rebuilds the popup so its items and count match the current charts, and checks the item
		/// at Charts.ActiveChart. An out-of-range active index leaves every item unchecked.
		/// </summary>
		protected void UpdateActiveChartMenu()
		{
			if(m_ChartControl == null)
				return;

			m_ActiveChartMenu.MenuItems.Clear();
			for(int i = 0; i < m_ChartControl.Charts.Count; ++i)
			{
				PopupItem item		= new PopupItem();
				item.Text			= m_ChartControl.Charts[i].Name;
				m_ActiveChartMenu.MenuItems.Add(item);
				if(i == m_ChartControl.Charts.ActiveChart)
					item.Checked	= true;
			}
		}


		/// <summary>
		/// Derives the index from the current settings, not from m_nRenderDevice: any device other
		/// than GDIPlus counts as 2, and a RenderWindow surface adds 1. For example, OpenGL on a
		/// bitmap gives 2, so only "OpenGL Bitmap" is checked. m_nRenderDevice is not updated here.
		/// </summary>
		protected void UpdateRenderDeviceMenu()
		{
			if(m_ChartControl == null)
				return;

			RenderDevice renderDevice			= m_ChartControl.Settings.RenderDevice;
			TargetRenderSurface renderSurface	= m_ChartControl.Settings.RenderSurface;

			int nCurrentIndex	= (renderDevice == RenderDevice.GDIPlus)? 0 : 2;
			if(renderSurface == TargetRenderSurface.RenderWindow)
				++nCurrentIndex;

			for(int i = 0; i < m_RenderDeviceMenu.MenuItems.Count; ++i)
				m_RenderDeviceMenu.MenuItems[i].Checked	= (i == nCurrentIndex);
		}


		/// <summary>
		/// Needs a non-null chart control, and both callers check this first. Index 3 applies
		/// standard frame 3 and FrameType.Standard; index 8 applies image frame 2 and
		/// FrameType.Image. The predefined style is set before FrameType switches.
		/// </summary>
		protected void SetBackgroundFrame(int nIndex)
		{
			if(nIndex == 0)
				m_ChartControl.Background.FrameType			= FrameType.Empty;
			else if(nIndex < 6)
			{
				PredefinedStandardFrame frameStyle								= (PredefinedStandardFrame)(nIndex);
				m_ChartControl.Background.StandardFrame.SetPredefinedFrameStyle(frameStyle);
				m_ChartControl.Background.FrameType								= FrameType.Standard;
			}
			else
			{
				PredefinedImageFrame frameStyle									= (PredefinedImageFrame)(nIndex - 6);
				m_ChartControl.Background.ImageFrame.SetPredefinedFrameStyle(frameStyle);
				m_ChartControl.Background.FrameType								= FrameType.Image;
			}
		}

		/// <summary>
		/// Stores the index and writes the matching device and surface pair. An index outside 0 to
		/// 3 resets the stored index to 0 without touching the settings. Neither this method nor
		/// its callers refresh the chart.
		/// </summary>
		protected void SetRenderDevice(int nIndex)
		{
			if(m_ChartControl == null)
				return;

			m_nRenderDevice					= nIndex;
			switch(nIndex)
			{
			case 0:
				m_ChartControl.Settings.RenderDevice	= RenderDevice.GDIPlus;
				m_ChartControl.Settings.RenderSurface	= TargetRenderSurface.Bitmap;
				break;
			case 1:
				m_ChartControl.Settings.RenderDevice	= RenderDevice.GDIPlus;
				m_ChartControl.Settings.RenderSurface	= TargetRenderSurface.RenderWindow;
				break;
			case 2:
				m_ChartControl.Settings.RenderDevice	= RenderDevice.OpenGL;
				m_ChartControl.Settings.RenderSurface	= TargetRenderSurface.Bitmap;
				break;
			case 3:
				m_ChartControl.Settings.RenderDevice	= RenderDevice.OpenGL;
				m_ChartControl.Settings.RenderSurface	= TargetRenderSurface.RenderWindow;
				break;
			default:
				m_nRenderDevice					= 0;
				break;
			}
		}

		/// <summary>
		/// Uses the enum's integer value as the list index, so a value past the last predefined
		/// button throws. UpdateButtonsFromConfig handles Separator itself and does not look it up
		/// here.
		/// </summary>
		protected ToolBarButton GetButtonFromId(ChartToolbarButtons id)
		{
			return (ToolBarButton)m_arrPredefinedButtons[(int)id];
		}

		/// <summary>
		/// Returns null when there is no chart control, or when Charts.ActiveChart is negative or
		/// not below Charts.Count, e.g. -1. Callers treat null as nothing to do.
		/// </summary>
		protected Chart	GetActiveChart()
		{
			if(m_ChartControl == null)
				return null;

			if(	m_ChartControl.Charts.ActiveChart < 0 ||
				m_ChartControl.Charts.ActiveChart >= m_ChartControl.Charts.Count)
				return null;

			return m_ChartControl.Charts[m_ChartControl.Charts.ActiveChart];
		}

		// Menu Events
		private void ActiveChartMenuItemClicked(object sender, EventArgs e)
		{
			// IndexOf gives -1 when the sender is not in this popup. The chosen chart becomes
			// active, but m_nActiveChart keeps its old value and no refresh is made here.
			int nIndex				= m_ActiveChartMenu.MenuItems.IndexOf((PopupItem)sender);
			if(nIndex == -1)
				return;

			if(m_ChartControl == null)
				return;

			m_ChartControl.Charts.ActiveChart				= nIndex;
		}

		private void ProjectionMenuItemClicked(object sender, EventArgs e)
		{
			// The item position is cast to PredefinedProjection and the chart is refreshed.
			// m_nProjection is left as it was, so the next button click advances from the last
			// cycled value, not from this pick.
			int nIndex				= m_ProjectionMenu.MenuItems.IndexOf((PopupItem)sender);
			if(nIndex == -1)
				return;

			if(m_ChartControl == null)
				return;

			// Get the active chart
			Chart chart				= GetActiveChart();
			if(chart == null)
				return;

			chart.View.SetPredefinedProjection((PredefinedProjection)nIndex);
			m_ChartControl.Refresh();
		}

		private void LightSchemeMenuItemClicked(object sender, EventArgs e)
		{
			// Same path as the projection handler, casting the position to LightScheme;
			// m_nLightScheme is not updated.
			int nIndex				= m_LightSchemeMenu.MenuItems.IndexOf((PopupItem)sender);
			if(nIndex == -1)
				return;

			if(m_ChartControl == null)
				return;

			// Get the active chart
			Chart chart				= GetActiveChart();
			if(chart == null)
				return;

			chart.LightModel.SetPredefinedScheme((LightScheme)nIndex);
			m_ChartControl.Refresh();
		}

		private void ImageBorderMenuItemClicked(object sender, EventArgs e)
		{
			// Routes the pick through SetBackgroundFrame, which needs the null check above, then
			// refreshes; m_nBorderType is not updated.
			int nIndex				= m_BorderMenu.MenuItems.IndexOf((PopupItem)sender);
			if(nIndex == -1)
				return;

			if(m_ChartControl == null)
				return;

			SetBackgroundFrame(nIndex);
			m_ChartControl.Refresh();
		}

		private void RenderDeviceMenuItemClicked(object sender, EventArgs e)
		{
			// No chart control check is made here because SetRenderDevice does one, and no refresh
			// follows.
			int nIndex				= m_RenderDeviceMenu.MenuItems.IndexOf((PopupItem)sender);
			if(nIndex == -1)
				return;

			SetRenderDevice(nIndex);
		}

		/// <summary>
		/// Applies the localized resources stored under $this to the control between SuspendLayout
		/// and ResumeLayout(false), so no layout pass is forced at the end.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources	= new ComponentResourceManager(typeof(ChartToolbarControl));
			SuspendLayout();
			AccessibleDescription				= null;
			AccessibleName						= null;
			resources.ApplyResources(this, "$this");
			BackgroundImage						= null;
			Font								= null;
			ResumeLayout(false);
		}
	}
}
