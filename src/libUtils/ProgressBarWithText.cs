/*
 * Draws the visual-style progress bar track with the control's text centred over it, painting into
 * the bitmap from BufferedControl.
 */
using System.Drawing;
using System.Runtime;
using System.Windows.Forms;

namespace libUtils
{
	/// <summary>
	/// Summary description for ProgressBarWithText.
	/// </summary>
	public class ProgressBarWithText : BufferedControl
	{
		ContentAlignment	_align	= ContentAlignment.TopLeft;
	
		public ProgressBarWithText(){}
		 
		public override string Text {
			get { return base.Text; }
			set { base.Text = value; Invalidate(); }
		}
		
		public ContentAlignment TextAlignment{
			get { return _align; }
			set { _align = value; Invalidate(); }
		}
		
		protected override void OnPaint(PaintEventArgs e){
			Rectangle	rClient = ClientRectangle;
			Graphics	img		= getGraphics(rClient);
			Color		cBackg	= this.Parent.BackColor;
			Color		cText	= this.Parent.ForeColor;
			string		szText	= this.Text;
			Font		fntText	= this.Font;
			// The track fills the whole client area and also acts as the background, since
			// OnPaintBackground draws nothing.
			ProgressBarRenderer.DrawHorizontalBar(img, rClient);
			
			// text
			int hAlign = 0;
			if( _align == ContentAlignment.TopLeft )
				hAlign = -1;
			else if( _align == ContentAlignment.TopRight )
				hAlign = +1;
			hAlign = 0;
			DrawUtils.drawStringVCentered(img, szText, fntText, cText, rClient, hAlign);
			// A new Graphics is created on each paint, so it is disposed here while the bitmap it
			// wraps is kept for drawBufferOntoScreen.
			img.Dispose();
			drawBufferOntoScreen(e);			
		}
	}
}
