// Stand-in for the workstation host shell: the article (a title bar and one tab per control),
// its control views, the tool bars built for a control and the title's link markup.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Lanralin;
using Solvelin.Ace.UI;

namespace Solvelin.Ace
{
	/// <summary>
	/// One or more controls shown as tabs under a title bar.
	/// </summary>
	public class MziArticle : UserControl, IMziObject
	{
		MziControlViewCollection m_Views;
		int m_Current = -1;
		bool m_Live;
		bool m_Closed;
		bool m_ShowTitle = true;
		string m_Id;
		MziArticleTitle m_Title;
		ToolStrip m_Tabs;
		Panel m_Body;

		public MziArticle()
		{
			m_Views = new MziControlViewCollection(this);
			m_Body = new Panel();
			m_Body.Dock = DockStyle.Fill;
			m_Tabs = new ToolStrip();
			m_Tabs.Dock = DockStyle.Top;
			m_Tabs.GripStyle = ToolStripGripStyle.Hidden;
			m_Tabs.Visible = false;
			m_Title = new MziArticleTitle(this);
			m_Title.Dock = DockStyle.Top;
			Controls.Add(m_Body);
			Controls.Add(m_Tabs);
			Controls.Add(m_Title);
			RightToLeft = RightToLeft.Yes;
		}

		public string Id
		{
			get
			{
				if (string.IsNullOrEmpty(m_Id))
					m_Id = "Article." + Guid.NewGuid().ToString("N");
				return m_Id;
			}
		}

		public event EventHandler PropertyChanged;

		public MziControlViewCollection ControlViewCollection
		{
			get { return m_Views; }
		}

		public MziControlView CurrentControlView
		{
			get { return m_Current < 0 || m_Current >= m_Views.Count ? null : m_Views[m_Current]; }
		}

		public MziArticleTitle ArticleTitle
		{
			get { return m_Title; }
		}

		public int CaptionHeight
		{
			get { return m_ShowTitle ? m_Title.Height : 0; }
		}

		public bool ShowTitle
		{
			get { return m_ShowTitle; }
			set
			{
				if (m_ShowTitle == value)
					return;
				m_ShowTitle = value;
				m_Title.Visible = value;
				MziGui.Dirty = true;
			}
		}

		public bool ShowTabs
		{
			get { return m_Tabs.Visible; }
		}

		/// <summary>
		/// Marks the article busy (a wait cursor and a mark in the title).
		/// </summary>
		public bool BusyIndicator
		{
			get { return m_Title.Busy; }
			set
			{
				if (InvokeRequired && IsHandleCreated)
				{
					BeginInvoke(new MethodInvoker(delegate { BusyIndicator = value; }));
					return;
				}
				m_Title.Busy = value;
				Cursor = value ? Cursors.WaitCursor : Cursors.Default;
			}
		}

		public IMziControl GetSelectedControl()
		{
			MziControlView v = CurrentControlView;
			return v == null ? null : v.MziControl;
		}

		/// <summary>
		/// Adds the control as a tab at the index (-1: last) and selects it when asked.
		/// </summary>
		public MziControlView InternalAddMziControl(IMziControl control, int index, bool select)
		{
			if (control == null)
				return null;
			MziControlView view = new MziControlView(this, control);
			if (index < 0 || index > m_Views.Count)
				index = m_Views.Count;
			m_Views.Insert(index, view);
			if (m_Current >= index && m_Views.Count > 1)
				m_Current++;
			view.Panel.Visible = false;
			m_Body.Controls.Add(view.Panel);
			control.CaptionChanged += HandleCaptionChanged;
			MziGui.Dirty = true;
			FireControlEvent(AceApplicationEventType.ControlAddedToArticle, control, this);
			if (Parent != null)
				FireControlEvent(AceApplicationEventType.ControlAddedToPage, control, MziPage.GetPage(this));
			if (select || m_Current < 0)
			{
				SelectView(index);
			}
			else
			{
				BuildTabs();
				RefreshText();
			}
			return view;
		}

		/// <summary>
		/// Closes the tab; an article left without tabs closes.
		/// </summary>
		public void RemoveView(MziControlView view)
		{
			int index = m_Views.IndexOf(view);
			if (index < 0)
				return;
			m_Views.RemoveAt(index);
			Release(view);
			MziGui.Dirty = true;
			if (m_Views.Count == 0)
			{
				m_Current = -1;
				Close();
				return;
			}
			if (m_Current > index || m_Current >= m_Views.Count)
				m_Current--;
			int sel = m_Current;
			m_Current = -1;
			SelectView(Math.Max(0, sel));
		}

