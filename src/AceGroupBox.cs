using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Inherits from Panel to provide a stronger control which supports text 
	/// alignment.
	/// </summary>
	public class AceGroupBox :Panel
	{
		/// <summary>
		/// The text displayed at the top right corner
		/// </summary>
		[DefaultValue("")]
		[Browsable(true)]
		[Description("The text displayed at the top right corner")]
		public string Text
		{
			get;
			set;
		}

		public AceGroupBox()
		{
			// Avoid flickering problem with double buffers 
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Draw the panel's border and the optinal topright text
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using (Pen pen = new Pen(ForeColor, 1.0f))
			{
				// ClientRectangle's right and bottom edges lie one pixel outside the drawn area,
				// so those border lines may be clipped.
				e.Graphics.DrawRectangle(pen, this.ClientRectangle);
			}

			using (Brush brush = new SolidBrush(ForeColor))
			{
				SizeF textSize = e.Graphics.MeasureString(Text, Font, Width);
				// Right-aligns the caption and keeps a gap from the right edge equal to the text
				// height. For example, with Width 200, text width 60 and height 13, drawing starts
				// at x = 127.
				e.Graphics.DrawString(Text, Font, brush, Width - textSize.Width - textSize.Height, 0.0f);
			}
		}
	}
}
