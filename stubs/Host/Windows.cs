// Stand-in for the workstation host shell: the bar (the shell's UI-thread window), its forms and
// dialogs, drag sources, mouse forwarding, flashing and printing of controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using Lanralin;
using Solvelin.Ace.UI;

namespace Solvelin.Ace
{
	/// <summary>
	/// The shell's bar: a window created on the UI thread, through which other threads reach it
	/// (InvokeRequired, BeginInvoke).
	/// </summary>
	public class XMziBar : Form
	{
		public XMziBar()
		{
			Text = "Ace";
			RightToLeft = RightToLeft.Yes;
			CreateHandle();
		}

		/// <summary>
		/// The index (in Screen.AllScreens) of the screen the bar is on.
		/// </summary>
		public int GetScreenId()
		{
			return Math.Max(0, Array.IndexOf(Screen.AllScreens, Screen.FromControl(this)));
		}
	}

	/// <summary>
	/// A form of the shell; it opens centred on the screen GetScreenId gives (the bar's).
	/// </summary>
	public class MziForm : Form
	{
		protected virtual int GetScreenId()
		{
			XMziBar bar = MziGui.Application == null ? null : MziGui.Application.AceBar;
			return bar == null ? 0 : bar.GetScreenId();
		}

		protected override void OnLoad(EventArgs e)
		{
			if (StartPosition != FormStartPosition.Manual)
			{
				Screen[] screens = Screen.AllScreens;
				int id = GetScreenId();
				Rectangle area = screens[id >= 0 && id < screens.Length ? id : 0].WorkingArea;
				StartPosition = FormStartPosition.Manual;
				Location = new Point(area.Left + Math.Max(0, (area.Width - Width) / 2), area.Top + Math.Max(0, (area.Height - Height) / 2));
			}
			base.OnLoad(e);
		}
	}

	/// <summary>
	/// A dialog opened by type name through MziDialogLoader, which hands it its arguments.
	/// </summary>
	public class MziDialog : MziForm
	{
		object[] m_Properties;

		public virtual void SetProperties(params object[] props)
		{
			m_Properties = props;
		}

		public virtual object[] GetProperties()
		{
			return m_Properties;
		}
	}

	/// <summary>
	/// Opens dialogs by the full name of their type.
	/// </summary>
	public static class MziDialogLoader
	{
		public static DialogResult Open(string typeName, params object[] props)
		{
			return Open(null, typeName, props);
		}

		/// <summary>
		/// Shows the dialog modally: an MziDialog gets the arguments through SetProperties, another
		/// form through its constructor. A type the program does not have gives None.
		/// </summary>
		public static DialogResult Open(IWin32Window owner, string typeName, params object[] props)
		{
			Type type = AceControlsManager.Instance.FindType(typeName);
			if (type == null || !typeof(Form).IsAssignableFrom(type))
			{
				Logger.WriteWarning("MziDialogLoader: no dialog {0}", typeName);
				return DialogResult.None;
			}
			Form form;
			try
			{
				if (typeof(MziDialog).IsAssignableFrom(type))
				{
					MziDialog d = (MziDialog)Activator.CreateInstance(type, true);
					d.SetProperties(props ?? new object[0]);
					form = d;
				}
				else
				{
					form = (Form)Activator.CreateInstance(type, props);
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "MziDialogLoader: cannot create " + typeName);
				return DialogResult.None;
			}
			using (form)
			{
				if (owner == null && MziGui.Application != null)
					owner = MziGui.Application.AceBar;
				return form.ShowDialog(owner);
			}
		}
	}

	public class DragSourceHelperEventArgs : EventArgs
	{
		internal DragSourceHelperEventArgs(Point location)
		{
			Location = location;
			AllowedEffects = DragDropEffects.All;
		}

		/// <summary>
		/// Where the drag started, in the coordinates of the source control.
		/// </summary>
		public Point Location { get; private set; }

		/// <summary>
		/// What is dragged; nothing is dragged while it is null.
		/// </summary>
		public object Data { get; set; }

		public DragDropEffects AllowedEffects { get; set; }

		public object DragSource { get; set; }

		public bool Cancel { get; set; }
	}

	public delegate void DragSourceHelperEventHandler(object sender, DragSourceHelperEventArgs e);

	/// <summary>
	/// Starts a drag when the mouse moves far enough with a button held on the control; the
	/// listeners of BeforeStartDrag say what is dragged. The data also carries the control the
	/// drag comes from (as IMziControl).
	/// </summary>
	public class DragSourceHelper
	{
		Control m_Control;
		Point m_DownAt;
		MouseButtons m_Button = MouseButtons.None;

