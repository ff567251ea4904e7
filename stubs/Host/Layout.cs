// Stand-in for the workstation host shell: zones, notebooks, pages, meshes, floating frame
// windows, splitter panels and the drawn (tool) panels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lanralin.Core;
using Solvelin.Ace.UI;

namespace Solvelin.Ace
{
	public enum FrameWinTilePos
	{
		None,
		Left,
		Top,
		Right,
		Bottom,
		Fill,
	}

	/// <summary>
	/// A set of notebooks (windows) shown together.
	/// </summary>
	public class MziZone
	{
		List<MziNotebookView> m_Views = new List<MziNotebookView>();

		public MziZone(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public List<MziNotebookView> WindowViewCollection
		{
			get { return m_Views; }
		}

		public void AddNotebook(MziNotebook notebook)
		{
			m_Views.Add(new MziNotebookView(notebook));
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class MziZoneCollection : List<MziZone>
	{
		/// <summary>
		/// The zone shown (the stand-in has one).
		/// </summary>
		public MziZone SelectedZone
		{
			get { return Count == 0 ? null : this[0]; }
		}
	}

	public class MziNotebookView
	{
		public MziNotebookView(MziNotebook notebook)
		{
			MziNotebook = notebook;
		}

		public MziNotebook MziNotebook { get; private set; }
	}

	public class MziNotebookCollection : List<MziNotebook>
	{
		/// <summary>
		/// The notebooks of the zone that lie on the given screen.
		/// </summary>
		public static MziNotebookCollection GetWindows(int screenIndex, MziZone zone)
		{
			MziNotebookCollection ret = new MziNotebookCollection();
			if (zone == null)
				return ret;
			foreach (MziNotebookView v in zone.WindowViewCollection)
				if (Array.IndexOf(Screen.AllScreens, Screen.FromControl(v.MziNotebook)) == screenIndex)
					ret.Add(v.MziNotebook);
			return ret;
		}
	}

	/// <summary>
	/// A window of pages. It shows its selected page.
	/// </summary>
	public class MziNotebook : Form
	{
		MziPageViewCollection m_Pages;
		int m_SelectedIndex = -1;

		public MziNotebook()
		{
			m_Pages = new MziPageViewCollection(this);
			Text = "Ace";
			ClientSize = new Size(1000, 700);
			RightToLeft = RightToLeft.Yes;
			AddPage("דף 1");
		}

		public MziPageViewCollection PageViewCollection
		{
			get { return m_Pages; }
		}

		public MziPageView SelectedPageView
		{
			get { return m_SelectedIndex < 0 ? null : m_Pages[m_SelectedIndex]; }
		}

		public int SelectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				if (value < 0 || value >= m_Pages.Count || value == m_SelectedIndex)
					return;
				m_SelectedIndex = value;
				for (int i = 0; i < m_Pages.Count; i++)
					m_Pages[i].MziPage.Visible = i == value;
				Text = m_Pages[value].MziPage.Caption;
			}
		}

		public MziPage AddPage(string caption)
		{
			MziPage page = new MziPage(caption);
			page.Dock = DockStyle.Fill;
			Controls.Add(page);
			m_Pages.Add(new MziPageView(page));
			SelectedIndex = m_Pages.Count - 1;
			return page;
		}

		public string Caption
		{
			get { return Text; }
		}

		public bool IsDetailsWindow
		{
			get { return DetailsType != null; }
		}

		public DetailsWindowType? DetailsType { get; set; }

		public string DetailsValue { get; set; }

		public Item Item { get; set; }

		/// <summary>
		/// Lets the notebook handle a key pressed in one of its controls (its shortcuts).
		/// </summary>
		public bool ProcessKey(ref Message msg, Keys keys)
		{
			if ((keys & Keys.KeyCode) == Keys.Tab && (keys & Keys.Control) != 0 && m_Pages.Count > 1)
			{
				SelectedIndex = (m_SelectedIndex + 1) % m_Pages.Count;
				return true;
			}
			return ProcessCmdKey(ref msg, keys);
		}

		/// <summary>
		/// The notebook holding the control; the application's notebook when it is in no other.
		/// </summary>
		public static MziNotebook GetWindow(Control c)
		{
			MziPage page = MziPage.GetPage(c);
			return page == null ? null : page.Notebook;
		}

		public static MziFrameWin OpenFloatingArticle(MziMesh mesh, MziArticle article)
		{
			return OpenFloatingArticle(mesh, article, true);
		}

		/// <summary>
		/// Shows the article in a new floating window of the mesh.
		/// </summary>
		public static MziFrameWin OpenFloatingArticle(MziMesh mesh, MziArticle article, bool activate)
		{
			MziFrameWin win = MziFrameWin.Open(mesh, article, false);
			if (activate)
				article.ActivateSelected();
			return win;
		}
	}

