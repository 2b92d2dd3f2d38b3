/*
 * Draws a label's text followed by an etched line across the rest of its width, painting into the
 * BufferedControl bitmap and copying it to the screen at the end.
 */
using System.Drawing;
using System.Runtime;
using System.Windows.Forms;

namespace libUtils
{
	/// <summary>
	/// Summary description for CLabelWithSeparator.
	/// </summary>
	public class LabelWithSeparator : BufferedControl
	{
		ContentAlignment	_align	= ContentAlignment.TopLeft;
	
		public LabelWithSeparator(){}
		 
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
			// Colours come from the parent control, so Parent must be set before this paints.
			Color		cBackg	= this.Parent.BackColor;
			Color		cText	= this.Parent.ForeColor;
			string		szText	= this.Text;
			Font		fntText	= this.Font;

			// background
			using (SolidBrush brBackg = new SolidBrush(cBackg))
				img.FillRectangle(brBackg, rClient);
			
			// text
			int hAlign = 0;
			// Only TopLeft and TopRight change alignment; any other ContentAlignment value centres
			// the text.
			if( _align == ContentAlignment.TopLeft )
				hAlign = -1;
			else if( _align == ContentAlignment.TopRight )
				hAlign = +1;
			DrawUtils.drawStringVCentered(img, szText, fntText, cText, rClient, hAlign);
			
			// separation body
			SizeF	sz	= img.MeasureString(szText.ToString(), fntText);
			int		iTextPad		= 4;
			int		iTextBodySep	= 2;
			int		iTextWidth		= (int) sz.Width;
			// With no text, padding and width drop to zero so the separator spans the whole
			// control.
			if( szText.Length == 0 )
				iTextPad = iTextWidth = 0;
			Rectangle	rSep	= new Rectangle(
					iTextWidth+iTextPad
				, rClient.Height/2 - iTextBodySep/2
				, rClient.Width-iTextWidth-iTextPad
				, iTextBodySep);
			ControlPaint.DrawBorder3D(img, rSep, Border3DStyle.Etched, Border3DSide.Top);
			img.Dispose();
			
			// present
			drawBufferOntoScreen(e);			
		}
	}
}