		public DragSourceHelper(Control control)
		{
			m_Control = control;
			control.MouseDown += delegate(object s, MouseEventArgs e) { Down(e); };
			control.MouseUp += delegate { m_Button = MouseButtons.None; };
			control.MouseMove += delegate(object s, MouseEventArgs e) { Move(e); };
		}

		protected DragSourceHelper(Control ancestor, LTControl lt)
		{
			m_Control = ancestor;
			lt.MouseDown += delegate(object s, MouseEventArgs e) { Down(e); };
			lt.MouseUp += delegate { m_Button = MouseButtons.None; };
			lt.MouseMove += delegate(object s, MouseEventArgs e) { Move(e); };
		}

		public event DragSourceHelperEventHandler BeforeStartDrag;

		void Down(MouseEventArgs e)
		{
			m_DownAt = e.Location;
			m_Button = e.Button & (MouseButtons.Left | MouseButtons.Right);
		}

		void Move(MouseEventArgs e)
		{
			if (m_Button == MouseButtons.None || (e.Button & m_Button) == 0)
				return;
			Size drag = SystemInformation.DragSize;
			if (Math.Abs(e.X - m_DownAt.X) < drag.Width && Math.Abs(e.Y - m_DownAt.Y) < drag.Height)
				return;
			m_Button = MouseButtons.None;
			DragSourceHelperEventArgs args = new DragSourceHelperEventArgs(m_DownAt);
			if (BeforeStartDrag != null)
				BeforeStartDrag(this, args);
			if (args.Cancel || args.Data == null)
				return;
			DataObject data = args.Data as DataObject;
			if (data == null)
			{
				data = new DataObject();
				data.SetData(args.Data.GetType(), args.Data);
			}
			IMziControl source = args.DragSource as IMziControl ?? AceControlBase.GetMziControl(m_Control);
			if (source != null && !data.GetDataPresent(typeof(IMziControl)))
				data.SetData(typeof(IMziControl), source);
			m_Control.DoDragDrop(data, args.AllowedEffects);
		}
	}

	/// <summary>
	/// A drag source on a lightweight control; the drag is done by its ancestor control.
	/// </summary>
	public class DragSourceHelperLT : DragSourceHelper
	{
		public DragSourceHelperLT(Control ancestor, LTControl control) : base(ancestor, control)
		{
		}
	}

	/// <summary>
	/// Drags that a control cannot take go to its article: a control type (an
	/// MziControlDescription) dropped there opens as a new tab.
	/// </summary>
	public static class DragEventsDispatcher
	{
		public static void DispatchDragOver(Control source, MziArticle article, DragEventArgs e)
		{
			if (article != null && e.Data != null && e.Data.GetDataPresent(typeof(MziControlDescription)))
				e.Effect = e.AllowedEffect & DragDropEffects.Copy;
		}

		public static void DispatchDragDrop(Control source, MziArticle article, DragEventArgs e)
		{
			if (article == null || e.Data == null)
				return;
			MziControlDescription d = e.Data.GetData(typeof(MziControlDescription)) as MziControlDescription;
			IMziControl c = d == null ? null : d.CreateControl();
			if (c == null)
				return;
			article.InternalAddMziControl(c, -1, true);
			article.ActivateSelected();
		}
	}

	/// <summary>
	/// Forwards the mouse events of a child control to a control holding it, as if they had
	/// happened there.
	/// </summary>
	public class MouseEventsDispatcher
	{
		[Flags]
		public enum Events
		{
			None = 0,
			Click = 1,
			DoubleClick = 2,
			Down = 4,
			Up = 8,
			Move = 16,
			Wheel = 32,
			ALL = Click | DoubleClick | Down | Up | Move | Wheel,
		}

		static Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		Control m_Source;
		Control m_Target;
		Events m_Events;

		public MouseEventsDispatcher(Control source, Control target, Events events)
		{
			m_Source = source;
			m_Target = target;
			m_Events = events;
			source.MouseClick += HandleClick;
			source.MouseDoubleClick += HandleDoubleClick;
			source.MouseDown += HandleDown;
			source.MouseUp += HandleUp;
			source.MouseMove += HandleMove;
			source.MouseWheel += HandleWheel;
		}

		public void StopDispatch()
		{
			m_Source.MouseClick -= HandleClick;
			m_Source.MouseDoubleClick -= HandleDoubleClick;
			m_Source.MouseDown -= HandleDown;
			m_Source.MouseUp -= HandleUp;
			m_Source.MouseMove -= HandleMove;
			m_Source.MouseWheel -= HandleWheel;
		}

