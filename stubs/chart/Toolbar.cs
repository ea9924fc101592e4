// Stand-in for the chart library's toolbar parts that ChartToolbarControl builds on: a toolbar
// on the Windows Forms ToolStrip whose buttons raise ButtonClick and ButtonDropDown, popup menus
// for the drop-down buttons, the button ids and the list of buttons shown.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Xceed.Chart
{
	using Xceed.Chart.UIControls;

	/// <summary>
	/// Button ids; the value is the index of the button and of its image, Separator has neither.
	/// </summary>
	public enum ChartToolbarButtons
	{
		Load, Save, ImageExport, Print, ActiveChart, Wizard, ChartEditor, RotateLeft, RotateRight,
		ElevationUp, ElevationDown, ZoomIn, ZoomOut, ViewerRotationLeft, ViewerRotationRight,
		OffsetXLeft, OffsetXRight, OffsetYUp, OffsetYDown, IncreaseChartWidth, IncreaseChartHeight,
		IncreaseChartDepth, DecreaseChartWidth, DecreaseChartHeight, DecreaseChartDepth, Orthogonal,
		Perspective, View2D, PredefinedProjection, MouseDisabled, MouseTrackball, MouseZoom,
		MouseOffset, PredefinedLightScheme, ImageBorder, BackgroundFillEffect, RenderDevice,
		Separator
	}

	/// <summary>
	/// The buttons a ChartToolbarControl shows, in order; each change rebuilds the toolbar.
	/// </summary>
	public class ChartToolbarButtonsArray : CollectionBase
	{
		internal ChartToolbarControl m_Toolbar;

		public ChartToolbarButtonsArray(ChartToolbarControl toolbar)
		{
			m_Toolbar = toolbar;
		}

		public ChartToolbarButtons this[int index]
		{
			get { return (ChartToolbarButtons)List[index]; }
		}

		public int Add(ChartToolbarButtons button)
		{
			return List.Add(button);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			Update();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			Update();
		}

		protected override void OnClearComplete()
		{
			Update();
		}

		void Update()
		{
			if (m_Toolbar != null)
				m_Toolbar.UpdateButtonsFromConfig();
		}
	}

	public class ChartToolbarControlDesigner : ControlDesigner
	{
	}
}

namespace Xceed.Chart.UIControls
{
	public enum ToolBarButtonStyle { PushButton, Separator, DropDownButton }

	public class ToolBarButton : Component
	{
		int					m_ImageIndex = -1;
		ToolBarButtonStyle	m_Style;
		PopupWindow			m_ContextMenu;
		string				m_ToolTipText = "";
		bool				m_Pushed;
		internal ToolStripItem m_Item;

		public int ImageIndex
		{
			get { return m_ImageIndex; }
			set { m_ImageIndex = value; }
		}

		public ToolBarButtonStyle Style
		{
			get { return m_Style; }
			set { m_Style = value; }
		}

		/// <summary>
		/// The menu of a drop-down button.
		/// </summary>
		public PopupWindow ContextMenu
		{
			get { return m_ContextMenu; }
			set { m_ContextMenu = value; }
		}

		public string ToolTipText
		{
			get { return m_ToolTipText; }
			set { m_ToolTipText = value; }
		}

		public bool Pushed
		{
			get { return m_Pushed; }
			set
			{
				m_Pushed = value;
				ToolStripButton button = m_Item as ToolStripButton;
				if (button != null)
					button.Checked = value;
			}
		}
	}

	public class ToolBarButtonCollection : CollectionBase
	{
		ToolBar m_Owner;

		internal ToolBarButtonCollection(ToolBar owner)
		{
			m_Owner = owner;
		}

		public ToolBarButton this[int index]
		{
			get { return (ToolBarButton)List[index]; }
		}

		public int Add(ToolBarButton button)
		{
			return List.Add(button);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			m_Owner.UpdateItems();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			m_Owner.UpdateItems();
		}

