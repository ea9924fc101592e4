/*
 * Provides a design-time editor for FillEffect values. It draws a preview bitmap of the fill in
 * the value cell and opens a modal FillEffectDialog for editing, returning either the unchanged
 * input or the dialog's result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Xceed.Chart.Standard
{
  internal class FillEffectTypeEditor : UITypeEditor
  {
    public FillEffectTypeEditor()
    {
    }

    public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
    {
      return UITypeEditorEditStyle.Modal;
    }

    public override bool GetPaintValueSupported( ITypeDescriptorContext context )
    {
      return true;
    }

    public override void PaintValue( PaintValueEventArgs e )
    {
      FillEffect spe = e.Value as FillEffect;
      // Null or non-FillEffect values get the base painting instead of a preview.
      if( spe == null )
      {
        base.PaintValue( e );
        return;
      }

      Bitmap bitmap = spe.CreatePreviewBitmap( e.Bounds.Size );
      try
      {
        e.Graphics.DrawImage( bitmap, e.Bounds );
      }
      finally
      {
        if( bitmap != null )
        {
          bitmap.Dispose();
        }
      }
    }

    public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object inObj )
    {
      FillEffect dash = ( FillEffect )inObj;

      FillEffectDialog f = new FillEffectDialog( ref dash );

      f.StartPosition = FormStartPosition.CenterParent;
      // Cancel hands back the original object, so the property keeps its value.
      if( f.ShowDialog() == DialogResult.Cancel )
      {
        return inObj;
      }

      return f.FillEffect;
    }
  }
}
