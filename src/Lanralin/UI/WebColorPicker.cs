/*
 * Draws an 18-by-13 grid of swatches: 216 colours built from six levels per channel, then a row of
 * greys. An optional Automatic strip sits above the grid, and a strip below holds a preview, its
 * hex value and a "..." button for the system colour dialog. Every rectangle is derived from the
 * client size, so painting and ColorAt's hit testing stay in step. Show moves the control into a
 * borderless popup form that is made once and reused. A click, or Enter over a hovered colour,
 * goes through Choose, which hides the popup and raises SelectedColorChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Lanralin.UI
{
	/// <summary>
	/// A palette of the 216 web colours and a row of greys, shown by Show(x, y) in a small popup
	/// window at a screen point. Clicking a swatch (or the automatic colour, or a colour from the
	/// "more colours" dialog) sets Color, raises SelectedColorChanged and closes the popup; Escape or
	/// leaving the popup closes it unchanged.
	/// </summary>
	public class WebColorPicker : UserControl
	{
		/// <summary>
		/// Chosen so CellPitch comes out at exactly Pitch: 154 by 158, less the one-pixel
		/// FixedSingle border each side, leaves 152 by 156, and (152-8)/18 and (156-12-40)/13 both
		/// give 8.
		/// </summary>
		public const int PreferredWidth = Margin2 * 2 + Columns * Pitch + 2;
		public const int PreferredHeight = Margin2 * 3 + PaletteRows * Pitch + StripHeight * 2 + 2;

		private const int Columns = 18;
		private const int PaletteRows = 13;
		private const int Pitch = 8;
		private const int Margin2 = 4;
		private const int StripHeight = 20;

		/// <summary>
		/// Shared by all instances; entry index is row * Columns + column, 234 in all.
		/// </summary>
		private static readonly Color[] s_Palette = BuildPalette();

		private Color m_Color = Color.Black;
		private Color m_AutoColor = Color.Empty;
		private Color m_Hover = Color.Empty;
		private Form m_Popup;

		public WebColorPicker()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
			Size = new Size(PreferredWidth, PreferredHeight);
			BackColor = SystemColors.Control;
			BorderStyle = BorderStyle.FixedSingle;
		}

		public event EventHandler SelectedColorChanged;

		/// <summary>The chosen colour. Setting it does not raise SelectedColorChanged.</summary>
		public Color Color
		{
			get { return m_Color; }
			set { m_Color = value; Invalidate(); }
		}

		/// <summary>A colour offered as "Automatic" above the palette; Empty hides the choice.</summary>
		public Color AutoColor
		{
			get { return m_AutoColor; }
			set { m_AutoColor = value; Invalidate(); }
		}

		private static Color[] BuildPalette()
		{
			// Rows 0 to 11 take the 216 colours: r = 4, g = 2, b = 5 lands at (1*6+2)*18 + 6 + 5 =
			// 155, row 8 column 11, colour (204, 102, 255).
			var p = new Color[Columns * PaletteRows];
			// Six levels of red, green and blue: red picks the block (three across, two down),
			// green the row in the block and blue the column.
			for (int r = 0; r < 6; r++)
				for (int g = 0; g < 6; g++)
					for (int b = 0; b < 6; b++)
						p[((r / 3) * 6 + g) * Columns + (r % 3) * 6 + b] = Color.FromArgb(r * 51, g * 51, b * 51);
			// Row 12 holds the greys: v = i * 255 / 17 steps by 15, from 0 to 255.
			for (int i = 0; i < Columns; i++)
			{
				int v = i * 255 / (Columns - 1);
				p[12 * Columns + i] = Color.FromArgb(v, v, v);
			}
			return p;
		}

		#region Geometry
		private int CellPitch
		{
			// The height always reserves both strips, whether or not AutoRect is shown.
			get { return Math.Max(4, Math.Min((ClientSize.Width - 2 * Margin2) / Columns, (ClientSize.Height - 3 * Margin2 - 2 * StripHeight) / PaletteRows)); }
		}

		private Rectangle AutoRect
		{
			get { return m_AutoColor.IsEmpty ? Rectangle.Empty : new Rectangle(Margin2, Margin2, ClientSize.Width - 2 * Margin2, StripHeight); }
		}

		private Point PaletteOrigin
		{
			get { return new Point(Margin2, Margin2 + (m_AutoColor.IsEmpty ? 0 : StripHeight + Margin2)); }
		}

		private Rectangle SwatchRect(int index)
		{
			int pitch = CellPitch;
			var o = PaletteOrigin;
			// One pixel smaller than the pitch, leaving the gap the hover outline in OnPaint draws
			// into.
			return new Rectangle(o.X + (index % Columns) * pitch, o.Y + (index / Columns) * pitch, pitch - 1, pitch - 1);
		}

		private Rectangle MoreRect
		{
			get
			{
				int y = PaletteOrigin.Y + PaletteRows * CellPitch + Margin2;
				return new Rectangle(ClientSize.Width - Margin2 - 40, y, 40, StripHeight);
			}
		}

		private Rectangle PreviewRect
		{
			get { var m = MoreRect; return new Rectangle(Margin2, m.Top, StripHeight * 2, StripHeight); }
		}

		/// <summary>The colour under a point, or Empty.</summary>
		private Color ColorAt(Point pt)
		{
			if (AutoRect.Contains(pt))
				return m_AutoColor;
			int pitch = CellPitch;
			var o = PaletteOrigin;
			int col = (pt.X - o.X) / pitch, row = (pt.Y - o.Y) / pitch;
			// The sign checks are needed because integer division truncates toward zero: 3 pixels
			// left of the palette gives -3/8 = 0, which would hit column 0.
			if (pt.X < o.X || pt.Y < o.Y || col >= Columns || row >= PaletteRows)
				return Color.Empty;
			return s_Palette[row * Columns + col];
		}
		#endregion

		/// <summary>Opens the picker in its popup window with its top-left corner at the screen point.</summary>
		public void Show(int x, int y)
		{
			// Adding this control to the popup's Controls moves it out of any previous parent.
			if (m_Popup == null)
			{
				m_Popup = new Form();
				m_Popup.FormBorderStyle = FormBorderStyle.None;
				m_Popup.ShowInTaskbar = false;
				m_Popup.StartPosition = FormStartPosition.Manual;
				m_Popup.KeyPreview = true;
				m_Popup.RightToLeft = RightToLeft;
				// Clicking elsewhere deactivates the popup and so closes it unchanged; KeyPreview
				// lets the form see Escape and Enter before this control does.
				m_Popup.Deactivate += (s, e) => ClosePopup();
				m_Popup.KeyDown += HandlePopupKeyDown;
				Dock = DockStyle.Fill;
				m_Popup.Controls.Add(this);
			}
			m_Popup.ClientSize = new Size(PreferredWidth, PreferredHeight);
			// Keeps the popup on the screen holding the point: at x = 1900 on a working area
			// ending at 1920, a 154-wide popup opens at 1766.
			var area = Screen.FromPoint(new Point(x, y)).WorkingArea;
			m_Popup.Location = new Point(
				Math.Max(area.Left, Math.Min(x, area.Right - m_Popup.Width)),
				Math.Max(area.Top, Math.Min(y, area.Bottom - m_Popup.Height)));
			// Clears hover from a previous opening, so Enter does nothing until the mouse is over
			// a colour.
			m_Hover = Color.Empty;
			Visible = true;
			m_Popup.Show();
			m_Popup.Activate();
		}

		private void ClosePopup()
		{
			if (m_Popup != null && m_Popup.Visible)
				m_Popup.Hide();
		}

		private void Choose(Color c)
		{
			// Unlike the Color setter, this raises the event, after the popup is hidden and
			// m_Color updated.
			ClosePopup();
			m_Color = c;
			Invalidate();
			if (SelectedColorChanged != null)
				SelectedColorChanged(this, EventArgs.Empty);
		}

		void HandlePopupKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				ClosePopup();
			else if (e.KeyCode == Keys.Enter && !m_Hover.IsEmpty)
				Choose(m_Hover);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			var c = ColorAt(e.Location);
			if (c != m_Hover)
			{
				m_Hover = c;
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_Hover = Color.Empty;
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button != MouseButtons.Left)
				return;
			if (MoreRect.Contains(e.Location))
			{
				using (var dlg = new ColorDialog { Color = m_Color, FullOpen = true })
				{
					// Cancelling the dialog leaves Color unchanged and the popup closed.
					ClosePopup();
					if (dlg.ShowDialog() == DialogResult.OK)
						Choose(dlg.Color);
				}
				return;
			}
			var c = ColorAt(e.Location);
			if (!c.IsEmpty)
				Choose(c);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			if (!m_AutoColor.IsEmpty)
			{
				var r = AutoRect;
				using (var b = new SolidBrush(m_AutoColor))
					g.FillRectangle(b, r.Left + 2, r.Top + 2, r.Height - 4, r.Height - 4);
				g.DrawRectangle(m_Hover == m_AutoColor ? SystemPens.Highlight : SystemPens.ControlDark, r.Left, r.Top, r.Width - 1, r.Height - 1);
				TextRenderer.DrawText(g, "Automatic", Font, Rectangle.FromLTRB(r.Left + r.Height, r.Top, r.Right, r.Bottom), ForeColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			}
			for (int i = 0; i < s_Palette.Length; i++)
			{
				var r = SwatchRect(i);
				using (var b = new SolidBrush(s_Palette[i]))
					g.FillRectangle(b, r);
				// ToArgb is compared because Color's == also compares names, so the default
				// Color.Black would not equal the palette's FromArgb(0, 0, 0).
				if (s_Palette[i].ToArgb() == m_Color.ToArgb())
					g.DrawRectangle(Pens.White, r.Left, r.Top, r.Width - 1, r.Height - 1);
				if (s_Palette[i] == m_Hover)
					g.DrawRectangle(Pens.Black, r.Left - 1, r.Top - 1, r.Width + 1, r.Height + 1);
			}
			var shown = m_Hover.IsEmpty ? m_Color : m_Hover;
			var pr = PreviewRect;
			using (var b = new SolidBrush(shown))
				g.FillRectangle(b, pr);
			g.DrawRectangle(SystemPens.ControlDark, pr.Left, pr.Top, pr.Width - 1, pr.Height - 1);
			// Alpha is left out: (204, 102, 255) shows as #CC66FF.
			var hex = string.Format("#{0:X2}{1:X2}{2:X2}", shown.R, shown.G, shown.B);
			TextRenderer.DrawText(g, hex, Font, Rectangle.FromLTRB(pr.Right + 4, pr.Top, MoreRect.Left, pr.Bottom), ForeColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			ControlPaint.DrawButton(g, MoreRect, ButtonState.Normal);
			TextRenderer.DrawText(g, "...", Font, MoreRect, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Popup != null)
			{
				var p = m_Popup;
				m_Popup = null;
				// Detached before the popup is disposed, since a form disposes its child controls
				// and would call this Dispose again; m_Popup is cleared first for the same reason.
				p.Controls.Remove(this);
				p.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