		void HandleClick(object sender, MouseEventArgs e) { Forward(Events.Click, "OnMouseClick", e); }
		void HandleDoubleClick(object sender, MouseEventArgs e) { Forward(Events.DoubleClick, "OnMouseDoubleClick", e); }
		void HandleDown(object sender, MouseEventArgs e) { Forward(Events.Down, "OnMouseDown", e); }
		void HandleUp(object sender, MouseEventArgs e) { Forward(Events.Up, "OnMouseUp", e); }
		void HandleMove(object sender, MouseEventArgs e) { Forward(Events.Move, "OnMouseMove", e); }
		void HandleWheel(object sender, MouseEventArgs e) { Forward(Events.Wheel, "OnMouseWheel", e); }

		void Forward(Events kind, string method, MouseEventArgs e)
		{
			if ((m_Events & kind) == 0 || m_Target.IsDisposed)
				return;
			// A right click on a child with its own context menu opens that menu only.
			if (kind == Events.Click && e.Button == MouseButtons.Right && m_Source.ContextMenuStrip != null)
				return;
			Point p = e.Location;
			for (Control c = m_Source; c != null && c != m_Target; c = c.Parent)
				p.Offset(c.Location);
			MethodInfo mi;
			lock (s_Methods)
			{
				if (!s_Methods.TryGetValue(method, out mi))
				{
					mi = typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(MouseEventArgs) }, null);
					s_Methods[method] = mi;
				}
			}
			mi.Invoke(m_Target, new object[] { new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta) });
		}
	}

	/// <summary>
	/// Draws the eye to a control: brings its window up and blinks a coloured frame over it.
	/// </summary>
	public class ControlFlasher
	{
		Control m_Control;
		Form m_Overlay;
		Timer m_Timer;
		int m_Ticks;

		public ControlFlasher(Control control)
		{
			m_Control = control;
			FlashCount = 6;
		}

		public int FlashCount { get; set; }

		public static void Flash(Control owner, Control target)
		{
			new ControlFlasher(target).Flash();
		}

		public void Flash()
		{
			if (m_Control == null || m_Control.IsDisposed || FlashCount <= 0)
				return;
			MziFrameWin win = MziFrameWin.GetAceFrameWin(m_Control);
			if (win != null)
				win.BringToFrontGently();
			else if (m_Control.FindForm() != null)
				m_Control.FindForm().BringToFront();
			if (!m_Control.IsHandleCreated)
				return;
			m_Overlay = new Form();
			m_Overlay.FormBorderStyle = FormBorderStyle.None;
			m_Overlay.ShowInTaskbar = false;
			m_Overlay.StartPosition = FormStartPosition.Manual;
			m_Overlay.TopMost = true;
			m_Overlay.BackColor = SystemColors.Highlight;
			m_Overlay.Opacity = 0.35;
			m_Overlay.Bounds = m_Control.RectangleToScreen(m_Control.ClientRectangle);
			m_Timer = new Timer();
			m_Timer.Interval = 150;
			m_Timer.Tick += HandleTick;
			m_Timer.Start();
		}

		void HandleTick(object sender, EventArgs e)
		{
			m_Ticks++;
			if (m_Ticks > FlashCount * 2 || m_Control.IsDisposed)
			{
				m_Timer.Dispose();
				m_Overlay.Dispose();
				return;
			}
			if (m_Ticks % 2 == 1)
				m_Overlay.Show();
			else
				m_Overlay.Hide();
		}
	}

	/// <summary>
	/// Captures controls as images and prints them.
	/// </summary>
	public class AcePrint
	{
		Bitmap m_Image;

		public static Bitmap CaptureControl(Control c)
		{
			if (c == null || c.Width <= 0 || c.Height <= 0)
				return null;
			// What the screen shows: under Mono DrawToBitmap paints the background without the children.
			c.Refresh();
			Application.DoEvents();
			Bitmap bmp = new Bitmap(c.Width, c.Height);
			using (Graphics g = Graphics.FromImage(bmp))
				g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, c.Size);
			return bmp;
		}

		/// <summary>
		/// Prints the control's image, fitted to the page, on a printer the user picks.
		/// </summary>
		public void Print(Control c)
		{
			m_Image = CaptureControl(c);
			if (m_Image == null)
				return;
			using (PrintDocument doc = new PrintDocument())
			using (PrintDialog dlg = new PrintDialog())
			{
				doc.DocumentName = c.Text;
				doc.PrintPage += HandlePrintPage;
				dlg.Document = doc;
				dlg.UseEXDialog = true;
				if (dlg.ShowDialog(c.FindForm()) == DialogResult.OK)
					doc.Print();
			}
			m_Image.Dispose();
		}

		void HandlePrintPage(object sender, PrintPageEventArgs e)
		{
			Rectangle m = e.MarginBounds;
			float scale = Math.Min(1f, Math.Min((float)m.Width / m_Image.Width, (float)m.Height / m_Image.Height));
			e.Graphics.DrawImage(m_Image, m.Left, m.Top, m_Image.Width * scale, m_Image.Height * scale);
			e.HasMorePages = false;
		}
	}
}
