/*
 * Draws one line of text centred vertically in a rectangle, aligned left, centre or right.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime;
using System.Windows.Forms;

namespace libUtils {
	/// <summary>
	/// Summary description for DrawUtils.
	/// </summary>
	public class DrawUtils {
		public static void drawStringVCentered(
			  Graphics	img
			, string	txt
			, Font		fnt
			, Color		cText
			, Rectangle rctClient
			, int		hAlign
			)
		{
			StringFormat	s = new StringFormat();
			// hAlign picks alignment by sign: 0 centres, negative aligns near (left), positive far
			// (right).
			if( hAlign == 0 ){
				s.Alignment = StringAlignment.Center;
			} else if( hAlign < 0 )
				s.Alignment = StringAlignment.Near;
			else
				s.Alignment = StringAlignment.Far;
			SizeF i = img.MeasureString(txt, fnt);
			Rectangle rect = new Rectangle(0,0,rctClient.Width,(int) i.Height);
			// The box is one text line high and moved down by half the spare height, e.g. client
			// height 30 and text height 14 give an offset of 8.
			rect.Offset(0,(rctClient.Height-rect.Height)/2);
			using (SolidBrush brText = new SolidBrush(cText))
				img.DrawString(txt, fnt, brText, rect, s);
			s.Dispose();
		}
	}
}
