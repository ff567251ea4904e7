// Stand-in for the workstation host shell: the control interfaces, the list of [MziControl]
// control types, tab data, and the helpers that open controls in windows and tools.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using Lanralin;
using Solvelin.Ace.UI;

namespace Solvelin.Ace
{
	/// <summary>
	/// A control the shell shows in an article.
	/// </summary>
	public interface IMziControl : IMziObject, ICloneable
	{
		bool ActiveStatus { get; set; }
		bool AlwaysActive { get; }
		string Caption { get; }
		string UserCaption { get; set; }
		string ControlDisplayName { get; }
		event EventHandler CaptionChanged;
		void NotifyEvent(AceApplicationEventArgs args);
		List<ICommand> GetCurrentCommands(object caller);
		List<ILTControl> GetControlButtons();
		void MenuClick(string component, string cmd, string parm);
		bool CanAcceptDragDrop(IDataObject data);
		void DropTheDrag(object sender, DragEventArgs drgevent);
		void ApplySkin();
	}

	[Flags]
	public enum MultiTabMziControlOrientation
	{
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		All = Top | Bottom | Left | Right,
	}

	public class TabChangeEventArgs : EventArgs
	{
		public TabChangeEventArgs(int index, MziControlTabData tabData)
		{
			Index = index;
			TabData = tabData;
		}

		public int Index { get; private set; }

		public MziControlTabData TabData { get; private set; }
	}

	public delegate void TabChangeEventHandler(object sender, TabChangeEventArgs e);

	/// <summary>
	/// A control with several tabs, each holding its own values of the control's tab properties.
	/// </summary>
	public interface IMultiTabMziControl : IMziControl
	{
		bool IsMultiTab { get; }
		int TabCount { get; }
		int SelectedIndex { get; set; }
		MziControlTabDataCollection TabsData { get; }
		MultiTabMziControlOrientation Orientation { get; set; }
		void AddTab(bool select, object list, string tabCaption);
		void RemoveTab(int index);
		event TabChangeEventHandler TabAdded;
		event TabChangeEventHandler TabRemoved;
		event TabChangeEventHandler TabCaptionChanged;
		event EventHandler SelectedIndexChanged;
	}

	/// <summary>
	/// A named value of a given type. It is saved as text (through the type's converter).
	/// </summary>
	public class NamedProperty
	{
		object m_Value;
		Type m_Type;

		NamedProperty()
		{
		}

		public NamedProperty(string name, Type type, object value)
		{
			Name = name;
			m_Type = type;
			m_Value = value;
		}

		[Saveable]
		public string Name { get; private set; }

		public Type Type
		{
			get
			{
				if (m_Type == null && !string.IsNullOrEmpty(TypeName))
					m_Type = Type.GetType(TypeName, false);
				return m_Type;
			}
		}

		[Saveable]
		string TypeName
		{
			get { return m_Type == null ? m_TypeName : m_Type.FullName + ", " + m_Type.Assembly.GetName().Name; }
			set { m_TypeName = value; }
		}
		string m_TypeName;