		void Release(MziControlView view)
		{
			IMziControl c = view.MziControl;
			c.CaptionChanged -= HandleCaptionChanged;
			c.ActiveStatus = false;
			MziControlHelper.Forget(c);
			if (Parent != null)
				FireControlEvent(AceApplicationEventType.ControlReleasedFromPage, c, MziPage.GetPage(this));
			FireControlEvent(AceApplicationEventType.ControlReleasedFromArticle, c, this);
			m_Body.Controls.Remove(view.Panel);
			view.Panel.Dispose();
		}

		void FireControlEvent(AceApplicationEventType type, IMziControl c, object data1)
		{
			if (MziGui.Application != null)
				MziGui.Application.FireEvent(new AceApplicationEventArgs(type, c, data1), new IMziControl[] { c });
		}

		/// <summary>
		/// Called when the article is placed in a panel: its controls join the page.
		/// </summary>
		internal void OnAttached()
		{
			foreach (MziControlView v in m_Views)
				FireControlEvent(AceApplicationEventType.ControlAddedToPage, v.MziControl, MziPage.GetPage(this));
		}

		public void SelectView(int index)
		{
			if (index < 0 || index >= m_Views.Count || index == m_Current)
				return;
			MziControlView old = CurrentControlView;
			m_Current = index;
			MziControlView view = m_Views[index];
			view.Panel.Visible = true;
			view.Panel.BringToFront();
			if (old != null)
			{
				old.Panel.Visible = false;
				old.MziControl.ActiveStatus = false;
			}
			if (m_Live)
				view.MziControl.ActiveStatus = true;
			BuildTabs();
			RefreshText();
			m_Title.SetButtons(view.MziControl.GetControlButtons());
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Activates the selected control; from now on the selected tab is always active.
		/// </summary>
		public void ActivateSelected()
		{
			m_Live = true;
			MziControlView v = CurrentControlView;
			if (v != null)
				v.MziControl.ActiveStatus = true;
		}

		void BuildTabs()
		{
			m_Tabs.Items.Clear();
			m_Tabs.Visible = m_Views.Count > 1;
			for (int i = 0; i < m_Views.Count; i++)
			{
				int index = i;
				ToolStripButton b = new ToolStripButton(m_Views[i].Caption);
				b.Checked = i == m_Current;
				b.Click += delegate { SelectView(index); };
				m_Tabs.Items.Add(b);
			}
		}

		void HandleCaptionChanged(object sender, EventArgs e)
		{
			RefreshText();
		}

		/// <summary>
		/// Takes the title again from the selected control (its own caption, else its caption).
		/// </summary>
		public void RefreshText()
		{
			if (IsDisposed)
				return;
			IMziControl c = GetSelectedControl();
			string ml = string.Empty;
			if (c != null)
				ml = !string.IsNullOrEmpty(c.UserCaption) ? c.UserCaption
					: !string.IsNullOrEmpty(c.Caption) ? c.Caption : c.ControlDisplayName;
			m_Title.Caption = ml;
			Text = MLRenderer.GetInnerText(ml);
			for (int i = 0; i < m_Tabs.Items.Count && i < m_Views.Count; i++)
				m_Tabs.Items[i].Text = m_Views[i].Caption;
		}

		/// <summary>
		/// The commands of the selected control may have changed: its tool bars are refreshed.
		/// </summary>
		public void RefreshNavigationButtons()
		{
			MziControlView v = CurrentControlView;
			if (v != null)
				v.Panel.ToolBarsManager.Refresh(false);
		}

		/// <summary>
		/// The commands the article adds to its control's own.
		/// </summary>
		public List<ICommand> GetCurrentCommands(object caller)
		{
			List<ICommand> list = new List<ICommand>();
			MziControlView v = CurrentControlView;
			if (v == null)
				return list;
			list.Add(new AceSimpleCommand(v.ToolsVisible ? "הסתר כלים" : "הצג כלים", (string)null, this, "MenuClick", null, "ToggleTools", null));
			list.Add(new AceSimpleCommand(m_ShowTitle ? "הסתר כותרת" : "הצג כותרת", (string)null, this, "MenuClick", null, "ToggleTitle", null));
			list.Add(new AceSimpleCommand("שמור כתבנית", (string)null, this, "MenuClick", null, "SaveTemplate", null));
			list.Add(new AceSimpleCommand("סגור לשונית", (string)null, this, "MenuClick", null, "CloseTab", null));
			return list;
		}

		/// <summary>
		/// Menu commands that the control left to its article.
		/// </summary>
		public void MenuClick(string component, string cmd, string parm)
		{
			MziControlView v = CurrentControlView;
			switch (cmd)
			{
				case "ToggleTools":
					if (v != null)
						v.ToolsVisible = !v.ToolsVisible;
					break;
				case "ToggleTitle":
					ShowTitle = !ShowTitle;
					break;
				case "SaveTemplate":
					if (v != null)
						AceControlsManager.Instance.SaveAsTemplate(v.MziControl, true);
					break;
				case "CloseTab":
					if (v != null)
						RemoveView(v);
					break;
				case "Close":
					Close();
					break;
				default:
					Logger.WriteWarning("MziArticle: unknown menu command {0} ({1})", cmd, component);
					break;
			}
		}

		public bool LoadArticleTemplate(string fileName, bool asTemplate)
		{
			return LoadArticleFromFile(fileName, "Templates", asTemplate);
		}

		public bool LoadArticleFromFile(string fileName, string folder)
		{
			return LoadArticleFromFile(fileName, folder, false);
		}

		/// <summary>
		/// Loads the controls of an article file (see GetXmlElement). Loaded as a template, the
		/// controls get new ids and remember the file.
		/// </summary>
		public bool LoadArticleFromFile(string fileName, string folder, bool asTemplate)
		{
			if (string.IsNullOrEmpty(fileName))
				return false;
			XmlDocument doc = new XmlDocument();
			if (!AceFile.Instance.TryReadUserXmlFile(null, doc, folder, fileName) || doc.DocumentElement == null)
			{
				Logger.WriteWarning("MziArticle: cannot read article file {0} in {1}", fileName, folder);
				return false;
			}
			LoadArticle(doc.DocumentElement, asTemplate ? fileName : null);
			return m_Views.Count > 0;
		}

		public bool DoSave
		{
			get { return m_Views.Count > 0; }
		}

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.Default);
		}

