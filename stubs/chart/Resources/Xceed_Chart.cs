// Stand-in for the chart library's string resources that PrintManagerDialog reads.
namespace Xceed.Chart.Resources
{
	using System.Globalization;
	using System.Resources;

	internal class Xceed_Chart
	{
		static ResourceManager s_ResourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_ResourceManager == null)
					s_ResourceManager = new ResourceManager("Xceed.Chart.Resources.Xceed_Chart", typeof(Xceed_Chart).Assembly);
				return s_ResourceManager;
			}
		}

		internal static CultureInfo Culture { get; set; }

		internal static string PaperOrientationCombo_Portrait
		{
			get { return ResourceManager.GetString("PaperOrientationCombo_Portrait", Culture); }
		}

		internal static string PaperOrientationCombo_Landscape
		{
			get { return ResourceManager.GetString("PaperOrientationCombo_Landscape", Culture); }
		}

		internal static string PaperOrientationCombo_NoPrintersInstalled
		{
			get { return ResourceManager.GetString("PaperOrientationCombo_NoPrintersInstalled", Culture); }
		}
	}
}