		/// <summary>
		/// The value as saved: converted back to the type when first read after a load.
		/// </summary>
		[Saveable]
		string Text
		{
			get
			{
				if (m_Value == null || Type == null)
					return null;
				TypeConverter conv = TypeDescriptor.GetConverter(Type);
				return conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)) ? conv.ConvertToInvariantString(m_Value) : null;
			}
			set
			{
				m_Value = null;
				m_Text = value;
			}
		}
		string m_Text;

		public object Value
		{
			get
			{
				if (m_Value == null && m_Text != null && Type != null)
				{
					m_Value = TypeDescriptor.GetConverter(Type).ConvertFromInvariantString(m_Text);
					m_Text = null;
				}
				return m_Value;
			}
			set
			{
				m_Value = value;
				m_Text = null;
			}
		}
	}

	[SaveAsElement]
	public class NamedPropertyCollection : AceCollection<NamedProperty>
	{
		/// <summary>
		/// A value of the collection changed.
		/// </summary>
		public event EventHandler PropertyChanged;

		/// <summary>
		/// Sets the value of the named property (added when missing).
		/// </summary>
		public void SetValue(string name, object value)
		{
			foreach (NamedProperty p in this)
			{
				if (p.Name != name)
					continue;
				if (Equals(p.Value, value))
					return;
				p.Value = value;
				OnPropertyChanged();
				return;
			}
			Add(new NamedProperty(name, value == null ? typeof(object) : value.GetType(), value));
			OnPropertyChanged();
		}

		void OnPropertyChanged()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// A copy with the values cloned where they can be.
		/// </summary>
		public NamedPropertyCollection Clone()
		{
			NamedPropertyCollection c = new NamedPropertyCollection();
			foreach (NamedProperty p in this)
			{
				ICloneable v = p.Value as ICloneable;
				c.Add(new NamedProperty(p.Name, p.Type, v != null ? v.Clone() : p.Value));
			}
			return c;
		}
	}

	/// <summary>
	/// A tab of a multi tab control: its caption and its values.
	/// </summary>
	public class MziControlTabData : MziObjectNoId
	{
		string m_Caption;
		NamedPropertyCollection m_Properties;

		public MziControlTabData() : this(null, null)
		{
		}

		public MziControlTabData(string caption, NamedPropertyCollection properties)
		{
			m_Caption = caption;
			m_Properties = properties ?? new NamedPropertyCollection();
			m_Properties.PropertyChanged += delegate { OnPropertyChanged(); };
		}

		[Saveable]
		public override string Caption
		{
			get { return m_Caption; }
			set
			{
				if (m_Caption == value)
					return;
				m_Caption = value;
				OnPropertyChanged();
			}
		}

		[Saveable]
		public NamedPropertyCollection Properties
		{
			get { return m_Properties; }
		}

		public override object Clone()
		{
			return new MziControlTabData(m_Caption, m_Properties.Clone());
		}
	}

	/// <summary>
	/// The tabs of a multi tab control and the selected one.
	/// </summary>
	public class MziControlTabDataCollection : AceCollection<MziControlTabData>
	{
		int m_Selected;

		/// <summary>
		/// A tab's caption or values changed.
		/// </summary>
		public event EventHandler PropertyChanged;

		public event EventHandler SelectedIndexChanged;

		public int SelectedIndex
		{
			get { return m_Selected; }
			set
			{
				if (m_Selected == value)
					return;
				m_Selected = value;
				if (SelectedIndexChanged != null)
					SelectedIndexChanged(this, EventArgs.Empty);
			}
		}

		public void Add(MziControlTabData tabData, bool select)
		{
			Add(tabData);
			if (select)
				SelectedIndex = Count - 1;
		}

		protected override void OnAfterInsert(MziControlTabData item, int index)
		{
			item.PropertyChanged += HandleItemChanged;
			if (index <= m_Selected && Count > 1)
				m_Selected++;
			base.OnAfterInsert(item, index);
		}

		protected override void OnAfterRemove(MziControlTabData item, int index)
		{
			item.PropertyChanged -= HandleItemChanged;
			base.OnAfterRemove(item, index);
			if (index < m_Selected)
				m_Selected--;
			else if (index == m_Selected && Count > 0)
			{
				m_Selected = -1;
				SelectedIndex = Math.Min(index, Count - 1);
			}
		}

		void HandleItemChanged(object sender, EventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A control type offered by the shell, read from its [MziControl] attribute.
	/// </summary>
	public class MziControlDescription
	{
		MziControlAttribute m_Attribute;

		internal MziControlDescription(Type type, MziControlAttribute attribute)
		{
			Type = type;
			m_Attribute = attribute;
			foreach (ToolBarLayoutAttribute a in Attribute.GetCustomAttributes(type, typeof(ToolBarLayoutAttribute), true))
				ToolStripVisible |= a.Visible;
		}

		public Type Type { get; private set; }

		public string Name
		{
			get { return string.IsNullOrEmpty(m_Attribute.Name) ? Type.Name : m_Attribute.Name; }
		}

		public string Description
		{
			get { return m_Attribute.Description; }
		}

		public string Category
		{
			get { return m_Attribute.Category; }
		}

		public MziControlUsage Usage
		{
			get { return m_Attribute.Usage; }
		}

		public Image Image
		{
			get
			{
				try
				{
					return m_Attribute.Image;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The control declares a tool bar shown by default.
		/// </summary>
		public bool ToolStripVisible { get; private set; }

		/// <summary>
		/// A new control of the type, built with the arguments (none: the parameterless
		/// constructor); null when it cannot be built.
		/// </summary>
		public IMziControl CreateControl(params object[] args)
		{
			try
			{
				object o = args == null || args.Length == 0 ? Activator.CreateInstance(Type, true) : Activator.CreateInstance(Type, args);
				return o as IMziControl;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Cannot create control " + Type.FullName);
				return null;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Knows the control types of the program (those carrying [MziControl]) and the controls
	/// alive now.
	/// </summary>
	public class AceControlsManager
	{
		static AceControlsManager m_Instance;
		List<IMziControl> m_Loaded = new List<IMziControl>();
		Dictionary<string, MziControlDescription> m_Descriptions;
		Dictionary<string, Type> m_Types;

		public static AceControlsManager Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new AceControlsManager();
				return m_Instance;
			}
		}

		/// <summary>
		/// The controls created and not yet disposed.
		/// </summary>
		public List<IMziControl> LoadedControls
		{
			get { return m_Loaded; }
		}

		/// <summary>
		/// The descriptions of all control types offered to the user (their [MziControl] attribute
		/// not marked false nor NotUsed), by category and name.
		/// </summary>
		public List<MziControlDescription> Descriptions
		{
			get
			{
				List<MziControlDescription> list = new List<MziControlDescription>(GetDescriptions().Values);
				list.RemoveAll(x => x.Type == typeof(FRSpread)); // the spreadsheet opens with an export
				list.Sort((a, b) =>
				{
					int c = string.Compare(a.Category, b.Category, StringComparison.CurrentCulture);
					return c != 0 ? c : string.Compare(a.Name, b.Name, StringComparison.CurrentCulture);
				});
				return list;
			}
		}

		static MziControlAttribute GetAttribute(Type t)
		{
			try
			{
				return Attribute.GetCustomAttribute(t, typeof(MziControlAttribute), true) as MziControlAttribute;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The object is a control offered by the shell (not a base class marked [MziControl(false)]).
		/// </summary>
		public static bool IsMziControl(object o)
		{
			if (o == null)
				return false;
			MziControlAttribute a = GetAttribute(o.GetType());
			return a != null && a.Browsable;
		}

		/// <summary>
		/// The types of this program. Under Mono the types that need WPF fail to load; the others
		/// are still listed by the exception.
		/// </summary>
		static Type[] GetProgramTypes()
		{
			try
			{
				return typeof(AceControlsManager).Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return Array.FindAll(e.Types, t => t != null);
			}
		}

		Dictionary<string, MziControlDescription> GetDescriptions()
		{
			if (m_Descriptions != null)
				return m_Descriptions;
			Dictionary<string, MziControlDescription> d = new Dictionary<string, MziControlDescription>();
			Dictionary<string, Type> types = new Dictionary<string, Type>();
			foreach (Type t in GetProgramTypes())
			{
				if (t.FullName == null)
					continue;
				types[t.FullName] = t;
				try
				{
					if (t.IsAbstract || !typeof(IMziControl).IsAssignableFrom(t) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
						continue;
				}
				catch (Exception)
				{
					continue;
				}
				MziControlAttribute a = GetAttribute(t);
				if (a != null && a.Browsable && (a.Usage & MziControlUsage.NotUsed) == 0)
					d[t.FullName] = new MziControlDescription(t, a);
			}
			m_Types = types;
			m_Descriptions = d;
			return d;
		}

		/// <summary>
		/// A type of the program by its full name, or null.
		/// </summary>
		public Type FindType(string fullName)
		{
			GetDescriptions();
			Type t;
			return fullName != null && m_Types.TryGetValue(fullName, out t) ? t : null;
		}

		public MziControlDescription GetMziControlDescription(string fullTypeName)
		{
			MziControlDescription d;
			return fullTypeName != null && GetDescriptions().TryGetValue(fullTypeName, out d) ? d : null;
		}

		public MziControlDescription GetMziControlDescription(Type type)
		{
			return type == null ? null : GetMziControlDescription(type.FullName);
		}

		public MziControlDescription GetMziControlDescription(IMziControl control)
		{
			return control == null ? null : GetMziControlDescription(control.GetType());
		}

		/// <summary>
		/// A new control of the named type (any control type of the program), or null.
		/// </summary>
		public IMziControl CreateControl(string fullTypeName)
		{
			MziControlDescription d = GetMziControlDescription(fullTypeName);
			if (d != null)
				return d.CreateControl();
			Type t = FindType(fullTypeName);
			if (t == null || t.IsAbstract || !typeof(IMziControl).IsAssignableFrom(t))
			{
				Logger.WriteWarning("No control type {0}", fullTypeName);
				return null;
			}
			try
			{
				return Activator.CreateInstance(t, true) as IMziControl;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Cannot create control " + fullTypeName);
				return null;
			}
		}

		/// <summary>
		/// Saves the control (or, when asked, its whole article) as an article file in the user's
		/// Templates folder, under a name the user picks.
		/// </summary>
		public void SaveAsTemplate(IMziControl control, bool wholeArticle)
		{
			if (control == null)
				return;
			string folder = AceFile.Instance.CreateUserFolder(null, "Templates");
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = "Templates (*.template)|*.template|All files (*.*)|*.*";
				dlg.InitialDirectory = folder;
				dlg.DefaultExt = "template";
				dlg.OverwritePrompt = true;
				dlg.FileName = MLRenderer.GetInnerText(control.ControlDisplayName);
				IWin32Window owner = MziGui.Application == null ? null : MziGui.Application.AceBar;
				if (dlg.ShowDialog(owner) != DialogResult.OK || string.IsNullOrEmpty(dlg.FileName))
					return;
				SaveTemplate(control, wholeArticle, dlg.FileName);
			}
		}

		internal void SaveTemplate(IMziControl control, bool wholeArticle, string fileName)
		{
			XmlDocument doc = new XmlDocument();
			MziArticle article = MziArticle.GetArticle(control as Control);
			if (wholeArticle && article != null)
			{
				doc.AppendChild(article.GetXmlElement(doc));
			}
			else
			{
				XmlElement el = doc.CreateElement("Article");
				el.SetAttribute("SelectedIndex", "0");
				XmlElement view = doc.CreateElement("View");
				view.SetAttribute("Type", control.GetType().FullName);
				view.AppendChild(control.GetXmlElement(doc, SaveableOption.Default));
				el.AppendChild(view);
				doc.AppendChild(el);
			}
			try
			{
				doc.Save(fileName);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Cannot save template " + fileName);
				AceMessageBox.Show("תבנית", "שמירת התבנית נכשלה");
				return;
			}
			AceControlBase acb = control as AceControlBase;
			if (acb != null)
			{
				acb.TemplateFile = System.IO.Path.GetFileName(fileName);
				acb.TemplateTime = DateTime.Now;
			}
		}
	}

	/// <summary>
	/// Opens controls in floating windows and tools, and other services of the shell.
	/// </summary>
	public static class MziControlHelper
	{
		static IMziControl m_Active;

		/// <summary>
		/// The control made active last (see SetActive).
		/// </summary>
		public static IMziControl ActiveControl
		{
			get { return m_Active; }
		}

		internal static void Forget(IMziControl control)
		{
			if (m_Active == control)
				m_Active = null;
		}

		public static IMziControl OpenFloating(Type type)
		{
			return OpenFloating(type, Size.Empty);
		}

		/// <summary>
		/// Opens a control of the type in a window taking the given parts of the screen.
		/// </summary>
		public static IMziControl OpenFloating(Type type, double widthPart, double heightPart)
		{
			Rectangle area = Screen.FromPoint(Cursor.Position).WorkingArea;
			return OpenFloating(type, new Size((int)(area.Width * widthPart), (int)(area.Height * heightPart)));
		}

		public static IMziControl OpenFloating(string fullTypeName, Size size)
		{
			MziControlDescription d = AceControlsManager.Instance.GetMziControlDescription(fullTypeName);
			if (d == null)
			{
				Logger.WriteWarning("OpenFloating: no control {0}", fullTypeName);
				return null;
			}
			return OpenFloating(d.Type, size);
		}

		static IMziControl OpenFloating(Type type, Size size)
		{
			// A tool of the work bar only (it shows the hot control's data) opens as a tool.
			MziControlDescription d = AceControlsManager.Instance.GetMziControlDescription(type);
			if (d != null && d.Usage == MziControlUsage.MziWorkBar)
				return DrawnPanel.Open(d, null);
			IMziControl c = AceControlsManager.Instance.CreateControl(type.FullName);
			if (c == null)
				return null;
			return OpenFloatingControl(c, size, false);
		}

		public static IMziControl OpenFloatingControl(IMziControl control)
		{
			return OpenFloatingControl(control, Size.Empty, false);
		}

		/// <summary>
		/// Shows the control in a new floating window (of the application's mesh) and activates it;
		/// a hidden window is kept minimized and out of the task bar. The inflation sets control,
		/// whose page waits for the host, is then started on its page.
		/// </summary>
		public static IMziControl OpenFloatingControl(IMziControl control, Size size, bool hidden)
		{
			if (control == null)
				return null;
			Control c = control as Control;
			if (c != null && !size.IsEmpty)
				c.Size = size;
			MziArticle article = new MziArticle();
			article.InternalAddMziControl(control, -1, true);
			MziFrameWin.Open(null, article, hidden);
			article.ActivateSelected();
			SetActive(c);
			if (control is InfSetControl)
				((InfSetControl)control).StartNavigate();
			return control;
		}

		/// <summary>
		/// Shows the control in a new floating window of the mesh.
		/// </summary>
		public static void ShowFloatingArticle(MziMesh mesh, IMziControl control)
		{
			MziArticle article = new MziArticle();
			article.InternalAddMziControl(control, -1, true);
			MziNotebook.OpenFloatingArticle(mesh, article, true);
		}

		/// <summary>
		/// Adds a new control of the description to the panel's article and drops the data on it.
		/// </summary>
		public static IMziControl AddNewControl(MziSplitterPanel panel, MziControlDescription description, IDataObject data)
		{
			if (panel == null || description == null)
				return null;
			IMziControl c = description.CreateControl();
			if (c == null)
				return null;
			panel.AddControl(c);
			MziArticle article = panel.Control as MziArticle;
			if (article != null)
				article.ActivateSelected();
			if (data != null && c.CanAcceptDragDrop(data))
				c.DropTheDrag(panel, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy));
			return c;
		}

		public static IMziControl OpenTool(Type type)
		{
			return DrawnPanel.Open(AceControlsManager.Instance.GetMziControlDescription(type), null);
		}

		/// <summary>
		/// Shows the tool of the description for the requesting control.
		/// </summary>
		public static IMziControl OpenTool(Control requester, MziControlDescription description)
		{
			return DrawnPanel.Open(description, requester);
		}

		/// <summary>
		/// Makes the control the selected and active one of its article, and its article the hot
		/// one of its mesh; the other tabs of the article hear of it.
		/// </summary>
		public static void SetActive(Control c)
		{
			if (c == null)
				return;
			IMziControl control = c as IMziControl ?? AceControlBase.GetMziControl(c);
			MziArticle article = MziArticle.GetArticle(c);
			if (control == null || article == null)
				return;
			int index = article.ControlViewCollection.FindIndex(v => v.MziControl == control);
			article.SelectView(index);
			article.ActivateSelected();
			if (DrawnPanel.GetDrawnPanel(article) == null)
			{
				MziMesh mesh = MziMesh.GetMesh(article);
				if (mesh != null)
					mesh.HotArticle = article;
			}
			if (m_Active == control || MziGui.Application == null)
				return;
			m_Active = control;
			List<IMziControl> others = new List<IMziControl>();
			foreach (MziControlView v in article.ControlViewCollection)
				if (v.MziControl != control)
					others.Add(v.MziControl);
			MziGui.Application.FireEvent(new AceApplicationEventArgs(AceApplicationEventType.MziActiveControlChanged, control, article), others);
		}

		/// <summary>
		/// Shows the tool bars of the control.
		/// </summary>
		public static void SetToolStripVisible(IMziControl control)
		{
			MziControlPanel panel = MziControlPanel.GetMziControlPanel(control as Control);
			if (panel != null)
				panel.View.ToolsVisible = true;
		}

		/// <summary>
		/// The clipboard holds a saved control or article.
		/// </summary>
		public static bool CanPaste()
		{
			if (!Clipboard.ContainsText())
				return false;
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(Clipboard.GetText());
			}
			catch (Exception)
			{
				return false;
			}
			string name = XmlConvert.DecodeName(doc.DocumentElement.Name);
			Type t = AceControlsManager.Instance.FindType(name);
			return name == "Article" || (t != null && typeof(IMziControl).IsAssignableFrom(t));
		}

		/// <summary>
		/// A colour as written in link markup: #RRGGBB.
		/// </summary>
		public static string Color2LinkString(Color c)
		{
			return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
		}

		/// <summary>
		/// The mesh of the window at the screen point, else the application's mesh.
		/// </summary>
		public static MziMesh GetMeshAtPoint(Point screenPoint)
		{
			if (MziGui.Application != null)
			{
				foreach (MziNotebook nb in MziGui.Application.WindowCollection)
				{
					MziMesh mesh = nb.SelectedPageView == null ? null : nb.SelectedPageView.MziMesh;
					if (mesh == null)
						continue;
					foreach (MziFrameWin win in mesh.AceFrameWinCollection)
						if (win.Visible && win.Bounds.Contains(screenPoint))
							return mesh;
					if (nb.Visible && nb.Bounds.Contains(screenPoint))
						return mesh;
				}
			}
			return MziMesh.Default;
		}

		/// <summary>
		/// What the style dialog styles for the object: the control it belongs to, else the object.
		/// </summary>
		public static object GetObjectToStyle(object obj)
		{
			MziArticle article = obj as MziArticle;
			if (article != null)
				return (object)article.GetSelectedControl() ?? article;
			Control c = obj as Control;
			if (c != null)
			{
				AceControlBase acb = AceControlBase.GetMziControl(c);
				if (acb != null)
					return acb;
			}
			return obj;
		}

		/// <summary>
		/// The loaded controls of the type name that are shown now.
		/// </summary>
		public static List<IMziControl> GetVisibleControls(string typeName)
		{
			List<IMziControl> ret = new List<IMziControl>();
			foreach (IMziControl c in AceControlsManager.Instance.LoadedControls.ToArray())
			{
				Control ctl = c as Control;
				if (c.GetType().Name != typeName || ctl == null || ctl.IsDisposed || !ctl.Visible)
					continue;
				Form f = ctl.FindForm();
				if (f != null && f.Visible)
					ret.Add(c);
			}
			return ret;
		}
	}
}

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Shows a control in a property grid as its display name, with its properties expandable.
	/// </summary>
	public class MziControlTypeConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			IMziControl c = value as IMziControl;
			if (c != null && destinationType == typeof(string))
			{
				string caption = MLRenderer.GetInnerText(c.UserCaption ?? c.Caption);
				return string.IsNullOrEmpty(caption) ? c.ControlDisplayName : c.ControlDisplayName + " - " + caption;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