		/// <summary>
		/// &lt;Article ShowTitle=".." SelectedIndex=".."&gt;&lt;View Type="control type"
		/// Caption=".."&gt;control element&lt;/View&gt;...&lt;/Article&gt;
		/// </summary>
		public XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			XmlElement el = doc.CreateElement("Article");
			el.SetAttribute("Id", Id);
			el.SetAttribute("ShowTitle", m_ShowTitle.ToString());
			el.SetAttribute("SelectedIndex", m_Current.ToString());
			foreach (MziControlView v in m_Views)
				el.AppendChild(v.GetXmlElement(doc, saveableOption));
			return el;
		}

		public void LoadFromElement(XmlElement xmlElement)
		{
			LoadArticle(xmlElement, null);
		}

		void LoadArticle(XmlElement xmlElement, string templateFile)
		{
			string id = xmlElement.GetAttribute("Id");
			if (templateFile == null && !string.IsNullOrEmpty(id))
				m_Id = id;
			bool show;
			if (bool.TryParse(xmlElement.GetAttribute("ShowTitle"), out show))
				ShowTitle = show;
			foreach (XmlNode node in xmlElement.SelectNodes("View"))
			{
				IMziControl c = MziControlView.CreateFromElement((XmlElement)node, templateFile);
				if (c == null)
					continue;
				MziControlView v = InternalAddMziControl(c, -1, false);
				string caption = ((XmlElement)node).GetAttribute("Caption");
				if (!string.IsNullOrEmpty(caption))
					v.Caption = caption;
			}
			int sel;
			if (int.TryParse(xmlElement.GetAttribute("SelectedIndex"), out sel))
				SelectView(sel);
		}

		/// <summary>
		/// Closes the article: its window when it has one, else its controls are released and
		/// disposed.
		/// </summary>
		public void Close()
		{
			if (m_Closed)
				return;
			MziFrameWin win = MziFrameWin.GetAceFrameWin(this);
			if (win != null && !win.IsClosing)
			{
				win.Close();
				return;
			}
			m_Closed = true;
			foreach (MziControlView v in m_Views.ToArray())
			{
				Release(v);
				Control c = v.MziControl as Control;
				if (c != null)
					c.Dispose();
			}
			m_Views.Clear();
			m_Current = -1;
			if (Parent != null)
				Parent.Controls.Remove(this);
			Dispose();
		}

		/// <summary>
		/// The size of a window that shows the selected control at its own size.
		/// </summary>
		internal Size GetPreferredFrameSize()
		{
			Control c = GetSelectedControl() as Control;
			Size s = MziSplitterPanel.DefaultFloatControlSize;
			if (c != null)
				s = new Size(Math.Max(s.Width, c.Width), Math.Max(s.Height, c.Height));
			MziControlView v = CurrentControlView;
			int tools = v == null ? 0 : v.Panel.ToolBarsHeight;
			return new Size(s.Width + 16, s.Height + CaptionHeight + tools + 40);
		}

		public static MziArticle GetArticle(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
				if (p is MziArticle)
					return (MziArticle)p;
			return null;
		}
	}

	public class MziControlViewCollection : List<MziControlView>
	{
		MziArticle m_Article;

		internal MziControlViewCollection(MziArticle article)
		{
			m_Article = article;
		}

		public MziControlView SelectedView
		{
			get { return m_Article.CurrentControlView; }
		}
	}

	/// <summary>
	/// A tab of an article: one control in its panel with its tool bars.
	/// </summary>
	public class MziControlView
	{
		string m_Caption;

		internal MziControlView(MziArticle article, IMziControl control)
		{
			Article = article;
			MziControl = control;
			Panel = new MziControlPanel(this);
			Panel.Dock = DockStyle.Fill;
		}

		public MziArticle Article { get; private set; }

		public IMziControl MziControl { get; private set; }

		internal MziControlPanel Panel { get; private set; }

		/// <summary>
		/// The tab's text: set by the user or the program, else the control's name.
		/// </summary>
		public string Caption
		{
			get { return m_Caption ?? MLRenderer.GetShortInnerText(MziControl.ControlDisplayName, 30); }
			set
			{
				m_Caption = value;
				Article.RefreshText();
			}
		}

		public bool ToolsVisible
		{
			get { return Panel.ToolsVisible; }
			set { Panel.ToolsVisible = value; }
		}

		public List<ToolStrip> ToolBarCollection
		{
			get { return Panel.ToolBarsManager.ToolBars; }
		}

		public void AdjustToolbars()
		{
			Panel.LayoutToolbars();
		}

		internal XmlElement GetXmlElement(XmlDocument doc, SaveableOption option)
		{
			XmlElement el = doc.CreateElement("View");
			el.SetAttribute("Type", MziControl.GetType().FullName);
			if (m_Caption != null)
				el.SetAttribute("Caption", m_Caption);
			el.AppendChild(MziControl.GetXmlElement(doc, option));
			return el;
		}

		/// <summary>
		/// The control saved in a View element; with a template file it gets a new id.
		/// </summary>
		internal static IMziControl CreateFromElement(XmlElement view, string templateFile)
		{
			XmlElement ce = null;
			foreach (XmlNode n in view.ChildNodes)
				if (n is XmlElement)
				{
					ce = (XmlElement)n;
					break;
				}
			IMziControl c = AceControlsManager.Instance.CreateControl(view.GetAttribute("Type"));
			if (c == null || ce == null)
				return c;
			if (templateFile != null)
				ce.RemoveAttribute("Id");
			c.LoadFromElement(ce);
			AceControlBase acb = c as AceControlBase;
			if (acb != null && templateFile != null)
			{
				acb.TemplateFile = templateFile;
				acb.TemplateTime = DateTime.Now;
			}
			return c;
		}

		/// <summary>
		/// The loaded control with the id, or null.
		/// </summary>
		public static IMziControl GetControl(string id)
		{
			foreach (IMziControl c in AceControlsManager.Instance.LoadedControls.ToArray())
				if (c.Id == id)
					return c;
			return null;
		}
	}

	/// <summary>
	/// Holds a control and its tool bars (and, for a multi tab control, its tab strip first).
	/// </summary>
	public class MziControlPanel : Panel
	{
		bool m_ToolsVisible = true;

		internal MziControlPanel(MziControlView view)
		{
			View = view;
			ToolBarsManager = new ToolBarsManager(this, view.MziControl);
			Control c = (Control)view.MziControl;
			IMultiTabMziControl mt = view.MziControl as IMultiTabMziControl;
			if (mt != null && mt.IsMultiTab)
				Controls.Add(new UltraTabSelectionControl(mt));
			c.Dock = DockStyle.None;
			Controls.Add(c);
		}

		public MziControlView View { get; private set; }

		public ToolBarsManager ToolBarsManager { get; private set; }

		internal bool ToolsVisible
		{
			get { return m_ToolsVisible; }
			set
			{
				if (m_ToolsVisible == value)
					return;
				m_ToolsVisible = value;
				LayoutToolbars();
			}
		}

		internal int ToolBarsHeight
		{
			get
			{
				int h = 0;
				foreach (ToolStrip t in ToolBarsManager.ToolBars)
					if (ToolBarsManager.IsShown(t))
						h += t.PreferredSize.Height;
				return h;
			}
		}

		public void LayoutToolbars()
		{
			foreach (ToolStrip t in ToolBarsManager.ToolBars)
				t.Visible = ToolBarsManager.IsShown(t);
			PerformLayout();
		}

		/// <summary>
		/// Tab strip and top tool bars from the top, bottom tool bars from the bottom, the control
		/// in the space left.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			int top = 0, bottom = ClientSize.Height;
			foreach (Control c in Controls)
			{
				if (!(c is UltraTabSelectionControl) || !c.Visible)
					continue;
				c.SetBounds(0, top, ClientSize.Width, c.PreferredSize.Height);
				top += c.Height;
			}
			foreach (ToolStrip t in ToolBarsManager.ToolBars)
			{
				if (!t.Visible)
					continue;
				int h = t.PreferredSize.Height;
				if (ToolBarsManager.GetEdge(t) == Edge.Bottom)
				{
					bottom -= h;
					t.SetBounds(0, bottom, ClientSize.Width, h);
				}
				else
				{
					t.SetBounds(0, top, ClientSize.Width, h);
					top += h;
				}
			}
			Control ctl = View.MziControl as Control;
			if (ctl != null && ctl.Parent == this)
				ctl.SetBounds(0, top, ClientSize.Width, Math.Max(0, bottom - top));
		}

		public static MziControlPanel GetMziControlPanel(Control c)
		{
			for (Control p = c; p != null; p = p.Parent)
				if (p is MziControlPanel)
					return (MziControlPanel)p;
			return null;
		}
	}

	/// <summary>
	/// Builds the tool bars of a control: the bars its ToolBarLayout attributes name (and a main
	/// bar), the tools of its [MziProperty] properties, its [AceCommand] methods and its current
	/// commands.
	/// </summary>
	public class ToolBarsManager
	{
		const string MainBar = "";
		MziControlPanel m_Panel;
		IMziControl m_Control;
		List<ToolStrip> m_Bars = new List<ToolStrip>();
		Dictionary<ToolStrip, ToolBarLayoutAttribute> m_Layouts = new Dictionary<ToolStrip, ToolBarLayoutAttribute>();
		List<ToolStripItem> m_CommandItems = new List<ToolStripItem>();
		bool m_Built;

		internal ToolBarsManager(MziControlPanel panel, IMziControl control)
		{
			m_Panel = panel;
			m_Control = control;
		}

		public List<ToolStrip> ToolBars
		{
			get { return m_Bars; }
		}

		internal Edge GetEdge(ToolStrip bar)
		{
			ToolBarLayoutAttribute a;
			return m_Layouts.TryGetValue(bar, out a) ? a.Edge : Edge.Top;
		}

		internal bool IsShown(ToolStrip bar)
		{
			ToolBarLayoutAttribute a;
			bool visible = !m_Layouts.TryGetValue(bar, out a) || a.Visible;
			return visible && m_Panel.ToolsVisible && bar.Items.Count > 0;
		}

		/// <summary>
		/// Builds the bars (again when forced); otherwise only the command buttons are rebuilt.
		/// </summary>
		public void Refresh(bool force)
		{
			if (force || !m_Built)
				Build();
			else
				BuildCommands();
			m_Panel.LayoutToolbars();
		}

		void Build()
		{
			foreach (ToolStrip t in m_Bars)
			{
				m_Panel.Controls.Remove(t);
				t.Dispose();
			}
			m_Bars.Clear();
			m_Layouts.Clear();
			m_CommandItems.Clear();
			m_Built = true;
			Type type = m_Control.GetType();
			foreach (ToolBarLayoutAttribute a in Attribute.GetCustomAttributes(type, typeof(ToolBarLayoutAttribute), true))
				m_Layouts[GetBar(a.Name)] = a;
			foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				MziPropertyAttribute a = Attribute.GetCustomAttribute(pi, typeof(MziPropertyAttribute), true) as MziPropertyAttribute;
				if (a == null)
					continue;
				ToolStripItem item = CreateTool(a.ToolType, pi);
				if (item != null)
					GetBar(a.ToolBar).Items.Add(item);
			}
			foreach (MethodInfo mi in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				AceCommandAttribute a = Attribute.GetCustomAttribute(mi, typeof(AceCommandAttribute), true) as AceCommandAttribute;
				if (a == null || mi.GetParameters().Length != 0)
					continue;
				AceSimpleCommand cmd = new AceSimpleCommand(a.Caption, a.ImageName, m_Control, mi.Name);
				GetBar(a.Category).Items.Add(ObjectBrowser.ToolStripItemFromCommand(cmd, true));
			}
			BuildCommands();
		}

		void BuildCommands()
		{
			foreach (ToolStripItem item in m_CommandItems)
			{
				if (item.Owner != null)
					item.Owner.Items.Remove(item);
				item.Dispose();
			}
			m_CommandItems.Clear();
			List<ICommand> commands = m_Control.GetCurrentCommands(null);
			if (commands == null)
				return;
			foreach (ICommand cmd in commands)
			{
				ToolStripItem item = ObjectBrowser.ToolStripItemFromCommand(cmd, true);
				GetBar(cmd.ToolbarName).Items.Add(item);
				m_CommandItems.Add(item);
			}
		}

		/// <summary>
		/// The tool of a property: of the given type, else chosen by the property's type.
		/// </summary>
		ToolStripItem CreateTool(Type toolType, PropertyInfo pi)
		{
			if (toolType == null)
			{
				if (pi.PropertyType == typeof(bool))
					toolType = typeof(AceToolStripCheckBox);
				else if (pi.PropertyType.IsEnum)
					toolType = typeof(AceToolStripEnumDropDownButton);
				else if (pi.PropertyType == typeof(string))
					toolType = typeof(AceToolStripSearchItem);
				else
					return null;
			}
			try
			{
				return Activator.CreateInstance(toolType, m_Control, pi) as ToolStripItem;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, string.Format("Cannot create tool {0} for {1}.{2}", toolType.Name, pi.DeclaringType.Name, pi.Name));
				return null;
			}
		}

		ToolStrip GetBar(string name)
		{
			name = name ?? MainBar;
			foreach (ToolStrip t in m_Bars)
				if (t.Name == name)
					return t;
			ToolStrip bar = new ToolStrip();
			bar.Name = name;
			bar.Text = name;
			bar.GripStyle = ToolStripGripStyle.Hidden;
			bar.RightToLeft = RightToLeft.Yes;
			bar.Renderer = new MziToolStripRenderer();
			bar.Dock = DockStyle.None;
			m_Bars.Add(bar);
			m_Panel.Controls.Add(bar);
			return bar;
		}
	}

	/// <summary>
	/// The arguments of a drag started from a title bar link; a listener fills in the data.
	/// </summary>
	public class TitleBarDragEventArgs
	{
		public TitleBarDragEventArgs()
		{
			AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
		}

		public IDataObject Data { get; set; }

		public DragDropEffects AllowedEffects { get; set; }
	}

	/// <summary>
	/// A link of a title bar caption: its id, its text and the drag it may start.
	/// </summary>
	public class TitleBarCaptionEventArgs : EventArgs
	{
		public TitleBarCaptionEventArgs(string id, string text)
		{
			Id = id ?? string.Empty;
			Text = text;
			DragEventArgs = new TitleBarDragEventArgs();
		}

		public string Id { get; private set; }

		public string Text { get; private set; }

		public TitleBarDragEventArgs DragEventArgs { get; private set; }
	}

	/// <summary>
	/// The title bar of an article: its caption in link markup (see MLRenderer) and the control's
	/// title buttons. Links raise the caption and tooltip link events to the control.
	/// </summary>
	public class MziArticleTitle : LTPanel
	{
		MziArticle m_Article;
		string m_Caption = string.Empty;
		List<MLRenderer.Segment> m_Segments = new List<MLRenderer.Segment>();
		List<KeyValuePair<Rectangle, MLRenderer.Segment>> m_Links = new List<KeyValuePair<Rectangle, MLRenderer.Segment>>();
		List<ILTControl> m_Buttons = new List<ILTControl>();
		MLRenderer.Segment m_Hover;
		TitleBarCaptionEventArgs m_HoverArgs;
		Point m_DownAt;
		bool m_Busy;

		internal MziArticleTitle(MziArticle article)
		{
			m_Article = article;
			Height = 22;
			DoubleBuffered = true;
		}

		public string Caption
		{
			get { return m_Caption; }
			set
			{
				m_Caption = value ?? string.Empty;
				m_Segments = MLRenderer.Parse(m_Caption);
				Invalidate();
			}
		}

		/// <summary>
		/// A narrow title: links show names only.
		/// </summary>
		public bool SmallMode
		{
			get { return Width < 220; }
		}

		internal bool Busy
		{
			get { return m_Busy; }
			set
			{
				m_Busy = value;
				Invalidate();
			}
		}

		internal void SetButtons(List<ILTControl> buttons)
		{
			foreach (ILTControl b in m_Buttons)
				if (b is LTControl)
					LTControls.Remove((LTControl)b);
			m_Buttons = buttons ?? new List<ILTControl>();
			int x = 2;
			foreach (ILTControl b in m_Buttons)
			{
				LTControl c = b as LTControl;
				if (c == null)
					continue;
				c.Bounds = new Rectangle(x, 2, Height - 4, Height - 4);
				x += c.Width + 2;
				LTControls.Add(c);
			}
			Invalidate();
		}

		DrawStyle GetStyle()
		{
			try
			{
				return AceSkinManager.Instance.CurrentSkin.GetDrawStyle("Mzi", m_Article.GetSelectedControl() as AceControlBase, "ArticleTitle", null, null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawStyle ds = GetStyle();
			Color back = ds != null ? ds.BackColor : SystemColors.ActiveCaption;
			Color fore = ds != null ? ds.ForeColor : SystemColors.ActiveCaptionText;
			Font font = ds != null && ds.Font != null ? ds.Font : Font;
			e.Graphics.Clear(back);
			m_Links.Clear();
			int x = ClientSize.Width - 4;
			int left = 4;
			foreach (ILTControl b in m_Buttons)
				if (b is LTControl)
					left = Math.Max(left, ((LTControl)b).Bounds.Right + 4);
			if (m_Busy)
				x -= DrawSegment(e.Graphics, new MLRenderer.Segment("(...)"), font, fore, x) + 4;
			foreach (MLRenderer.Segment s in m_Segments)
			{
				if (x <= left)
					break;
				int w = DrawSegment(e.Graphics, s, font, fore, x);
				if (s.Id != null)
					m_Links.Add(new KeyValuePair<Rectangle, MLRenderer.Segment>(new Rectangle(x - w, 0, w, Height), s));
				x -= w;
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Draws the segment ending at x (right to left); returns its width.
		/// </summary>
		int DrawSegment(Graphics g, MLRenderer.Segment s, Font font, Color fore, int x)
		{
			FontStyle style = font.Style;
			if (s.Bold)
				style |= FontStyle.Bold;
			if (s.Underline || s == m_Hover)
				style |= FontStyle.Underline;
			using (Font f = new Font(font, style))
			{
				Size sz = TextRenderer.MeasureText(g, s.Text, f, Size.Empty, TextFormatFlags.NoPadding);
				Rectangle r = new Rectangle(x - sz.Width, (Height - sz.Height) / 2, sz.Width, sz.Height);
				TextRenderer.DrawText(g, s.Text, f, r, s.Color.IsEmpty ? fore : s.Color, TextFormatFlags.NoPadding | TextFormatFlags.RightToLeft);
				return sz.Width;
			}
		}

		MLRenderer.Segment LinkAt(Point p)
		{
			foreach (KeyValuePair<Rectangle, MLRenderer.Segment> kv in m_Links)
				if (kv.Key.Contains(p))
					return kv.Value;
			return null;
		}

		void Notify(AceApplicationEventType type, TitleBarCaptionEventArgs args)
		{
			IMziControl c = m_Article.GetSelectedControl();
			if (c != null && MziGui.Application != null)
				MziGui.Application.FireEvent(new AceApplicationEventArgs(type, args), new IMziControl[] { c });
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			MLRenderer.Segment link = LinkAt(e.Location);
			if (link != m_Hover)
			{
				m_Hover = link;
				m_HoverArgs = null;
				Cursor = link == null ? Cursors.Default : Cursors.Hand;
				Invalidate();
				if (link != null)
				{
					m_HoverArgs = new TitleBarCaptionEventArgs(link.Id, link.Text);
					Notify(AceApplicationEventType.TooltipLinkShow, m_HoverArgs);
				}
			}
			if (link == null || e.Button != MouseButtons.Left)
				return;
			Size drag = SystemInformation.DragSize;
			if (Math.Abs(e.X - m_DownAt.X) < drag.Width && Math.Abs(e.Y - m_DownAt.Y) < drag.Height)
				return;
			TitleBarCaptionEventArgs args = new TitleBarCaptionEventArgs(link.Id, link.Text);
			Notify(AceApplicationEventType.TitleBarQueryDragDrop, args);
			TitleBarDragEventArgs d = args.DragEventArgs.Data != null ? args.DragEventArgs
				: m_HoverArgs != null ? m_HoverArgs.DragEventArgs : null;
			if (d != null && d.Data != null)
				DoDragDrop(d.Data, d.AllowedEffects);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_Hover = null;
			Cursor = Cursors.Default;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			m_DownAt = e.Location;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (HitTest(e.Location) != null)
				return;
			IMziControl c = m_Article.GetSelectedControl();
			if (e.Button == MouseButtons.Right)
			{
				AceControlBase acb = c as AceControlBase;
				if (acb != null)
					acb.ShowMenu(this, acb, "Title", e.Location);
				return;
			}
			MLRenderer.Segment link = LinkAt(e.Location);
			if (link == null || e.Button != MouseButtons.Left)
				return;
			MziControlHelper.SetActive(c as Control);
			Notify(AceApplicationEventType.TitleBarCaptionClicked, new TitleBarCaptionEventArgs(link.Id, link.Text));
			Notify(AceApplicationEventType.TooltipLinkClicked, new TitleBarCaptionEventArgs(link.Id, link.Text));
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Form f = FindForm();
			if (f is MziFrameWin && LinkAt(e.Location) == null)
				f.WindowState = f.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
		}
	}

	/// <summary>
	/// The link markup of captions: plain text and &lt;btn id=.. color=.. style=Underline,Bold&gt;
	/// text&lt;/btn&gt; links; other tags are dropped.
	/// </summary>
	public static class MLRenderer
	{
		public class Segment
		{
			public Segment(string text)
			{
				Text = text;
			}

			public string Text { get; internal set; }
			public string Id { get; internal set; }
			public Color Color { get; internal set; }
			public bool Bold { get; internal set; }
			public bool Underline { get; internal set; }
		}

		public static List<Segment> Parse(string ml)
		{
			List<Segment> ret = new List<Segment>();
			if (string.IsNullOrEmpty(ml))
				return ret;
			StringBuilder text = new StringBuilder();
			Segment link = null;
			int i = 0;
			while (i < ml.Length)
			{
				int lt = ml.IndexOf('<', i);
				int gt = lt < 0 ? -1 : ml.IndexOf('>', lt);
				if (lt < 0 || gt < 0)
				{
					text.Append(ml, i, ml.Length - i);
					break;
				}
				text.Append(ml, i, lt - i);
				string tag = ml.Substring(lt + 1, gt - lt - 1).Trim();
				i = gt + 1;
				string name = tag.Split(' ')[0].ToLowerInvariant();
				if (name == "btn")
				{
					Flush(ret, text, null);
					link = new Segment(null);
					ReadAttributes(tag, link);
				}
				else if (name == "/btn" && link != null)
				{
					Flush(ret, text, link);
					link = null;
				}
			}
			Flush(ret, text, link);
			return ret;
		}

		static void Flush(List<Segment> list, StringBuilder text, Segment link)
		{
			if (text.Length == 0)
				return;
			Segment s = link ?? new Segment(null);
			s.Text = System.Net.WebUtility.HtmlDecode(text.ToString());
			list.Add(s);
			text.Length = 0;
		}

		static void ReadAttributes(string tag, Segment s)
		{
			foreach (string part in tag.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = part.IndexOf('=');
				if (eq < 0)
					continue;
				string key = part.Substring(0, eq).ToLowerInvariant();
				string val = part.Substring(eq + 1).Trim('"', '\'');
				if (key == "id")
					s.Id = val;
				else if (key == "color")
				{
					try
					{
						s.Color = ColorTranslator.FromHtml(val);
					}
					catch (Exception)
					{
						s.Color = Color.Empty;
					}
				}
				else if (key == "style")
				{
					s.Bold = val.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0;
					s.Underline = val.IndexOf("Underline", StringComparison.OrdinalIgnoreCase) >= 0;
				}
			}
		}

		public static string GetInnerText(string ml)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Segment s in Parse(ml))
				sb.Append(s.Text);
			return sb.ToString();
		}

		/// <summary>
		/// The text of the markup, cut to the length with "..." when longer.
		/// </summary>
		public static string GetShortInnerText(string ml, int maxLength)
		{
			string s = GetInnerText(ml).Trim();
			if (maxLength > 3 && s.Length > maxLength)
				s = s.Substring(0, maxLength - 3) + "...";
			return s;
		}
	}

	/// <summary>
	/// The tab strip of a multi tab control, placed first in its panel.
	/// </summary>
	public class UltraTabSelectionControl : ToolStrip
	{
		IMultiTabMziControl m_Control;

		public UltraTabSelectionControl(IMultiTabMziControl control)
		{
			m_Control = control;
			GripStyle = ToolStripGripStyle.Hidden;
			Dock = DockStyle.None;
			TabChangeEventHandler rebuild = delegate { BuildTabControl(); };
			control.TabAdded += rebuild;
			control.TabRemoved += rebuild;
			control.TabCaptionChanged += rebuild;
			control.SelectedIndexChanged += delegate { BuildTabControl(); };
		}

		public int SelectedIndex
		{
			get { return m_Control.SelectedIndex; }
			set
			{
				if (value >= 0 && value < m_Control.TabCount && value != m_Control.SelectedIndex)
					m_Control.SelectedIndex = value;
				BuildTabControl();
			}
		}

		/// <summary>
		/// One button per tab of the control and one to add a tab.
		/// </summary>
		public void BuildTabControl()
		{
			Items.Clear();
			MziControlTabDataCollection tabs = m_Control.TabsData;
			for (int i = 0; tabs != null && i < tabs.Count; i++)
			{
				int index = i;
				ToolStripButton b = new ToolStripButton(tabs[i].Caption);
				b.Checked = i == m_Control.SelectedIndex;
				b.Click += delegate { SelectedIndex = index; };
				b.MouseUp += delegate(object s, MouseEventArgs e)
				{
					if (e.Button == MouseButtons.Middle)
						m_Control.RemoveTab(index);
				};
				Items.Add(b);
			}
			ToolStripButton add = new ToolStripButton("+");
			add.Click += delegate { m_Control.AddTab(true, null, null); };
			Items.Add(add);
		}
	}
}
