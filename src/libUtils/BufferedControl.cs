/*
 * Gives derived controls an off-screen bitmap to paint into: their OnPaint draws through
 * getGraphics, then copies the result to the screen with drawBufferOntoScreen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace libUtils
{
	/// <summary>
	/// Summary description for CBufferedControl.
	/// </summary>
	public class BufferedControl: Control{
		Bitmap		_backbmp = null;
		
		protected override void Dispose(bool disposing){
			unBuffer();
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// A resize drops the bitmap, so the next getGraphics builds one at the new size.
		/// </summary>
		protected override void OnResize(System.EventArgs e){
			unBuffer();
			base.OnResize (e);
		}

		
		/// <summary>
		/// Left empty so no background is erased before painting; OnPaint in derived controls fills
		/// the whole area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pe){
		}
		
		protected bool isBuffered(){
			return _backbmp != null;
		}
		
		protected void unBuffer(){
			if( _backbmp != null )
				_backbmp.Dispose();
			_backbmp = null;
		}
		
		protected Graphics getGraphics(Rectangle rClient){
			if( _backbmp == null )
				_backbmp = new Bitmap(rClient.Width, rClient.Height);
			return Graphics.FromImage(_backbmp);
		}
		
		protected void drawBufferOntoScreen(PaintEventArgs e){
			if( _backbmp != null )
				e.Graphics.DrawImage(_backbmp, 0, 0);
		}
	}
}
