using System.Collections.Specialized;

namespace MMIPlugin
{
	/// <summary>
	/// Container for an item to be shown in a plotter.
	/// </summary>
	internal class PlotItem
	{
		/// <summary>
		/// Are the values shown as selected.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return m_selected;
			}
			set
			{
				m_selected = value;
			}
		}

		/// <summary>
		/// Item properties.
		/// </summary>
		public StringDictionary Properties
		{
			get
			{
				return m_Properties;
			}
			set
			{
				m_Properties = value;
			}
		}

		/// <summary>
		/// Keys are stored lowercased, so property lookups ignore case.
		/// </summary>
		private StringDictionary m_Properties = new StringDictionary();
		/// <summary>
		/// New items start selected.
		/// </summary>
		private bool m_selected = true;
	}
}
