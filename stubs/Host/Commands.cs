// Stand-in for the workstation host shell: commands, their menu items and tool bar buttons, the
// context menus of the controls (read from a menu definition) and the menu/tool bar renderers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Lanralin;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// An action offered in a menu or a tool bar.
	/// </summary>
	public interface ICommand
	{
		string Text { get; }
		Image Image { get; }
		bool Enabled { get; }
		bool Visible { get; }
		/// <summary>
		/// The tool bar the command goes to; null for the main one.
		/// </summary>
		string ToolbarName { get; }
		IList<ICommand> SubCommands { get; }
		/// <summary>
		/// Raised when the text, image or state changed.
		/// </summary>
		event EventHandler Changed;
		void Execute();
	}

	/// <summary>
	/// A command that calls a method of a target object with fixed arguments. The image is an
	/// Image or an image name (see ImageLoader).
	/// </summary>
	public class AceSimpleCommand : ICommand
	{
		string m_Text;
		object m_Image;
		object m_Target;
		string m_Method;
		object[] m_Args;
		bool m_Enabled = true;
		bool m_Visible = true;
		List<ICommand> m_SubCommands = new List<ICommand>();

		public AceSimpleCommand(string text, object image, object target, string method, params object[] args)
		{
			m_Text = text;
			m_Image = image;
			m_Target = target;
			m_Method = method;
			m_Args = args ?? new object[0];
		}

		public string Text
		{
			get { return m_Text; }
			set
			{
				m_Text = value;
				OnChanged();
			}
		}

		public Image Image
		{
			get
			{
				string name = m_Image as string;
				if (name != null)
					m_Image = ImageLoader.LoadOrNull(name, false);
				return m_Image as Image;
			}
			set
			{
				m_Image = value;
				OnChanged();
			}
		}

		public bool Enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				OnChanged();
			}
		}

		public bool Visible
		{
			get { return m_Visible; }
			set
			{
				if (m_Visible == value)
					return;
				m_Visible = value;
				OnChanged();
			}
		}

		public string ToolbarName { get; set; }

		public IList<ICommand> SubCommands
		{
			get { return m_SubCommands; }
		}

		public void AddSubCommand(ICommand command)
		{
			m_SubCommands.Add(command);
			OnChanged();
		}

		public event EventHandler Changed;

		void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Calls the target's method (public or not) that takes the command's arguments.
		/// </summary>
		public void Execute()
		{
			if (m_Target == null || string.IsNullOrEmpty(m_Method) || !m_Enabled)
				return;
			MethodInfo mi = FindMethod(m_Target.GetType(), m_Method, m_Args);
			if (mi == null)
			{
				Logger.WriteError("Command {0}: no method {1}.{2} for {3} arguments", m_Text, m_Target.GetType().Name, m_Method, m_Args.Length);
				return;
			}
			try
			{
				mi.Invoke(m_Target, m_Args);
			}
			catch (TargetInvocationException e)
			{
				Logger.WriteException(e.InnerException ?? e, "Command " + m_Text + " failed");
			}
		}

		static MethodInfo FindMethod(Type type, string name, object[] args)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name)
						continue;
					ParameterInfo[] pars = mi.GetParameters();
					if (pars.Length != args.Length)
						continue;
					bool fits = true;
					for (int i = 0; i < pars.Length && fits; i++)
						fits = args[i] == null ? !pars[i].ParameterType.IsValueType : pars[i].ParameterType.IsInstanceOfType(args[i]);
					if (fits)
						return mi;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Opens the style dialog for an object.
	/// </summary>
	public class ShowStyleEditorCommand : AceSimpleCommand
	{
		public ShowStyleEditorCommand(object target)
			: base(Locale.GetString("סגנון..."), "Solvelin.Ace.UI.Resources.skin.png;Mzi", MziGui.Application, "ShowStyleDialog", target)
		{
		}
	}

	/// <summary>
	/// Opens the properties of an object.
	/// </summary>
	public class ShowPropertiesCommand : AceSimpleCommand
	{
		public ShowPropertiesCommand(object target)
			: base(Locale.GetString("מאפיינים..."), "Solvelin.Ace.UI.Resources.properties.png;Mzi", MziGui.Application, "ShowPropertiesForObject", target)
		{
		}
	}

	/// <summary>
	/// A menu item showing a command; a command with sub commands opens a sub menu.
	/// </summary>
	public class CommandToolStripMenuItem : ToolStripMenuItem
	{
		public CommandToolStripMenuItem(ICommand command)
		{
			Command = command;
			foreach (ICommand sub in command.SubCommands)
				DropDownItems.Add(new CommandToolStripMenuItem(sub));
			ObjectBrowser.Bind(this, command);
		}

		public ICommand Command { get; private set; }

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (Command.SubCommands.Count == 0)
				Command.Execute();
		}
	}

	/// <summary>
	/// Makes menu items and tool bar buttons of commands.
	/// </summary>
	public static class ObjectBrowser
	{
		public static ToolStripItem ToolStripItemFromCommand(ICommand command)
		{
			return ToolStripItemFromCommand(command, false);
		}

		/// <summary>
		/// A menu item, or for a tool bar a button (a drop-down button for a command with sub
		/// commands).
		/// </summary>
		public static ToolStripItem ToolStripItemFromCommand(ICommand command, bool forToolBar)
		{
			if (!forToolBar)
				return new CommandToolStripMenuItem(command);
			ToolStripItem item;
			if (command.SubCommands.Count > 0)
			{
				ToolStripDropDownButton b = new ToolStripDropDownButton();
				foreach (ICommand sub in command.SubCommands)
					b.DropDownItems.Add(new CommandToolStripMenuItem(sub));
				item = b;
			}
			else
			{
				item = new ToolStripButton();
				item.Click += delegate { command.Execute(); };
			}
			Bind(item, command);
			item.ToolTipText = command.Text;
			return item;
		}

		/// <summary>
		/// Keeps the item's text, image, enabled and visible state in step with the command.
		/// </summary>
		internal static void Bind(ToolStripItem item, ICommand command)
		{
			EventHandler update = delegate
			{
				item.Text = command.Text;
				item.Image = command.Image;
				item.Enabled = command.Enabled;
				item.Visible = command.Visible;
				if (!(item is ToolStripMenuItem))
					item.DisplayStyle = item.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
			};
			update(null, EventArgs.Empty);
			command.Changed += update;
			item.Disposed += delegate { command.Changed -= update; };
		}
	}

	/// <summary>
	/// A right-to-left context menu painted with the menu styles of the skin.
	/// </summary>
	public class ContextMenuStripExt : ContextMenuStrip
	{
		public ContextMenuStripExt()
		{
			RightToLeft = RightToLeft.Yes;
			Renderer = LanralinMenuManager.Instance.CreateMenuRenderer();
		}

		protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
		{
			base.OnOpening(e);
			Font = LanralinMenuManager.Instance.DrawStyle.Font;
		}
	}

	/// <summary>
	/// Paints a menu with the given styles: normal items, the item under the mouse, checked
	/// items and the border.
	/// </summary>
	public class MenuToolStripRenderer : ToolStripProfessionalRenderer
	{
		DrawStyle m_Checked;
		DrawStyle m_Selected;
		DrawStyle m_Normal;
		DrawStyle m_Border;

		public MenuToolStripRenderer(DrawStyle checkedStyle, DrawStyle selectedStyle, DrawStyle normalStyle, DrawStyle borderStyle)
		{
			m_Checked = checkedStyle;
			m_Selected = selectedStyle;
			m_Normal = normalStyle;
			m_Border = borderStyle;
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			using (SolidBrush b = new SolidBrush(m_Normal.BackColor))
				e.Graphics.FillRectangle(b, e.AffectedBounds);
		}

		protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
		{
			using (SolidBrush b = new SolidBrush(m_Normal.BackColor))
				e.Graphics.FillRectangle(b, e.AffectedBounds);
		}

		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			ToolStripMenuItem mi = e.Item as ToolStripMenuItem;
			DrawStyle ds = e.Item.Selected && e.Item.Enabled ? m_Selected : mi != null && mi.Checked ? m_Checked : m_Normal;
			using (SolidBrush b = new SolidBrush(ds.BackColor))
				e.Graphics.FillRectangle(b, new Rectangle(Point.Empty, e.Item.Size));
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			ToolStripMenuItem mi = e.Item as ToolStripMenuItem;
			DrawStyle ds = e.Item.Selected ? m_Selected : mi != null && mi.Checked ? m_Checked : m_Normal;
			if (e.Item.Enabled)
				e.TextColor = ds.ForeColor;
			base.OnRenderItemText(e);
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			using (Pen p = new Pen(m_Border.ForeColor))
				e.Graphics.DrawRectangle(p, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
		}
	}

	/// <summary>
	/// Paints the tool bars of the controls with the skin's tool bar style.
	/// </summary>
	public class MziToolStripRenderer : ToolStripProfessionalRenderer
	{
		static DrawStyle s_Style;

		/// <summary>
		/// The skin changed: the style is read again on the next paint.
		/// </summary>
		public static void OnSkinChanged()
		{
			s_Style = null;
		}

		static DrawStyle Style
		{
			get
			{
				if (s_Style == null)
					s_Style = LanralinMenuManager.GetSkinStyle("ToolBar");
				return s_Style;
			}
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			using (SolidBrush b = new SolidBrush(Style.BackColor))
				e.Graphics.FillRectangle(b, e.AffectedBounds);
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			if (e.Item.Enabled)
				e.TextColor = Style.ForeColor;
			base.OnRenderItemText(e);
		}
	}

	/// <summary>
	/// The context menus of the controls. A menu is built for an object and a component (an
	/// area of the control) from the menu definition: the user's Menus.ace when there is one,
	/// else the built-in one. &lt;Menu Type="class name" Component=".."&gt; holds &lt;Item
	/// Text=".." Command="Cmd(parm)" If=".."/&gt;, &lt;Item Text=".." Items="method"/&gt; (a sub
	/// menu from a method returning name/command/text/image/enabled entries) and
	/// &lt;Separator/&gt;. The menus of the object's class come first, then those of its base
	/// classes. &lt;Symbol Name=".." Command=".."/&gt; maps symbols to commands.
	/// </summary>
	public class LanralinMenuManager
	{
		public delegate void MenuClickDelegate(string component, string cmd, string parm);

		const string MenusFile = "Menus.ace";
		const string DefaultMenus =
			"<Menus>" +
			"<Menu Type='ItemChooser' Component='Item'><Item Text='פתח' Items='GetSingleItemControlsType'/><Item Text='פתח לענף' Items='GetMultiItemControlsType'/>" +
			"<Item Text='מצא בטבלה' Command='FindInGrid'/><Item Text='העתק סמל' Command='CopyStringToClipboard'/></Menu>" +
			"<Menu Type='ItemChooser' Component='Chain'><Item Text='פתח' Items='GetMultiItemControlsType'/><Item Text='סגור ענף' Command='collapseItem'/></Menu>" +
			"<Menu Type='ItemChooser' Component='Empty'><Item Text='נקה חיפוש' Command='Clear'/></Menu>" +
			"<Menu Type='FieldChooser'><Item Text='נקה חיפוש' Command='Clear'/><Item Text='העתק סמל' Command='CopyStringToClipboard'/>" +
			"<Item Text='מאפייני שדה' Command='UserFieldProperties' If='AnySelectedField,=,True'/><Item Text='איחסון XML חדש' Command='CreateXmlStorage'/>" +
			"<Item Text='איחסון Excel חדש' Command='CreateXlsStorage'/><Item Text='נוסחה חדשה' Command='CreateUDFields'/>" +
			"<Item Text='ערוך שדה' Command='EditStorageField' If='AnySelectedStorageField,=,True'/><Item Text='הוסף שדה לאיחסון' Command='AddFieldToStorage' If='AnySelectedStorageField,=,True'/>" +
			"<Item Text='הסר שדה מהאיחסון' Command='RemoveStorageField' If='AnySelectedEditableField,=,True'/><Item Text='מחק איחסון' Command='DeleteStorage' If='AnySelectedStorageField,=,True'/></Menu>" +
			"<Menu Type='ClusterControl'><Item Text='שנה אופרטור' Items='GetOperators' If='IsSelContainsFilter,=,False'/>" +
			"<Item Text='מחק שורות' Command='DeleteItemsByIndex'/><Item Text='נקה אוכלוסיה' Command='DeleteCluster'/>" +
			"<Item Text='חתך' Command='ShowFilter'/><Item Text='טען' Command='LoadCluster'/><Item Text='שמור' Command='SaveCluster'/><Item Text='שמור בשם' Command='SaveAsCluster'/></Menu>" +
			"<Menu Type='ParamChooser'><Item Text='פרמטר חדש' Command='DefineParam'/><Item Text='ערוך' Command='EditParam'/><Item Text='מחק' Command='DeleteParam'/></Menu>" +
			"<Menu Type='MessagesSourceChooser'><Item Text='קבוצה חדשה' Command='AddGroup'/><Item Text='שנה שם' Command='RenameItem'/><Item Text='מחק' Command='DeleteItem'/>" +
			"<Item Text='שחזר מקורות ברירת מחדל' Command='ServerFeeds' If='ManagerActive,=,True'/></Menu>" +
			"<Menu Type='AceMessagesControl'><Item Text='פתח הודעה' Command='OpenMessage' If='HasSelected,=,True'/><Item Text='סמן כנקראה' Command='MarkRead' If='HasSelected,=,True'/>" +
			"<Item Text='סמן כלא נקראה' Command='MarkUnread' If='HasSelected,=,True'/><Item Text='הרחב הכל' Command='ExpandAll' If='IsAllExpanded,=,False'/><Item Text='כווץ הכל' Command='CollapseAll' If='IsAllCollapsed,=,False'/></Menu>" +
			"<Menu Type='AceRTControlBase'><Item Text='פרטי נייר' Command='ExpandItem'/><Item Text='הודעות לנייר' Command='ShowItemRssMessages'/>" +
			"<Item Text='ניירות קשורים' Items='GetRelatedItems'/>" +
			"<Item Text='התראות לנייר' Items='GetItemAlerts'/><Item Text='התראה חדשה' Items='GetAlertTemplates'/>" +
			"<Item Text='העתק סמל' Command='CopyItemToClipboard'/><Item Text='העתק מזהה אוכלוסיה' Command='CopyClusterId'/></Menu>" +
			"<Menu Type='AceControlBase'><Item Text='מאפיינים' Command='Properties'/><Item Text='סגנון' Command='Style'/><Item Text='צבעים' Command='StyleCR'/>" +
			"<Separator/><Item Text='הדפס' Command='Print'/><Item Text='העתק כתמונה' Command='CopyAsImage'/><Item Text='שמור כתמונה' Command='SaveAsImage'/></Menu>" +
			"</Menus>";

		static LanralinMenuManager m_Instance;
		XmlDocument m_Menus;
		ContextMenuStrip m_Opened;

		public static LanralinMenuManager Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new LanralinMenuManager();
				return m_Instance;
			}
		}

		XmlDocument Menus
		{
			get
			{
				if (m_Menus != null)
					return m_Menus;
				XmlDocument doc = new XmlDocument();
				bool read = false;
				try
				{
					read = AceFile.Instance.FileExists(null, MenusFile) && AceFile.Instance.TryReadUserXmlFile(null, doc, MenusFile);
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "Cannot read " + MenusFile);
				}
				if (!read || doc.DocumentElement == null)
					doc.LoadXml(DefaultMenus);
				m_Menus = doc;
				return doc;
			}
		}

		/// <summary>
		/// A style of the shell's skin ("Menu", "ToolBar", ...); the system colours when the skin
		/// cannot give one.
		/// </summary>
		internal static DrawStyle GetSkinStyle(string element)
		{
			try
			{
				return AceSkinManager.Instance.CurrentSkin.GetDrawStyle("Mzi", null, element, null, null) ?? new DrawStyle();
			}
			catch (Exception)
			{
				return new DrawStyle();
			}
		}

		public DrawStyle DrawStyle
		{
			get { return GetSkinStyle("Menu"); }
		}

		public DrawStyle CheckedDrawStyle
		{
			get { return GetSkinStyle("MenuChecked"); }
		}

		public DrawStyle SelectedDrawStyle
		{
			get { return GetSkinStyle("MenuSelected"); }
		}

		public DrawStyle BorderStyle
		{
			get { return GetSkinStyle("MenuBorder"); }
		}

		public ToolStripRenderer CreateMenuRenderer()
		{
			return new MenuToolStripRenderer(CheckedDrawStyle, SelectedDrawStyle, DrawStyle, BorderStyle);
		}

		public void CloseOpenedMenu()
		{
			if (m_Opened != null && !m_Opened.IsDisposed && m_Opened.Visible)
				m_Opened.Close();
			m_Opened = null;
		}

		public void ShowMenu(Control c, string component, Point at, MenuClickDelegate click)
		{
			ShowMenu(c, c, component, at, click);
		}

		/// <summary>
		/// Shows the menu of the object for the component at the point of the control.
		/// </summary>
		public void ShowMenu(Control c, object obj, string component, Point at, MenuClickDelegate click)
		{
			if (c == null || obj == null)
				return;
			if (MziGui.Application != null)
				MziGui.Application.FireEvent(new AceApplicationEventArgs(AceApplicationEventType.BeforeShowContextMenu, DrawnPanel.GetDrawnPanel(c), obj), null);
			ContextMenuStripExt menu = new ContextMenuStripExt();
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				foreach (XmlElement m in Menus.DocumentElement.SelectNodes("Menu"))
				{
					string comp = m.GetAttribute("Component");
					if (m.GetAttribute("Type") != t.Name || (comp.Length > 0 && comp != component))
						continue;
					if (menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is ToolStripSeparator))
						menu.Items.Add(new ToolStripSeparator());
					AddItems(menu.Items, m, obj, component, click);
				}
			}
			if (menu.Items.Count == 0)
			{
				menu.Dispose();
				return;
			}
			CloseOpenedMenu();
			m_Opened = menu;
			menu.Closed += delegate { menu.BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(c, at);
		}

		void AddItems(ToolStripItemCollection items, XmlElement menu, object obj, string component, MenuClickDelegate click)
		{
			foreach (XmlNode node in menu.ChildNodes)
			{
				XmlElement el = node as XmlElement;
				if (el == null)
					continue;
				if (el.Name == "Separator")
				{
					items.Add(new ToolStripSeparator());
					continue;
				}
				if (el.Name != "Item" || !Check(obj, el.GetAttribute("If")))
					continue;
				ToolStripMenuItem mi = new ToolStripMenuItem(el.GetAttribute("Text"));
				string image = el.GetAttribute("Image");
				if (image.Length > 0)
					mi.Image = ImageLoader.LoadOrNull(image, false);
				string source = el.GetAttribute("Items");
				if (source.Length > 0)
				{
					AddDynamicItems(mi.DropDownItems, obj, source, component, click);
					if (mi.DropDownItems.Count == 0)
						continue;
				}
				else
				{
					string cmd = el.GetAttribute("Command");
					mi.Click += delegate { PerformMenuClick(component, Point.Empty, cmd, click); };
				}
				items.Add(mi);
			}
		}

		/// <summary>
		/// Items from a method of the object returning entries with name, command, text, image
		/// and enabled.
		/// </summary>
		void AddDynamicItems(ToolStripItemCollection items, object obj, string method, string component, MenuClickDelegate click)
		{
			MethodInfo mi = obj.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (mi == null)
				return;
			IEnumerable list;
			try
			{
				list = mi.Invoke(obj, null) as IEnumerable;
			}
			catch (TargetInvocationException e)
			{
				Logger.WriteException(e.InnerException ?? e, "Menu items " + method);
				return;
			}
			if (list == null)
				return;
			foreach (object o in list)
			{
				IDictionary<string, object> d = o as IDictionary<string, object>;
				if (d == null)
					continue;
				object text, cmd, image, enabled;
				d.TryGetValue("text", out text);
				d.TryGetValue("command", out cmd);
				ToolStripMenuItem item = new ToolStripMenuItem(Convert.ToString(text));
				if (d.TryGetValue("image", out image))
					item.Image = image as Image ?? ImageLoader.LoadOrNull(image as string, false);
				if (d.TryGetValue("enabled", out enabled) && enabled is bool)
					item.Enabled = (bool)enabled;
				string command = Convert.ToString(cmd);
				item.Click += delegate { PerformMenuClick(component, Point.Empty, command, click); };
				items.Add(item);
			}
		}

		/// <summary>
		/// A menu condition: empty is true; "a,op,b" goes to the object's EvalProperty, a name to
		/// its GetProperty(name) or to the property itself; "!" negates.
		/// </summary>
		static bool Check(object obj, string cond)
		{
			if (string.IsNullOrEmpty(cond))
				return true;
			if (cond.StartsWith("!"))
				return !Check(obj, cond.Substring(1));
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			MethodInfo mi = obj.GetType().GetMethod(cond.Contains(",") ? "EvalProperty" : "GetProperty", flags, null, new Type[] { typeof(string) }, null);
			try
			{
				if (mi != null && mi.ReturnType == typeof(bool))
					return (bool)mi.Invoke(obj, new object[] { cond });
			}
			catch (TargetInvocationException e)
			{
				Logger.WriteException(e.InnerException ?? e, "Menu condition " + cond);
				return false;
			}
			return Equals(GetPropertyValue(obj, cond), true);
		}

		/// <summary>
		/// The command the menu definition gives a symbol.
		/// </summary>
		public bool TryGetSymbolCommand(string symbol, out string cmd)
		{
			cmd = null;
			if (string.IsNullOrEmpty(symbol))
				return false;
			foreach (XmlElement el in Menus.DocumentElement.SelectNodes("Symbol"))
			{
				if (string.Equals(el.GetAttribute("Name"), symbol, StringComparison.OrdinalIgnoreCase))
				{
					cmd = el.GetAttribute("Command");
					return cmd.Length > 0;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs a menu command written "Cmd" or "Cmd(parm)".
		/// </summary>
		public void PerformMenuClick(string component, Point pt, string cmd, MenuClickDelegate click)
		{
			if (string.IsNullOrEmpty(cmd) || click == null)
				return;
			string parm = null;
			int open = cmd.IndexOf('(');
			if (open > 0 && cmd.EndsWith(")"))
			{
				parm = cmd.Substring(open + 1, cmd.Length - open - 2);
				cmd = cmd.Substring(0, open);
			}
			click(component, cmd.Trim(), parm);
		}

		/// <summary>
		/// The value of a property (a dotted path of properties) of the object, or null.
		/// </summary>
		public static object GetPropertyValue(object obj, string prop)
		{
			if (obj == null || string.IsNullOrEmpty(prop))
				return null;
			object o = obj;
			foreach (string part in prop.Trim().Split('.'))
			{
				if (o == null)
					return null;
				PropertyInfo pi = null;
				for (Type t = o.GetType(); t != null && pi == null; t = t.BaseType)
					pi = t.GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly, null, null, Type.EmptyTypes, null);
				if (pi == null || !pi.CanRead)
					return null;
				try
				{
					o = pi.GetValue(o, null);
				}
				catch (TargetInvocationException)
				{
					return null;
				}
			}
			return o;
		}
	}
}
