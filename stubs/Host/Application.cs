// Stand-in for the workstation host shell: the application object, its options base and MziGui.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Lanralin;
using Solvelin.Ace.UI;

// Namespaces of the host that some files import without using anything from them.
namespace Mzi { }
namespace Mzi.Application { }
namespace Solvelin.Mzi { }
namespace MziGui { }
namespace MziBarHelperTypes { }
namespace Aochs.MziTrees { }
namespace Welvavel.Ocrn.MziViews.Manishtree { }
namespace AccessorsCollections { }

namespace Solvelin.Ace
{
	/// <summary>
	/// The host application as the controls see it.
	/// </summary>
	public interface IApplication
	{
		XMziBar AceBar { get; }
		MziApplicationOptions Options { get; set; }
		string Caption { get; }
		bool IsXChange { get; }
		bool SilentMode { get; }
		bool SuspendDesktopAlerts { get; set; }
		MziZoneCollection ZoneCollection { get; }
		MziNotebookCollection WindowCollection { get; }
		AceControlsManager AceControlsManager { get; }
		event AceApplicationEventHandler AceApplicationEvent;
		event SkinEventHandler CurrentSkinChanged;
		/// <summary>
		/// Raises the event to the listeners, then hands it to each given control.
		/// </summary>
		void FireEvent(AceApplicationEventArgs args, IEnumerable<IMziControl> controls);
		DrawStyle GetDrawStyle(object o);
		DrawStyle GetDrawStyle(string element);
		void ShowStyleDialog(object o);
		void ShowColorRefDialog(object o);
		void ShowPropertiesForObject(object o);
		object GetProperty(string name);
	}

	/// <summary>
	/// The application of the stand-in shell: one zone holding one notebook (a window with one
	/// page), the bar used to reach the UI thread, and the options set by the program.
	/// </summary>
	public class StandInApplication : IApplication
	{
		XMziBar m_Bar;
		MziApplicationOptions m_Options;
		MziZoneCollection m_Zones = new MziZoneCollection();

		public StandInApplication(XMziBar bar)
		{
			if (bar == null)
				throw new ArgumentNullException("bar");
			m_Bar = bar;
			MziZone zone = new MziZone("Main");
			m_Zones.Add(zone);
			zone.AddNotebook(new MziNotebook());
		}

		public XMziBar AceBar
		{
			get { return m_Bar; }
		}

		/// <summary>
		/// Setting the options announces OptionsSet to the listeners.
		/// </summary>
		public MziApplicationOptions Options
		{
			get { return m_Options; }
			set
			{
				if (ReferenceEquals(m_Options, value))
					return;
				m_Options = value;
				FireEvent(new AceApplicationEventArgs(AceApplicationEventType.OptionsSet, value), null);
			}
		}

		public string Caption
		{
			get { return m_Bar.Text; }
		}

		public bool IsXChange
		{
			get { return false; }
		}

		/// <summary>
		/// When set, the application shows no desktop alerts at all.
		/// </summary>
		public bool SilentMode { get; set; }

		public bool SuspendDesktopAlerts { get; set; }

		public MziZoneCollection ZoneCollection
		{
			get { return m_Zones; }
		}

		public MziNotebookCollection WindowCollection
		{
			get
			{
				MziNotebookCollection all = new MziNotebookCollection();
				foreach (MziZone zone in m_Zones)
					foreach (MziNotebookView view in zone.WindowViewCollection)
						all.Add(view.MziNotebook);
				return all;
			}
		}

		/// <summary>
		/// The notebook of the selected zone that holds the floating windows opened without a
		/// notebook of their own.
		/// </summary>
		public MziNotebook Notebook
		{
			get { return m_Zones.SelectedZone.WindowViewCollection[0].MziNotebook; }
		}

		public AceControlsManager AceControlsManager
		{
			get { return AceControlsManager.Instance; }
		}

		public event AceApplicationEventHandler AceApplicationEvent;

		public event SkinEventHandler CurrentSkinChanged
		{
			add { AceSkinManager.Instance.CurrentSkinChanged += value; }
			remove { AceSkinManager.Instance.CurrentSkinChanged -= value; }
		}

		public void FireEvent(AceApplicationEventArgs args, IEnumerable<IMziControl> controls)
		{
			if (m_Bar.InvokeRequired && !m_Bar.IsDisposed)
			{
				m_Bar.BeginInvoke(new Action<AceApplicationEventArgs, IEnumerable<IMziControl>>(FireEvent), args, controls);
				return;
			}
			AceApplicationEventHandler handler = AceApplicationEvent;
			if (handler != null)
				handler(this, args);
			if (controls == null)
				return;
			foreach (IMziControl c in new List<IMziControl>(controls))
			{
				try
				{
					c.NotifyEvent(args);
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "NotifyEvent " + args.EventType);
				}
			}
		}

		public DrawStyle GetDrawStyle(object o)
		{
			if (o is string)
				return GetDrawStyle((string)o);
			return AceSkinManager.Instance.CurrentSkin.GetDrawStyle(o);
		}

		/// <summary>
		/// The style of an element of the shell itself ("ArticleTitleLink", "MessageBox", ...).
		/// </summary>
		public DrawStyle GetDrawStyle(string element)
		{
			return AceSkinManager.Instance.CurrentSkin.GetDrawStyle("Mzi", null, element, null, null);
		}