	public class MziPageViewCollection : List<MziPageView>
	{
		MziNotebook m_Notebook;

		internal MziPageViewCollection(MziNotebook notebook)
		{
			m_Notebook = notebook;
		}

		public MziPageView SelectedPageView
		{
			get { return m_Notebook.SelectedPageView; }
		}
	}

	public class MziPageView
	{
		public MziPageView(MziPage page)
		{
			MziPage = page;
		}

		public MziPage MziPage { get; private set; }

		public MziMesh MziMesh
		{
			get { return MziPage.MziMesh; }
		}
	}

	/// <summary>
	/// A page of a notebook; it holds one mesh.
	/// </summary>
	public class MziPage : Panel
	{
		public MziPage(string caption)
		{
			Caption = caption;
			MziMesh = new MziMesh(this);
			MziMesh.Dock = DockStyle.Fill;
			Controls.Add(MziMesh);
		}

		public string Caption { get; set; }

		public MziMesh MziMesh { get; private set; }

		public MziNotebook Notebook
		{
			get { return FindForm() as MziNotebook; }
		}

		/// <summary>
		/// The hot article of the page's mesh changed.
		/// </summary>
		public event EventHandler ActiveControlChanged;

		internal void OnActiveControlChanged()
		{
			if (ActiveControlChanged != null)
				ActiveControlChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The page of the control: of its notebook, of the mesh its floating window or tool panel
		/// belongs to, else the application's page.
		/// </summary>
		public static MziPage GetPage(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
			{
				MziPage page = p as MziPage;
				if (page != null)
					return page;
				MziFrameWin win = p as MziFrameWin;
				if (win != null)
					return win.Mesh.Page;
				DrawnPanel dp = p as DrawnPanel;
				if (dp != null && dp.Page != null)
					return dp.Page;
			}
			MziMesh mesh = MziMesh.Default;
			return mesh == null ? null : mesh.Page;
		}
	}

	public class MziFrameWinCollection : List<MziFrameWin>
	{
	}

	/// <summary>
	/// The surface of a page: its docked splitter panels and the floating windows opened on it.
	/// </summary>
	public class MziMesh : Panel
	{
		const int MaxFrameWindows = 64;
		MziFrameWinCollection m_Frames = new MziFrameWinCollection();
		MziSplitterPanel m_ActivePanel;
		readonly MziSplitterPanel m_DockedPanel = new MziSplitterPanel(MziSplitterPanel.PanelStatus.Ok);
		Point m_LastFrameLocation = Point.Empty;

		public MziMesh(MziPage page)
		{
			Page = page;
		}

		public MziPage Page { get; private set; }

		/// <summary>
		/// The mesh of the application's notebook.
		/// </summary>
		public static MziMesh Default
		{
			get
			{
				StandInApplication app = MziGui.Application as StandInApplication;
				if (app == null || app.Notebook.SelectedPageView == null)
					return null;
				return app.Notebook.SelectedPageView.MziMesh;
			}
		}

		public MziFrameWinCollection AceFrameWinCollection
		{
			get { return m_Frames; }
		}

		public bool IsFrameWindowsAllowed
		{
			get { return m_Frames.Count < MaxFrameWindows; }
		}

		/// <summary>
		/// The active panel: a floating window's, else the mesh's own (empty) docked panel, so a
		/// mesh always has one.
		/// </summary>
		public MziSplitterPanel ActivePanel
		{
			get { return m_ActivePanel ?? m_DockedPanel; }
			set
			{
				if (m_ActivePanel == value)
					return;
				m_ActivePanel = value;
				Page.OnActiveControlChanged();
			}
		}

