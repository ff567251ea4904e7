// Stand-in for the workstation host shell: the lightweight (LT) controls, drawn by the panel that
// holds them instead of having windows of their own.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Solvelin.Ace
{
	/// <summary>
	/// A holder of lightweight controls (a panel or another lightweight control).
	/// </summary>
	public interface ILTControl
	{
		LTControlsCollection LTControls { get; }
		bool Visible { get; }
	}

	public class LTControlsCollection : Collection<LTControl>
	{
		ILTControl m_Owner;

		public LTControlsCollection(ILTControl owner)
		{
			m_Owner = owner;
		}

		public event EventHandler ItemAdded;
		public event EventHandler ItemRemoved;
		public event EventHandler AfterClear;

		protected override void InsertItem(int index, LTControl item)
		{
			base.InsertItem(index, item);
			item.LTParent = m_Owner;
			LTControl.UpdateParent(item, false);
			if (ItemAdded != null)
				ItemAdded(this, EventArgs.Empty);
		}

		protected override void RemoveItem(int index)
		{
			LTControl item = this[index];
			LTControl.UpdateParent(item, false);
			base.RemoveItem(index);
			item.LTParent = null;
			if (ItemRemoved != null)
				ItemRemoved(this, EventArgs.Empty);
		}

		protected override void ClearItems()
		{
			foreach (LTControl c in this)
			{
				LTControl.UpdateParent(c, true);
				c.LTParent = null;
			}
			base.ClearItems();
			if (AfterClear != null)
				AfterClear(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A lightweight control: a rectangle of its holder (Location is in the holder's
	/// coordinates) that the holding LTPanel paints and sends mouse events to.
	/// </summary>
	public class LTControl : ILTControl, IDisposable
	{
		Rectangle m_Bounds = new Rectangle(0, 0, 60, 18);
		bool m_Visible = true;
		string m_Text;
		Image m_Image;
		Color m_BackColor = Color.Empty;
		Color m_ForeColor = Color.Empty;
		Font m_Font;
		LTControlsCollection m_Controls;

		public LTControl()
		{
			m_Controls = new LTControlsCollection(this);
			Enabled = true;
			Alignment = ContentAlignment.MiddleCenter;
			TextAlignV = StringAlignment.Center;
		}

		public string Name { get; set; }

		public ILTControl LTParent { get; internal set; }

		public LTControlsCollection LTControls
		{
			get { return m_Controls; }
		}

		public Rectangle Bounds
		{
			get { return m_Bounds; }
			set
			{
				UpdateParent(this, false);
				m_Bounds = value;
				UpdateParent(this, false);
			}
		}

		public Point Location
		{
			get { return m_Bounds.Location; }
			set { Bounds = new Rectangle(value, m_Bounds.Size); }
		}

		public Size Size
		{
			get { return m_Bounds.Size; }
			set { Bounds = new Rectangle(m_Bounds.Location, value); }
		}

		public int Width
		{
			get { return m_Bounds.Width; }
		}

		public int Height
		{
			get { return m_Bounds.Height; }
		}

		public bool Visible
		{
			get { return m_Visible; }
			set
			{
				m_Visible = value;
				UpdateParent(this, false);
			}
		}

		public bool Enabled { get; set; }

		public string Text
		{
			get { return m_Text; }
			set
			{
				m_Text = value;
				UpdateParent(this, false);
			}
		}

		public Image Image
		{
			get { return m_Image; }
			set
			{
				m_Image = value;
				UpdateParent(this, false);
			}
		}

		public Color BackColor
		{
			get { return m_BackColor; }
			set
			{
				m_BackColor = value;
				UpdateParent(this, false);
			}
		}

		public Color ForeColor
		{
			get { return m_ForeColor.IsEmpty && Host != null ? Host.ForeColor : m_ForeColor; }
			set
			{
				m_ForeColor = value;
				UpdateParent(this, false);
			}
		}

		public Font Font
		{
			get { return m_Font ?? (Host != null ? Host.Font : Control.DefaultFont); }
			set
			{
				m_Font = value;
				UpdateParent(this, false);
			}
		}

		public Cursor Cursor { get; set; }

		public string ToolTipText { get; set; }

		public ContextMenuStrip ContextMenuStrip { get; set; }

		/// <summary>
		/// Where the image and text sit in the control.
		/// </summary>
		public ContentAlignment Alignment { get; set; }

		public StringAlignment TextAlignV { get; set; }

		/// <summary>
		/// The panel that draws the control, or null.
		/// </summary>
		public LTPanel Host
		{
			get
			{
				ILTControl p = LTParent;
				while (p is LTControl)
					p = ((LTControl)p).LTParent;
				return p as LTPanel;
			}
		}

		/// <summary>
		/// The bounds in the coordinates of the panel.
		/// </summary>
		public Rectangle PanelBounds
		{
			get
			{
				Rectangle r = m_Bounds;
				for (LTControl p = LTParent as LTControl; p != null; p = p.LTParent as LTControl)
					r.Offset(p.m_Bounds.Location);
				return r;
			}
		}

		/// <summary>
		/// Where the text is drawn, in the coordinates of the panel: beside the image when there
		/// is one.
		/// </summary>
		public virtual RectangleF TextBounds
		{
			get
			{
				Rectangle r = PanelBounds;
				if (m_Image != null && !string.IsNullOrEmpty(m_Text))
				{
					r.X += m_Image.Width + 2;
					r.Width = Math.Max(0, r.Width - m_Image.Width - 2);
				}
				return r;
			}
		}

		/// <summary>
		/// A point of the holder's coordinates (where Location is) on the screen.
		/// </summary>
		public Point PointToScreen(Point p)
		{
			LTPanel host = Host;
			if (host == null)
				return p;
			for (LTControl h = LTParent as LTControl; h != null; h = h.LTParent as LTControl)
				p.Offset(h.m_Bounds.Location);
			return host.PointToScreen(p);
		}

		public event EventHandler MouseEnter;
		public event EventHandler MouseLeave;
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseMove;
		public event MouseEventHandler MouseClick;

		internal bool IsHot { get; private set; }

		internal void RaiseMouseEnter()
		{
			IsHot = true;
			UpdateParent(this, false);
			if (MouseEnter != null)
				MouseEnter(this, EventArgs.Empty);
		}

		internal void RaiseMouseLeave()
		{
			IsHot = false;
			UpdateParent(this, false);
			if (MouseLeave != null)
				MouseLeave(this, EventArgs.Empty);
		}

		internal void RaiseMouse(MouseEventArgs e, int kind)
		{
			MouseEventHandler h = kind == 0 ? MouseDown : kind == 1 ? MouseUp : kind == 2 ? MouseMove : MouseClick;
			if (h != null)
				h(this, e);
		}

		/// <summary>
		/// Paints the control on the panel's graphics, at PanelBounds.
		/// </summary>
		public virtual void OnPaint(PaintEventArgs e)
		{
			if (!m_BackColor.IsEmpty)
				using (SolidBrush b = new SolidBrush(m_BackColor))
					e.Graphics.FillRectangle(b, PanelBounds);
		}

		/// <summary>
		/// The image and text of the control, placed by Alignment and TextAlignV.
		/// </summary>
		protected void PaintContent(Graphics g, Image image, Color textColor)
		{
			Rectangle r = PanelBounds;
			if (image != null)
			{
				int x = IsLeft(Alignment) || !string.IsNullOrEmpty(m_Text) ? r.X + 1
					: IsRight(Alignment) ? r.Right - image.Width - 1 : r.X + (r.Width - image.Width) / 2;
				g.DrawImage(image, x, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
			}
			if (string.IsNullOrEmpty(m_Text))
				return;
			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			using (SolidBrush b = new SolidBrush(textColor))
			{
				sf.Alignment = IsLeft(Alignment) ? StringAlignment.Near : IsRight(Alignment) ? StringAlignment.Far : StringAlignment.Center;
				sf.LineAlignment = TextAlignV;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(m_Text, Font, b, TextBounds, sf);
			}
		}

		static bool IsLeft(ContentAlignment a)
		{
			return a == ContentAlignment.TopLeft || a == ContentAlignment.MiddleLeft || a == ContentAlignment.BottomLeft;
		}

		static bool IsRight(ContentAlignment a)
		{
			return a == ContentAlignment.TopRight || a == ContentAlignment.MiddleRight || a == ContentAlignment.BottomRight;
		}

		/// <summary>
		/// Repaints the control (all: the whole panel) on the panel's thread.
		/// </summary>
		public static void UpdateParent(LTControl c, bool all)
		{
			LTPanel host = c == null ? null : c.Host;
			if (host == null || host.IsDisposed || !host.IsHandleCreated)
				return;
			Rectangle r = c.PanelBounds;
			if (host.InvokeRequired)
			{
				host.BeginInvoke(new MethodInvoker(delegate
				{
					if (all)
						host.Invalidate();
					else
						host.Invalidate(r);
				}));
				return;
			}
			if (all)
				host.Invalidate();
			else
				host.Invalidate(r);
		}

		public virtual void Dispose()
		{
			LTControlsCollection holder = LTParent == null ? null : LTParent.LTControls;
			if (holder != null)
				holder.Remove(this);
			foreach (LTControl c in m_Controls.ToArrayCopy())
				c.Dispose();
		}
	}

	/// <summary>
	/// A lightweight label: background, image and text.
	/// </summary>
	public class LTLabel : LTControl
	{
		public override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PaintContent(e.Graphics, Image, ForeColor);
		}
	}

	/// <summary>
	/// A lightweight button: highlighted under the mouse; with AutoInActiveColor its image is
	/// drawn faded while the mouse is elsewhere.
	/// </summary>
	public class LTExButton : LTControl
	{
		public LTExButton(string name)
		{
			Name = name;
			AutoInActiveColor = true;
		}

		public bool AutoInActiveColor { get; set; }

		public override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = PanelBounds;
			if (IsHot && Enabled)
			{
				using (SolidBrush b = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
					e.Graphics.FillRectangle(b, r);
				using (Pen p = new Pen(SystemColors.Highlight))
					e.Graphics.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
			Image image = Image;
			if (image != null && ((AutoInActiveColor && !IsHot) || !Enabled))
				image = Fade(image);
			PaintContent(e.Graphics, image, Enabled ? ForeColor : SystemColors.GrayText);
			if (image != Image && image != null)
				image.Dispose();
		}

		static Image Fade(Image image)
		{
			Bitmap bmp = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(bmp))
			using (ImageAttributes ia = new ImageAttributes())
			{
				ColorMatrix m = new ColorMatrix();
				m.Matrix33 = 0.55f;
				ia.SetColorMatrix(m);
				g.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
			}
			return bmp;
		}
	}

	/// <summary>
	/// A panel that paints the lightweight controls it holds and sends them the mouse.
	/// </summary>
	public class LTPanel : Control, ILTControl
	{
		LTControlsCollection m_Controls;
		LTControl m_Hot;
		ToolTip m_ToolTip = new ToolTip();

		public LTPanel()
		{
			m_Controls = new LTControlsCollection(this);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public LTControlsCollection LTControls
		{
			get { return m_Controls; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PaintControls(m_Controls, e);
		}

		static void PaintControls(LTControlsCollection controls, PaintEventArgs e)
		{
			foreach (LTControl c in controls.ToArrayCopy())
			{
				if (!c.Visible || !e.ClipRectangle.IntersectsWith(c.PanelBounds))
					continue;
				c.OnPaint(e);
				PaintControls(c.LTControls, e);
			}
		}

		/// <summary>
		/// The innermost visible lightweight control at the point of the panel, or null.
		/// </summary>
		public LTControl HitTest(Point p)
		{
			return HitTest(m_Controls, p);
		}

		static LTControl HitTest(LTControlsCollection controls, Point p)
		{
			LTControl[] all = controls.ToArrayCopy();
			for (int i = all.Length - 1; i >= 0; i--)
			{
				LTControl c = all[i];
				if (!c.Visible || !c.PanelBounds.Contains(p))
					continue;
				return HitTest(c.LTControls, p) ?? c;
			}
			return null;
		}

		static MouseEventArgs Local(LTControl c, MouseEventArgs e)
		{
			Rectangle r = c.PanelBounds;
			return new MouseEventArgs(e.Button, e.Clicks, e.X - r.X, e.Y - r.Y, e.Delta);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			LTControl c = HitTest(e.Location);
			if (c != m_Hot)
			{
				if (m_Hot != null)
					m_Hot.RaiseMouseLeave();
				m_Hot = c;
				m_ToolTip.SetToolTip(this, c == null ? null : c.ToolTipText);
				if (c != null)
					c.RaiseMouseEnter();
			}
			Cursor = c != null && c.Cursor != null ? c.Cursor : Cursors.Default;
			if (c != null)
				c.RaiseMouse(Local(c, e), 2);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (m_Hot != null)
				m_Hot.RaiseMouseLeave();
			m_Hot = null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			LTControl c = HitTest(e.Location);
			if (c != null && c.Enabled)
				c.RaiseMouse(Local(c, e), 0);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			LTControl c = HitTest(e.Location);
			if (c != null && c.Enabled)
				c.RaiseMouse(Local(c, e), 1);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			LTControl c = HitTest(e.Location);
			if (c == null || !c.Enabled)
				return;
			c.RaiseMouse(Local(c, e), 3);
			if (e.Button == MouseButtons.Right && c.ContextMenuStrip != null)
				c.ContextMenuStrip.Show(this, e.Location);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_ToolTip.Dispose();
			base.Dispose(disposing);
		}
	}

	static class LTControlsCollectionExtensions
	{
		public static LTControl[] ToArrayCopy(this LTControlsCollection c)
		{
			LTControl[] a = new LTControl[c.Count];
			c.CopyTo(a, 0);
			return a;
		}
	}
}