		protected override void OnClearComplete()
		{
			m_Owner.UpdateItems();
		}
	}

	/// <summary>
	/// Shows its Buttons as ToolStrip items, each with its image from ImageList and its tooltip
	/// as text. A click raises ButtonClick and opening a drop-down raises ButtonDropDown, both
	/// with the button as sender.
	/// </summary>
	public class ToolBar : ToolStrip
	{
		ToolBarButtonCollection m_Buttons;

		public event EventHandler ButtonClick;
		public event EventHandler ButtonDropDown;

		public ToolBar()
		{
			m_Buttons = new ToolBarButtonCollection(this);
			GripStyle = ToolStripGripStyle.Hidden;
		}

		public ToolBarButtonCollection Buttons
		{
			get { return m_Buttons; }
		}

		internal void UpdateItems()
		{
			Items.Clear();
			foreach (ToolBarButton button in m_Buttons)
			{
				ToolBarButton current = button;
				ToolStripItem item;
				if (button.Style == ToolBarButtonStyle.Separator)
					item = new ToolStripSeparator();
				else if (button.Style == ToolBarButtonStyle.DropDownButton)
				{
					ToolStripSplitButton split = new ToolStripSplitButton();
					split.ButtonClick += delegate { OnButtonClick(current); };
					split.DropDownOpening += delegate
					{
						if (ButtonDropDown != null)
							ButtonDropDown(current, EventArgs.Empty);
						FillDropDown(split, current.ContextMenu);
					};
					FillDropDown(split, button.ContextMenu);
					item = split;
				}
				else
				{
					ToolStripButton push = new ToolStripButton();
					push.Checked = button.Pushed;
					push.Click += delegate { OnButtonClick(current); };
					item = push;
				}
				item.ImageIndex = button.ImageIndex;
				item.Text = button.ToolTipText;
				item.ToolTipText = button.ToolTipText;
				item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				button.m_Item = item;
				Items.Add(item);
			}
		}

		void OnButtonClick(ToolBarButton button)
		{
			if (ButtonClick != null)
				ButtonClick(button, EventArgs.Empty);
		}

		/// <summary>
		/// An empty menu gets a disabled blank item so that its arrow still opens.
		/// </summary>
		static void FillDropDown(ToolStripSplitButton split, PopupWindow popup)
		{
			split.DropDownItems.Clear();
			if (popup != null)
			{
				foreach (PopupItem item in popup.MenuItems)
				{
					PopupItem current = item;
					ToolStripMenuItem menuItem = new ToolStripMenuItem(item.Text);
					menuItem.Checked = item.Checked;
					menuItem.Click += delegate { popup.OnMenuItemClicked(current); };
					split.DropDownItems.Add(menuItem);
				}
			}
			if (split.DropDownItems.Count == 0)
				split.DropDownItems.Add(new ToolStripMenuItem(" ") { Enabled = false });
		}
	}

	/// <summary>
	/// A menu of items; MenuItemClicked has the clicked item as sender.
	/// </summary>
	public class PopupWindow : Component
	{
		PopupItemCollection m_MenuItems = new PopupItemCollection();

		public event EventHandler MenuItemClicked;

		public PopupItemCollection MenuItems
		{
			get { return m_MenuItems; }
		}

		internal void OnMenuItemClicked(PopupItem item)
		{
			if (MenuItemClicked != null)
				MenuItemClicked(item, EventArgs.Empty);
		}
	}

	public class PopupItem
	{
		string	m_Text = "";
		bool	m_Checked;

		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public bool Checked
		{
			get { return m_Checked; }
			set { m_Checked = value; }
		}
	}

	public class PopupItemCollection : CollectionBase
	{
		public PopupItem this[int index]
		{
			get { return (PopupItem)List[index]; }
		}

		public int Add(PopupItem item)
		{
			return List.Add(item);
		}

		public int IndexOf(PopupItem item)
		{
			return List.IndexOf(item);
		}
	}
}