		public MziArticle HotArticle
		{
			get { return m_ActivePanel == null ? null : m_ActivePanel.Control as MziArticle; }
			set { ActivePanel = value == null ? null : MziSplitterPanel.GetMziSplitterPanel(value); }
		}

		/// <summary>
		/// The splitter panels of the mesh: the docked ones, then those of the floating windows.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			List<MziSplitterPanel> panels = new List<MziSplitterPanel>();
			foreach (Control c in Controls)
				if (c is MziSplitterPanel)
					panels.Add((MziSplitterPanel)c);
			foreach (MziFrameWin win in m_Frames)
				panels.Add(win.MziSplitterPanel);
			return panels.GetEnumerator();
		}

		/// <summary>
		/// Every control of the articles of the mesh.
		/// </summary>
		public List<IMziControl> GetMziControls()
		{
			List<IMziControl> ret = new List<IMziControl>();
			IEnumerator it = GetEnumerator();
			while (it.MoveNext())
			{
				MziArticle a = ((MziSplitterPanel)it.Current).Control as MziArticle;
				if (a == null)
					continue;
				foreach (MziControlView v in a.ControlViewCollection)
					ret.Add(v.MziControl);
			}
			return ret;
		}

		/// <summary>
		/// Opens a details article file (Templates/Details) in a new floating window.
		/// </summary>
		public MziFrameWin OpenDetailsArticle(string fileName)
		{
			MziArticle article = new MziArticle();
			if (!article.LoadArticleFromFile(fileName, "Templates/Details", true))
			{
				article.Close();
				return null;
			}
			return MziNotebook.OpenFloatingArticle(this, article, true);
		}

		/// <summary>
		/// Keeps the details windows above the other floating windows, the newest on top.
		/// </summary>
		public void AssureZOrder()
		{
			foreach (MziFrameWin win in m_Frames.ToArray())
				if (win.IsDetails && win.Visible)
					win.BringToFront();
		}

		internal void AddFrame(MziFrameWin win)
		{
			m_Frames.Add(win);
		}

		internal void RemoveFrame(MziFrameWin win)
		{
			m_Frames.Remove(win);
			if (m_ActivePanel == win.MziSplitterPanel)
				ActivePanel = null;
		}

		/// <summary>
		/// Where the next floating window goes: one cascade step from the last one, back to the
		/// corner of the screen's working area when it would leave it.
		/// </summary>
		internal Point NextFrameLocation(Size size)
		{
			Rectangle area = Screen.FromPoint(Cursor.Position).WorkingArea;
			int dx = 24, dy = 24;
			if (MziGui.Application != null && MziGui.Application.Options != null)
			{
				dx = MziGui.Application.Options.XCascade;
				dy = MziGui.Application.Options.YCascade;
			}
			Point p = m_LastFrameLocation.IsEmpty || !area.Contains(m_LastFrameLocation)
				? new Point(area.Left + 40, area.Top + 40)
				: new Point(m_LastFrameLocation.X + dx, m_LastFrameLocation.Y + dy);
			if (p.X + size.Width > area.Right || p.Y + size.Height > area.Bottom)
				p = new Point(area.Left + 40, area.Top + 40);
			m_LastFrameLocation = p;
			return p;
		}

		/// <summary>
		/// The mesh of the control: of its page, floating window or tool panel; else the
		/// application's mesh.
		/// </summary>
		public static MziMesh GetMesh(Control c)
		{
			MziPage page = MziPage.GetPage(c);
			return page == null ? Default : page.MziMesh;
		}
	}

	/// <summary>
	/// A plain window holding one article (in one splitter panel).
	/// </summary>
	public class MziFrameWin : Form
	{
		bool m_Closing;

		public MziFrameWin(MziMesh mesh, MziArticle article)
		{
			Mesh = mesh;
			RightToLeft = RightToLeft.Yes;
			StartPosition = FormStartPosition.Manual;
			MziSplitterPanel = new MziSplitterPanel(MziSplitterPanel.PanelStatus.Floating);
			MziSplitterPanel.Dock = DockStyle.Fill;
			Controls.Add(MziSplitterPanel);
			MziSplitterPanel.SetArticle(article);
			article.TextChanged += HandleArticleTextChanged;
			Text = article.Text;
			mesh.AddFrame(this);
		}