		public void ShowStyleDialog(object o)
		{
			AceSkinManager.Instance.ShowStyleDialog(o, null);
		}

		public void ShowColorRefDialog(object o)
		{
			AceSkinManager.Instance.ShowColorRefDialog(o);
		}

		/// <summary>
		/// Opens a property grid on the object; changes apply at once. An option object is saved
		/// when the dialog closes.
		/// </summary>
		public void ShowPropertiesForObject(object o)
		{
			if (o == null)
				return;
			using (Form f = new Form())
			{
				PropertyGrid grid = new PropertyGrid();
				grid.Dock = DockStyle.Fill;
				grid.SelectedObject = o;
				f.Text = GetObjectCaption(o);
				f.Size = new System.Drawing.Size(420, 560);
				f.StartPosition = FormStartPosition.CenterParent;
				f.RightToLeft = RightToLeft.Yes;
				f.Controls.Add(grid);
				f.ShowDialog(m_Bar);
			}
			MziGui.Dirty = true;
			IMziControl c = o as IMziControl;
			if (c != null)
				c.ApplySkin();
		}

		static string GetObjectCaption(object o)
		{
			IMziControl c = o as IMziControl;
			if (c != null)
				return c.ControlDisplayName;
			MziObjectNoId m = o as MziObjectNoId;
			return m != null ? m.Caption : o.ToString();
		}

		/// <summary>
		/// A public property of the application, else of its options; null when there is none.
		/// </summary>
		public object GetProperty(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			foreach (object o in new object[] { this, m_Options })
			{
				if (o == null)
					continue;
				PropertyInfo pi = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0)
					return pi.GetValue(o, null);
			}
			return null;
		}
	}

	public enum MaximizeType
	{
		Full,
		WithDivider,
	}

	/// <summary>
	/// The shell's static entry: the application, the layout's dirty flag and window helpers.
	/// </summary>
	public static class MziGui
	{
		static IApplication m_Application;
		static bool m_Dirty;

		public static IApplication Application
		{
			get { return m_Application; }
			set { m_Application = value; }
		}

		/// <summary>
		/// The layout changed since it was last saved.
		/// </summary>
		public static bool Dirty
		{
			get { return m_Dirty; }
			set { m_Dirty = value; }
		}

		/// <summary>
		/// The name of a control type as offered to the user.
		/// </summary>
		public static string GetDisplayName(Type type)
		{
			MziControlDescription d = AceControlsManager.Instance.GetMziControlDescription(type);
			if (d != null && !string.IsNullOrEmpty(d.Name))
				return d.Name;
			DisplayNameAttribute dn = Attribute.GetCustomAttribute(type, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
			return dn != null && !string.IsNullOrEmpty(dn.DisplayName) ? dn.DisplayName : type.Name;
		}

		public static bool IsMaximized(Control c)
		{
			Form f = c == null ? null : c.FindForm();
			return f != null && f.WindowState == FormWindowState.Maximized;
		}

		public static void MaximizeMziControl(Control c)
		{
			MaximizeMziControl(c, MaximizeType.Full);
		}

		/// <summary>
		/// Brings the window of the control up: Full maximizes it over the screen, WithDivider
		/// gives it the left half of its screen's working area.
		/// </summary>
		public static void MaximizeMziControl(Control c, MaximizeType type)
		{
			Form f = c == null ? null : c.FindForm();
			if (f == null)
				return;
			if (!f.Visible)
				f.Show();
			if (type == MaximizeType.Full)
			{
				f.WindowState = FormWindowState.Maximized;
			}
			else
			{
				f.WindowState = FormWindowState.Normal;
				System.Drawing.Rectangle area = Screen.FromControl(f).WorkingArea;
				f.Bounds = new System.Drawing.Rectangle(area.Left, area.Top, area.Width / 2, area.Height);
			}
			f.BringToFront();
			f.Activate();
		}
	}

	/// <summary>
	/// Base of the application options: the cascade steps of floating windows and the switches
	/// the shell reads.
	/// </summary>
	public abstract class MziApplicationOptions : MziObjectNoId
	{
		int m_XCascade = 24;
		int m_YCascade = 24;

		/// <summary>
		/// Horizontal step between cascaded floating windows.
		/// </summary>
		[Saveable, DefaultValue(24), Browsable(false)]
		public int XCascade
		{
			get { return m_XCascade; }
			set { m_XCascade = Math.Max(1, value); }
		}

		[Saveable, DefaultValue(24), Browsable(false)]
		public int YCascade
		{
			get { return m_YCascade; }
			set { m_YCascade = Math.Max(1, value); }
		}

		/// <summary>
		/// True while the options are being written.
		/// </summary>
		[Browsable(false)]
		public virtual bool SavingFile { get; set; }

		/// <summary>
		/// Details windows are closed instead of hidden.
		/// </summary>
		[Browsable(false)]
		public virtual bool CloseHiddenDetails { get; set; }

		/// <summary>
		/// Keep a backup of the options file when it is written.
		/// </summary>
		[Saveable, DefaultValue(true), Browsable(false)]
		public bool SaveOptionsBackups { get; set; } = true;
	}
}
