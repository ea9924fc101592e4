/*
 * Holds a chart's text labels as an indexable list, offers shortcuts that create header or footer
 * labels, and passes each render call on to every label in list order.
 */
using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;

using Xceed.Chart.Utilities;
using Xceed.Chart.Graphics2D;
using Xceed.Chart.GraphicsCore;
using System.ComponentModel;
using Xceed.Chart.Standard;

namespace Xceed.Chart.Standard
{
	#region ChartLabelCollection
	[Serializable]
	[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[Editor( typeof( ChartLabelCollectionEditor ), typeof( UITypeEditor ) )]
	public class ChartLabelCollection : RebindableArrayList
	{
		public ChartLabelCollection() : base( typeof( ChartLabel ) )
		{
		}

		/// <summary>
		/// The text is set before InitAsHeader runs; the label is then appended and returned so the
		/// caller can keep adjusting it.
		/// </summary>
		public ChartLabel AddHeader( string Text )
		{
			ChartLabel label = new ChartLabel();
			label.Text = Text;
			label.InitAsHeader();
			this.Add( label );
			return label;
		}
		/// <summary>
		/// Follows the same steps as AddHeader, but calls InitAsFooter.
		/// </summary>
		public ChartLabel AddFooter( string Text )
		{
			ChartLabel label = new ChartLabel();
			label.Text = Text;
			label.InitAsFooter();
			this.Add( label );
			return label;
		}

		public new ChartLabel this[ int index ]
		{
			get
			{
				// Throws InvalidCastException if the stored item is not a ChartLabel.
				return (ChartLabel)base[index];
			}
			set
			{
				base[ index ] = value;
			}
		}

		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public void Render2D( GraphicsDeviceBase device )
		{
			// Labels are drawn in list order, starting at index 0.
			foreach (ChartLabel label in this)
				label.Render2D( device );
		}
		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public void Render(GraphicsDeviceBase device)
		{
			// Uses the same order as Render2D, but calls each label's Render.
			foreach (ChartLabel label in this)
				label.Render(device);
		}
	}
	#endregion
}