		public MziMesh Mesh { get; private set; }

		public MziSplitterPanel MziSplitterPanel { get; private set; }

		public bool IsDetails { get; set; }

		/// <summary>
		/// Closing the window closes all its tabs; otherwise a window with several tabs closes only
		/// the current one.
		/// </summary>
		public bool PlsCloseAll { get; set; }

		public string Caption
		{
			get { return Text; }
		}

		MziArticle Article
		{
			get { return MziSplitterPanel.Control as MziArticle; }
		}

		/// <summary>
		/// Brings the window up without taking the focus.
		/// </summary>
		public void BringToFrontGently()
		{
			if (!Visible)
				ShowInactive();
			if (WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			BringToFront();
		}

		/// <summary>
		/// A new window of the mesh (the application's when null) showing the article; a hidden
		/// one is shown minimized and out of the task bar.
		/// </summary>
		internal static MziFrameWin Open(MziMesh mesh, MziArticle article, bool hidden)
		{
			if (mesh == null)
				mesh = MziMesh.Default;
			MziFrameWin win = new MziFrameWin(mesh, article);
			win.Size = article.GetPreferredFrameSize();
			win.Location = mesh.NextFrameLocation(win.Size);
			if (hidden)
				win.ShowInactive();
			else
				win.Show();
			return win;
		}

		internal void ShowInactive()
		{
			ShowInTaskbar = false;
			WindowState = FormWindowState.Minimized;
			Show();
		}

		void HandleArticleTextChanged(object sender, EventArgs e)
		{
			Text = Article == null ? string.Empty : Article.Text;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			MziArticle a = Article;
			if (a != null && a.CurrentControlView != null)
				MziControlHelper.SetActive(a.CurrentControlView.MziControl as Control);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			MziArticle a = Article;
			if (e.Cancel || m_Closing || a == null)
				return;
			if (!PlsCloseAll && e.CloseReason == CloseReason.UserClosing && a.ControlViewCollection.Count > 1)
			{
				e.Cancel = true;
				a.RemoveView(a.CurrentControlView);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			m_Closing = true;
			Mesh.RemoveFrame(this);
			MziArticle a = Article;
			if (a != null)
			{
				a.TextChanged -= HandleArticleTextChanged;
				a.Close();
			}
			base.OnFormClosed(e);
		}

		internal bool IsClosing
		{
			get { return m_Closing; }
		}

		public static MziFrameWin GetAceFrameWin(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
				if (p is MziFrameWin)
					return (MziFrameWin)p;
			return null;
		}
	}

	/// <summary>
	/// A panel holding one article, docked in a mesh or filling a floating window.
	/// </summary>
	public class MziSplitterPanel : Panel
	{
		public enum PanelStatus
		{
			Ok,
			Floating,
			Empty,
		}

		static NewControlsPanel m_NewControlsPanel = new NewControlsPanel();

		public MziSplitterPanel(PanelStatus status)
		{
			m_Status = status;
		}

		PanelStatus m_Status;

		public PanelStatus Status
		{
			get { return Control == null ? PanelStatus.Empty : m_Status; }
		}

		public static Size DefaultFloatControlSize
		{
			get { return new Size(520, 400); }
		}

		/// <summary>
		/// The options of the list an empty panel shows.
		/// </summary>
		public static NewControlsPanel NewControlsPanel
		{
			get { return m_NewControlsPanel; }
		}

		public IMziObject Control
		{
			get { return Controls.Count > 0 ? Controls[0] as IMziObject : null; }
		}

		internal void SetArticle(MziArticle article)
		{
			MziArticle old = Control as MziArticle;
			if (old == article)
				return;
			if (old != null)
			{
				Controls.Remove(old);
				old.Close();
			}
			article.Dock = DockStyle.Fill;
			Controls.Add(article);
			article.OnAttached();
		}

		/// <summary>
		/// Adds the control as a new tab of the panel's article.
		/// </summary>
		public void AddControl(IMziControl c)
		{
			MziArticle article = Control as MziArticle;
			if (article == null)
			{
				article = new MziArticle();
				SetArticle(article);
			}
			article.InternalAddMziControl(c, -1, true);
		}

		public bool LoadArticleFromFile(string fileName, string folder)
		{
			MziArticle article = new MziArticle();
			if (!article.LoadArticleFromFile(fileName, folder, true))
			{
				article.Close();
				return false;
			}
			SetArticle(article);
			article.ActivateSelected();
			return true;
		}

		public static MziSplitterPanel GetMziSplitterPanel(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
				if (p is MziSplitterPanel)
					return (MziSplitterPanel)p;
			return null;
		}
	}

	/// <summary>
	/// A tool window (choosers and the like): one per control type, opened for a requesting
	/// control and hidden after a pick unless pinned.
	/// </summary>
	public class DrawnPanel : Form
	{
		static Dictionary<Type, DrawnPanel> m_Panels = new Dictionary<Type, DrawnPanel>();
		CheckBox m_Pin;
		MziArticle m_Article;

		DrawnPanel(IMziControl control)
		{
			Control = control;
			Text = control.ControlDisplayName;
			RightToLeft = RightToLeft.Yes;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(320, 520);
			MziSplitterPanel panel = new MziSplitterPanel(MziSplitterPanel.PanelStatus.Ok);
			panel.Dock = DockStyle.Fill;
			Controls.Add(panel);
			m_Pin = new CheckBox();
			m_Pin.Text = "נעץ";
			m_Pin.Dock = DockStyle.Top;
			m_Pin.CheckedChanged += delegate { AutoHide = !m_Pin.Checked; };
			Controls.Add(m_Pin);
			m_Article = new MziArticle();
			panel.SetArticle(m_Article);
			m_Article.InternalAddMziControl(control, -1, false);
			AutoHide = true;
		}

		public IMziControl Control { get; private set; }

		/// <summary>
		/// The page of the control the tool was last opened for.
		/// </summary>
		public MziPage Page { get; private set; }

		/// <summary>
		/// Hide the panel after a pick.
		/// </summary>
		public bool AutoHide { get; set; }

		/// <summary>
		/// Shows the tool of the description for the requesting control, creating it the first time.
		/// </summary>
		public static IMziControl Open(MziControlDescription description, Control requester)
		{
			if (description == null)
				return null;
			DrawnPanel dp;
			if (!m_Panels.TryGetValue(description.Type, out dp) || dp.IsDisposed)
			{
				IMziControl c = description.CreateControl();
				if (c == null)
					return null;
				dp = new DrawnPanel(c);
				m_Panels[description.Type] = dp;
			}
			dp.Page = requester == null ? MziPage.GetPage(null) : MziPage.GetPage(requester);
			Form owner = requester == null ? null : requester.FindForm();
			if (!dp.Visible)
			{
				Rectangle area = Screen.FromPoint(Cursor.Position).WorkingArea;
				Point p = owner != null ? new Point(owner.Left - dp.Width, owner.Top) : new Point(area.Right - dp.Width, area.Top + 40);
				if (p.X < area.Left)
					p.X = owner != null ? Math.Min(area.Right - dp.Width, owner.Right) : area.Left;
				dp.Location = p;
				dp.Show();
			}
			dp.Activate();
			// With no window manager (xvfb) the form is not activated; the tool is selected all the same.
			if (Form.ActiveForm != dp)
				dp.OnActivated(EventArgs.Empty);
			return dp.Control;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (IsDisposed || Disposing)
				return;
			if (Visible)
				m_Article.ActivateSelected();
			else
				Control.ActiveStatus = false;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			IApplication app = MziGui.Application;
			if (app == null)
				return;
			app.FireEvent(new AceApplicationEventArgs(AceApplicationEventType.ViewActivated, this), null);
			app.FireEvent(new AceApplicationEventArgs(AceApplicationEventType.Selected, this), null);
			app.FireEvent(new AceApplicationEventArgs(AceApplicationEventType.SetCurrentTabHasAceSkinChanged, this), null);
		}

		/// <summary>
		/// Closing a tool only hides it, so its state is kept.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		public static DrawnPanel GetDrawnPanel(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
				if (p is DrawnPanel)
					return (DrawnPanel)p;
			return null;
		}
	}
}
