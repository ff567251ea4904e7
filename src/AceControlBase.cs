#region using

using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging ;
using System.Windows.Forms;
using System.Collections.Generic;

using Solvelin.Ace;
using Solvelin.Ace.Util;

using Lanralin;
using Lanralin.Core;
using Lanralin.Drawing;


#endregion using

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Base for all Mzi controls
	/// </summary>
	[MziControlAttribute(false)]
	[TypeConverter(typeof(MziControlTypeConverter))]
	public class AceControlBase : UserControl, 	IMultiTabMziControl
	{
		private const string TemplateTimeFormat = "dd-MM-yy HH:mm:ss";

		#region fields

		/// <summary>
		/// The GUI timer
		/// </summary>
		protected System.Windows.Forms.Timer m_GuiTimer;
		private bool m_ActiveStatus;
		private bool m_AlwaysActive;
		private bool m_IsMultiTab;
		private FrameWinTilePos m_TilePosition;
		/// <summary>
		/// The private style string
		/// </summary>
		protected string m_privateStyle;
		private string m_styleID;
		private string m_PrivateColorRef;
		private bool m_NeedUpdateSkin;
		private string m_UserCaption;
		private bool m_Locked;
		private Dictionary<Control, MouseEventsDispatcher> m_DispatcherDictionary;
		private bool m_IsLoading;
		private string m_Id;
		private bool m_Loaded;
		private XmlElement m_XmlElement;
		private List<PropertyInfo> m_TabDataProperties;
		private MziControlTabDataCollection m_TabsData;
		private int m_TimerInterval = 200;
		/// <summary>
		/// True until the control has been activated for the first time
		/// </summary>
		protected bool m_FirstTime = true;
		private DateTime m_TemplateTime = DateTime.MinValue;
		private MultiTabMziControlOrientation m_Orientation = MultiTabMziControlOrientation.All;
		private bool m_HandlePropertyChange = true;
		/// <summary>
		/// The default menu component
		/// </summary>
		protected string m_MenuDefaultComponent = "Main";

		#endregion fields
		
		#region ctor

		/// <summary>
		/// ctor
		/// </summary>
		public AceControlBase()
		{
			// Design-time instances (the forms designer) skip all runtime wiring: no constructor
			// caching, no tab data, no mouse dispatchers, no registration with the application and
			// no GUI timer. Anything that later touches m_GuiTimer on such an instance meets null.
			if (InDesignMode)
			{
				return ;
			}
			{
				ConstructorInfo constructorInfo;
				// The parameterless constructor of each concrete type is cached once per type so
				// that Clone can create a new instance of the same type. Clone reads this cache
				// with the indexer, so a type must have been constructed at least once at runtime
				// before it is cloned.
				if (!m_Constructors.ContainsKey(GetType()))
				{
					constructorInfo = GetType().GetConstructor(Type.EmptyTypes);
					m_Constructors[GetType()] = constructorInfo;
				}
			}

			AllowDrop = true;

			// A control counts as multi tab only when its type carries MultiTabAttribute. The flag
			// is fixed here and never changes afterwards, so TabsData stays null for the lifetime
			// of a single-tab control.
			MultiTabAttribute multiTabAttribute = Util.Reflection.GetAttribute(typeof(MultiTabAttribute), GetType()) as MultiTabAttribute;
			m_IsMultiTab = (multiTabAttribute != null);
			if (IsMultiTab)
			{
				// The list of TabData properties must be built before any tab is added.
				// GetTabProperties and SetTabProperties iterate it without a null check.
				InitTabDataProperties();
				m_TabsData = new MziControlTabDataCollection();
				m_TabsData.PropertyChanged += new EventHandler(HandleTabsDataPropertyChanged);
				m_TabsData.SelectedIndexChanged += new EventHandler(HandleSelectedIndexChanged);

				// Insert and remove both go through one handler. It reapplies the stored
				// properties only when the affected index is the selected one.
				m_TabsData.AfterRemove += new EventHandler<CollectionEventArgs<MziControlTabData>>(HandleAfterTabCountChanged);
				m_TabsData.AfterInsert += new EventHandler<CollectionEventArgs<MziControlTabData>>(HandleAfterTabCountChanged);
			}
			else
			{
				// -1 is not a named member of the enum. It marks a control without tabs, and it
				// differs from the field's initial value All, so the setter runs and raises
				// OrientationChanged.
				MultiTabMziControlOrientation none = (MultiTabMziControlOrientation)(-1);
				Orientation = none;
			}
			

			// This hooks this control and, recursively, every child already present. Children
			// added later are picked up through ControlAdded.
			AddMouseDispatchers(this);

			// Registration with LoadedControls is guarded at every level, because the application
			// or its manager may not exist yet while controls are being constructed.
			if (AceControlsManager.IsMziControl(this))
				if (MziGui.Application != null)
					if (MziGui.Application.AceControlsManager != null)
						if (MziGui.Application.AceControlsManager.LoadedControls != null)
							MziGui.Application.AceControlsManager.LoadedControls.Add(this);
			// The timer is created stopped. OnControlActivate starts it and OnControlDeactivated
			// stops it.
			InitGuiTimer();
		}

		#endregion ctor  

		#region prots
		/// <summary>
		/// Gets/Sets the clock timer interval
		/// </summary>
		public int TimerInterval
		{
			get
			{
				return m_TimerInterval;
			}
			set
			{
				// Changing the interval keeps the running state. A stopped timer stays stopped and
				// a running one restarts with the new interval.
				if (m_TimerInterval == value)
				{
					return;
				}
				m_TimerInterval = value;
				bool running = m_GuiTimer.Enabled;
				m_GuiTimer.Stop();
				m_GuiTimer.Interval = m_TimerInterval;
				if (running)
				{
					m_GuiTimer.Start();
				}
			}
		}
		#endregion props
		/// <summary>
		/// Checks if in design mode
		/// </summary>
		protected bool InDesignMode
		{
			get
			{
				// UsageMode alone misses controls hosted inside a designed parent, so the parent
				// chain is also searched for a site in design mode.
				if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
					return true;
				else
					for (Control c = this; c != null; c = c.Parent)
						if (c.Site != null && c.Site.DesignMode)
							return true;
				return false;
			}
		}

		/// <summary>
		/// Gets and sets the flag that tells whether this control is active or not.
		/// States whether the control is actively handling activity
		/// </summary>
		public bool ActiveStatus
		{
			get
			{
				return m_ActiveStatus;
			}
			set
			{
				if (m_ActiveStatus == value)
				{
					return;
				}
				// Once AlwaysActive is set, deactivation is silently ignored. Activation still
				// goes through.
				if (AlwaysActive && !value)
				{
					// once always active...
					return;
				}
				m_ActiveStatus = value;
				if (m_ActiveStatus == false)
				{
					OnControlDeactivated();
				}
				else
				{
					// Order on activation: initialize and start the timer, apply the skin if it is
					// pending or this is the first time, then on the first activation only build
					// tabs, fully refresh toolbars and subscribe to skin changes.
					OnControlActivate(m_FirstTime);
					if (m_NeedUpdateSkin || m_FirstTime)
					{
						OnSkinChanged();
						m_NeedUpdateSkin = false;
					}
					if (m_FirstTime)
					{
						BuildTabs();
						RefreshToolbars(true);
						// The skin subscription is made only on the first activation, so it
						// happens at most once per instance. Dispose removes it.
						MziGui.Application.CurrentSkinChanged += new SkinEventHandler(HandleCurrentSkinChanged);
						OnControlActivateDone();

					}
					else
					{
						RefreshToolbars(false);
					}
					// m_FirstTime is cleared only after the first-time work, so overrides of
					// OnControlActivate still see firstTime true on that pass.
					m_FirstTime = false;
				}
			}
		}

		/// <summary>
		/// Can the control be closed automatically using the Mzi.CloseUnused()
		/// method to save resources. 
		/// </summary>
		public virtual bool AllowAutoClose
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Some XMzi controls have to run all the time. There are not just user controls
		/// When this is set, the control cannot be deactivated
		/// </summary>
		[DefaultValue(false)]
		[Saveable]
		public bool AlwaysActive
		{
			get
			{
				return m_AlwaysActive;
			}
			protected set
			{
				m_AlwaysActive = value;
			}
		}

		/// <summary>
		/// Handles control deactivation
		/// </summary>
		protected virtual void OnControlDeactivated()
		{
			// The base deactivation only stops the timer. Overrides that replace it without
			// calling base leave the timer running.
			m_GuiTimer.Stop();
		}

		/// <summary>
		/// Handles double click events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void HandleDoubleClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Is the control a multi tab control, containing several tabs each with its own children?
		/// </summary>
		public bool IsMultiTab
		{
			get
			{
				return m_IsMultiTab;
			}
		}

		/// <summary>
		/// Gets and sets the tile positoin of this control
		/// </summary>
		public FrameWinTilePos TilePosition
		{
			get
			{
				return m_TilePosition;
			}
			protected set
			{
				m_TilePosition = value;
			}
		}

		/// <summary>
		/// Releases the resources used by the control
		/// </summary>
		/// <param name="disposing">True for xplicit disposal</param>
		protected override void Dispose(bool disposing)
		{
			// Cleanup is skipped entirely once the application's AceBar has been disposed. In that
			// case the timer, dispatchers, event subscription and registration are left as they
			// are.
			if (disposing && !MziGui.Application.AceBar.IsDisposed)
			{
				AllowDrop = false;

				if (m_GuiTimer != null)
				{
					m_GuiTimer.Stop();
					m_GuiTimer.Dispose();
					m_GuiTimer = null;
				}

				RemoveMouseDispatchers(this);

				if (MziGui.Application != null)
				{
					MziGui.Application.CurrentSkinChanged -= new SkinEventHandler(HandleCurrentSkinChanged);
				}

				if (AceControlsManager.IsMziControl(this))
				{
					if (MziGui.Application != null &&
						MziGui.Application.AceControlsManager != null &&
						MziGui.Application.AceControlsManager.LoadedControls != null)
					{
						MziGui.Application.AceControlsManager.LoadedControls.Remove(this);
					}
				}

				// The cached XML is dropped so that a later GetXmlElement does not return stale
				// loaded data.
				m_XmlElement = null;
				if (Parent != null)
				{
					// The control detaches itself from its parent as part of disposal.
					Parent.Controls.Remove(this);
				}
			}
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// Inits the GUI timer, calling the HandleGUiTimer delegate whenever it expires
		/// </summary>
		protected void InitGuiTimer()
		{
			// Gui timer initialization
			m_GuiTimer = new System.Windows.Forms.Timer();
			
			// TimerInterval defaults to 200 ms unless a subclass has set it before this point.
			m_GuiTimer.Interval = TimerInterval;
			
			m_GuiTimer.Tick += new EventHandler(HandleGuiTimer);

		}

		/// <summary>
		/// Handles periodic tick activity on the GUI which allows control over time dependent
		/// display
		/// </summary>
		/// <param name="sender">notification origin, should be the timer</param>
		/// <param name="e">Event args</param>
		protected virtual void HandleGuiTimer( object sender, EventArgs e )
		{
			// default implementation does nothing
		}

		/// <summary>
		/// This method is called when some event occurs in the AceApplication.  All controls are notified 
		/// </summary>
		/// <param name="args"></param>
		public virtual void NotifyEvent(AceApplicationEventArgs args)
		{
			// currently does nothing
		}

		private void AdjustToolBars()
		{
			// If no article contains this control, there is nothing to adjust.
			MziArticle article = MziArticle.GetArticle(this);

			if (article == null)
			{
				return;
			}
			foreach(MziControlView view in article.ControlViewCollection)
			{
				if (view.MziControl == this)
				{
					view.AdjustToolbars();
					break;
				}
			}
		}

		/// <summary>
		/// Build the tab's control
		/// </summary>
		protected void BuildTabs()
		{
			if (!IsMultiTab)
			{
				return;
			}
			// A multi tab control always gets at least one tab. With zero tabs, a first selected
			// tab is created from the current property values.
			if (TabCount == 0)
			{
				AddTab(true, null, null);
				return;
			}

			if (Parent == null || Parent.Controls == null || Parent.Controls.Count == 0)
			{
				return;
			}
			// The tab strip is expected to be the first child of the parent. Any other layout
			// makes this a no-op.
			UltraTabSelectionControl uc = Parent.Controls[0] as UltraTabSelectionControl;
			if (uc == null)
			{
				return;
			}
			uc.BuildTabControl();
		}

		/// <summary>
		/// collects all tool bars in the tool bars collection,
		/// attaches the tool bar commands to this control,
		/// and lays out the tool bars.
		/// </summary>
		protected virtual void RefreshToolbars(bool force = true)
		{
			MziControlPanel panel = MziControlPanel.GetMziControlPanel(this);
			if (panel != null && panel.ToolBarsManager != null)
			{
				panel.ToolBarsManager.Refresh(force);
				panel.LayoutToolbars();
				AdjustToolBars();
			}
		}

		/// <summary>
		/// Handles control activation events
		/// </summary>
		/// <param name="firstTime"></param>
		protected virtual void OnControlActivate(bool firstTime)
		{
			Initialize();
			m_GuiTimer.Start();
		}

		/// <summary>
		/// Called at the end of control activation, when all other logic has been handled
		/// </summary>
		protected virtual void OnControlActivateDone()
		{
		}

		/// <summary>
		/// gets the unique mzi id associated with this type of microsoft windows forms control...
		/// by default, based on the type name, where the namespaces are cleared away.
		/// </summary>
		protected virtual string StyleID
		{
			get
			{
				if (m_styleID == null)
				{
					// The type name is cached with everything up to the last dot removed. For
					// example, "A.B.Quote" becomes "Quote". This string is the key used to look up
					// draw styles in the skin.
					m_styleID = GetType().ToString() - (rx)@".*\." / "";
				}
				return m_styleID;
			}
		}

		/// <summary>
		/// Gets/Sets the private color ref string
		/// </summary>
		[Saveable]
		public string PrivateColorRef
		{
			get
			{
				return m_PrivateColorRef;
			}
			set
			{
				if (m_PrivateColorRef == value)
				{
					return;
				}
				m_PrivateColorRef = value;
				// The default group name is stored as null, so "use the default" has a single
				// representation. Any change reapplies the skin when the control is active.
				if (m_PrivateColorRef == RefDictionary.DefaultGroupName)
				{
					m_PrivateColorRef = null;
				}
				ApplySkin();
			}
		}

		/// <summary>
		/// This style is simply assigned as a string. It is not specified by any CSS like language.
		/// The value of the style will be translated into any drawing routine as intended.
		/// </summary>
		[Saveable]
		public string PrivateStyle
		{
	 		get
			{
				return m_privateStyle;
			}
			set
			{
				m_privateStyle = value;
			}
		}

		/// <summary>
		/// Gets the drawing style for this control, based on the current skin
		/// </summary>
		/// <returns></returns>
	 	public virtual DrawStyle GetDrawStyle()
	 	{
	 		return GetDrawStyle(null, null);
	 	}

	 	/// <summary>
	 	/// Gets the drawing style for this control, based on the current skin
	 	/// </summary>
	 	/// <param name="elementsPath"></param>
	 	/// <returns></returns>
	 	public DrawStyle GetDrawStyle(string elementsPath)
	 	{
	 		return GetDrawStyle(elementsPath, null);
	 	}

	 	/// <summary>
	 	/// Gets the drawing style for this control, based on the current skin
	 	/// </summary>
	 	/// <param name="elementsPath"></param>
	 	/// <param name="stance"></param>
	 	/// <returns></returns>
	 	public DrawStyle GetDrawStyle(string elementsPath, string stance)
	 	{
	 		// The skin style is resolved by StyleID, so subclasses that override StyleID get their
	 		// own look.
	 		return AceSkinManager.Instance.CurrentSkin.GetDrawStyle(StyleID, this, elementsPath, null, stance);
	 	}

		/// <summary>
		/// Handles the current skin changed event
		/// </summary>
		/// <param name="sender">Current AceApplication</param>
		/// <param name="e">Event arguments</param>
		private void HandleCurrentSkinChanged( object sender, SkinEventArgs e )
		{
			// An inactive control only records that a skin update is pending. ActiveStatus applies
			// it on the next activation.
			if (!ActiveStatus)
			{
				m_NeedUpdateSkin = true;
				return;
			}
			m_NeedUpdateSkin = false;

			string colorScheme = e.Data as string;
			bool applySkin = true;
			// A change that names a specific color scheme is applied only to controls whose
			// PrivateColorRef matches it, compared case-insensitively. A null or empty scheme
			// applies to every control.
			if (!string.IsNullOrEmpty(colorScheme) && String.Compare(colorScheme, PrivateColorRef, true) != 0)
			{
				applySkin = false;
			}

			if (applySkin)
				OnSkinChanged();

			// The toolbar refresh depends only on the RefreshTools flag and runs even when the
			// skin itself was not applied.
			if ((e.ChangeType & SkinChangeTypeEnum.RefreshTools) != 0)
			{
				RefreshToolbars();
			}
		}

		/// <summary>
		/// Handles control skin change events.
		/// </summary>
		protected virtual void OnSkinChanged()
		{
			DrawStyle drawStyle = GetDrawStyle();
			AceSkinManager.SimpleApplyDrawStyle(this, drawStyle);
			// Invalidate only when active, because inactive controls are repainted when they are
			// activated.
			if (ActiveStatus)
			{
				Invalidate();
			}
			OnCaptionChanged();
		}

		/// <summary>
		/// Applies the skin
		/// </summary>
		public void ApplySkin()
		{
			if (ActiveStatus)
			{
				OnSkinChanged();
			}
		}

		/// <summary>
		/// Gets the Text property
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// Gets the globalized friendly name of the object.
		/// </summary>
		public string ControlDisplayName
		{
			get
			{
				return MziGui.GetDisplayName(this.GetType());
			}
		}

		/// <summary>
		/// Gets the image associated with this microsoft windows forms control or null if none exists.
		/// </summary>
		public Image Image
		{
			get
			{
				MziControlAttribute attribute = Util.Reflection.GetAttribute(typeof(MziControlAttribute), GetType()) as MziControlAttribute;
				// This assumes every concrete type carries MziControlAttribute. Without it the
				// attribute is null and this line throws.
				return attribute.Image;
			}
		}

		/// <summary>
		/// Gets the caption of an article containing this control, or an empty text if not containing article.
		/// </summary>
		[GlobalizedDisplayName("מאמר")]
		public string ContainingArticle
		{
			get
			{
				MziArticle article = MziArticle.GetArticle(this);
				if (article == null)
				{
					// The result is a localized placeholder rather than an empty string.
					return Locale.GetString("ללא מאמר");
				}
				else
				{
					return article.Text;
				}
			}
		}

		/// <summary>
		/// Gets a list of commands applicable to this user control, given the splitter.
		/// </summary>
		/// <param name="aceSplitterPanel"></param>
		/// <returns></returns>
		public static List<ICommand> GetNonCreatedCommands(MziSplitterPanel aceSplitterPanel)
		{
			List<ICommand> list = new List<ICommand>();

			return list;
		}

		/// <summary>
		/// Handles control property change events.
		/// </summary>
		protected virtual void OnPropertyChanged()
		{
			XMziBar bar = MziGui.Application.AceBar;
			if (bar != null)
			{
				// The call is marshalled to the AceBar's UI thread and then returns, so the tab
				// sync and the PropertyChanged event always run on that thread.
				if (bar.InvokeRequired && !bar.IsDisposed)
				{
					bar.BeginInvoke(new VoidDelegateVoid(OnPropertyChanged));
					return;
				}
			}
			// The current property values are written back into the selected tab's stored set.
			// This is skipped while loading, and while properties are being applied from a tab, so
			// that applying a tab does not overwrite it with half-applied values.
			if (IsMultiTab && !IsLoading && HandlePropertyChange)
			{
				SetTabProperties(SelectedIndex);
			}
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Sets the property value (Visible) for all tools in the Mzi control,
		/// according to their BTVisible property. Unlike with the textBar and the
		/// toolTip, for the FrameWinToolBar, a single property is used (Visible)
		/// to do this.
		/// </summary>
		protected void SetToolStripVisible()
		{
			MziControlHelper.SetToolStripVisible( this );
		}

		/// <summary>
		/// Returns the mzi control caption
		/// </summary>
		public virtual string Caption
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}


		/// <summary>
		/// A user friemdly title created by the user.... does not ovverridew the caption at any conditions.
		/// Can be null.
		/// </summary>
		[DefaultValue(null)]
		[Saveable]
		public virtual string UserCaption
		{
			get
			{
				return m_UserCaption;
			}
			set
			{
				if (m_UserCaption == value)
				{
					return;
				}
				m_UserCaption = value;
				OnCaptionChanged();
			}
		}

		/// <summary>
		/// template file used for editing and creating AceControls
		/// </summary>
		[Saveable]
		public string TemplateFile
		{
			get;
			set;
		}

		
		/// <summary>
		/// time the control was created, used for templating mzi
		/// </summary>
		public DateTime TemplateTime
		{
			get
			{
				return m_TemplateTime;
			}
			set
			{
				if (m_TemplateTime == value)
				{
					return ;
				}
				m_TemplateTime = value;
				if (m_XmlElement != null)
				{
					// The cached XML's TemplateTime attribute is blanked so it does not overwrite
					// the value just set.
					m_XmlElement.SetAttribute("TemplateTime", "");
				}
			}
		}

		/// <summary>
		/// Has the AceControl been changed and should be saved
		/// </summary>
		[Saveable]
		public virtual bool Dirty
		{
			get;set;
		}

		/// <summary>
		/// Can the control be placed in a splitter.
		/// </summary>
		public virtual bool AllowInSplitter
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Does the control allow a default tool bar to be created.
		/// </summary>
		public virtual bool AllowDefaultToolbar
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// When true, the control cannot be modifed
		/// </summary>
		[MziProperty(null, null, "lock.png", "FalseImage=unlock.png")]
		[DefaultValue(false)]
		public virtual bool Locked
		{
			get
			{
				return m_Locked;
			}
			set
			{
				if (m_Locked == value)
				{
					return;
				}
				m_Locked = value;
				// When locked, dropping is disabled. The base SetAllowDrop does nothing, so a
				// subclass must override it for the lock to affect drag and drop.
				SetAllowDrop(!m_Locked);
				OnLockedChanged();
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Fires when the locked property changes
		/// </summary>
		public event EventHandler LockedChanged;

		/// <summary>
		/// Handles locked changed events
		/// </summary>
		protected virtual void OnLockedChanged()
		{
			if (LockedChanged != null)
			{
				LockedChanged( this, EventArgs.Empty );
			}
		}
		/// <summary>
		/// Sets the allowDrop property.  This cannot be done in locked mode
		/// Override this method to implement locking allow property settng
		/// </summary>
		/// <param name="allow"></param>
		protected virtual void SetAllowDrop(bool allow)
		{
		}
		/// <summary>
		/// This helper applies the flag to the whole control subtree, depth first.
		/// </summary>
		private static void SetAllowDrop( Control c, bool b )
		{
			c.AllowDrop = b;
			foreach ( Control x in c.Controls )
			{
				SetAllowDrop(x, b);
			}
		}
		private void HandleControlAdded(object sender, ControlEventArgs e)
		{
			AddMouseDispatchers (e.Control);
		}

		private void HandleControlRemoved(object sender, ControlEventArgs e)
		{
			RemoveMouseDispatchers(e.Control);
		}

		private void AddMouseDispatchers(Control c)
		{
			if (c == null)
			{
				return;
			}
			c.DoubleClick += new EventHandler(HandleDoubleClick);
			c.ControlAdded += new ControlEventHandler(HandleControlAdded);
			c.ControlRemoved += new ControlEventHandler(HandleControlRemoved);

			foreach(Control child in c.Controls)
			{
				AddMouseDispatchers(child);
			}
			// Mouse events of child controls are forwarded to this control. The control itself
			// needs no dispatcher, so it gets none.
			if (c != (Control)this)
			{
				MouseEventsDispatcher dispatcher = new MouseEventsDispatcher(c, this, MouseEventsDispatcher.Events.ALL);
				if (m_DispatcherDictionary == null)
				{
					m_DispatcherDictionary = new Dictionary<Control, MouseEventsDispatcher>();
				}
				// The indexer replaces any earlier entry, so hooking the same child twice keeps a
				// single dispatcher in the dictionary.
				m_DispatcherDictionary[c] = dispatcher;
			}
		
		}
		private void RemoveMouseDispatchers ( Control c )
		{
			if (c == null)
			{
				return;
			}
			c.DoubleClick -= new EventHandler(HandleDoubleClick);
			c.ControlAdded -= new ControlEventHandler(HandleControlAdded);
			c.ControlRemoved -= new ControlEventHandler(HandleControlRemoved);
			foreach(Control child in c.Controls)
			{
				RemoveMouseDispatchers( child );
			}
			if (m_DispatcherDictionary == null)
			{
				return;
			}
			MouseEventsDispatcher dispatcher;
			// Dispatching is stopped before the entry is dropped. Remove is harmless when the
			// control has no entry.
			if (m_DispatcherDictionary.TryGetValue(c, out dispatcher))
			{
				dispatcher.StopDispatch();
			}
			m_DispatcherDictionary.Remove(c);
		}

		/// <summary>
		/// Handles caption change events
		/// </summary>
		public event EventHandler CaptionChanged;

		/// <summary>
		/// Override this function to handle client change of caption
		/// </summary>
		protected virtual void OnCaptionChanged()
		{
			XMziBar bar = MziGui.Application.AceBar;
			if (bar != null)
			{
				// This uses the same UI-thread marshalling as OnPropertyChanged.
				if (bar.InvokeRequired && !bar.IsDisposed)
				{
					bar.BeginInvoke(new VoidDelegateVoid(OnCaptionChanged));
					return;
				}
			}
			if (CaptionChanged != null)
			{
				CaptionChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Gets a value which tells whether the control is compiling source, loading form etc.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return m_IsLoading;
			}
		}

		/// <summary>
		/// The print method of the component... Subclasses should override this method to print
		/// themselves.
		/// </summary>
		public virtual void Print()
		{
			if (AceBase.ApplicationOptions.UsePrintDialog)
			{
				AcePrint printEngine = new AcePrint();
				printEngine.Print(this);
			}
			else
			{
				// The current color ref is saved so it can be restored after the black and white
				// print. DoPrint restores it.
				string savedStyle = PrivateColorRef;
				if (AceBase.ApplicationOptions.PrintInBW)
				{
					string bwGroup = "PrintBW";
					// The black and white group is used only if the current skin defines it.
					// Otherwise printing goes ahead in the normal colors and a warning is logged.
					if (AceSkinManager.Instance.CurrentSkin.ColorRefs.ContainsKey(bwGroup))
					{
						PrivateColorRef = bwGroup;
						Refresh();
					}
					else
					{
						Logger.WriteWarning("Print in BW - missing group {0} in skin {1}", bwGroup, AceSkinManager.Instance.CurrentSkin.Name);
					}
				}

				// The wait runs on a worker task while the UI thread returns, so the repainted
				// black and white colors can take effect first. Capture and printing then run
				// back on the UI thread.
				Task.Factory.StartNew(() => DoPrint(savedStyle));
			}
		}

		private void DoPrint(string savedStyle)
		{
			// After a color switch, HTML-based controls get an extra 500 ms to re-render before
			// capture.
			if (PrivateColorRef != savedStyle)
			{
				// html needs more time
				if (this is HtmlCtrlBase && InvokeRequired)
				{
					System.Threading.Thread.Sleep(500);
				}
			}
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => DoPrint(savedStyle)));
				return;
			}

			// print directly to default printer
			Image img = AcePrint.CaptureControl(this);

			MziArticle article = MziArticle.GetArticle(this);
			// This assumes the control sits in an article. With no article, this line throws.
			string caption = article.ArticleTitle.Caption;
			caption = UnRTF(caption);
			int captionHeight = article.CaptionHeight;

			// The image is the width of the client area and its height plus the caption strip. The
			// caption goes on top and the captured control is drawn below it at y = captionHeight.
			Bitmap fullbmp = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height + captionHeight);
			DrawStyle captionStyle = AceSkinManager.Instance.CurrentSkin.GetDrawStyle("Mzi", this, "ArticleTitle", null, null);
			using (Graphics g = Graphics.FromImage(fullbmp))
			{
				// A 1 px margin is kept around the caption frame. For example, a width of 300 and
				// a caption height of 24 give a 298×22 rectangle at (1,1).
				Rectangle r = new Rectangle(1, 1, this.ClientRectangle.Width - 2, captionHeight - 2);

				using (Pen p = new Pen(captionStyle.ForeColor))
				{
					g.DrawRectangle(p, r);
				}

				r.Inflate(-1, -1);
				AceSkinManager.DrawTextWithStyle(g, caption, r, null, captionStyle, RightToLeft.Yes, StringAlignment.Near,
												 StringAlignment.Center);
				g.DrawImage(img, 0, captionHeight, img.Width, img.Height);

			}
			if (PrivateColorRef != savedStyle)
			{
				PrivateColorRef = savedStyle;
			}

			// The file gets a timestamped name in the user temp folder. The shell "Print" verb
			// then sends it to the default printer without a dialog.
			string fileName = AceTextStreamWriter.GetTimedFname("Print.png");
			fileName = Path.Combine(AceFile.Instance.GetTempUserFolder(null, true), fileName);
			try
			{
				fullbmp.Save(fileName, ImageFormat.Png);
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
				return;
			}
			Process printProcess = new Process()
			{
				StartInfo =
				{
					FileName = fileName,
					Verb = "Print",
				}
			};
			printProcess.Start();

		}

		private string UnRTF(string s)
		{
			if (s == null)
			{
				return null;
			}
			// This uses the regex-replace operator of the library, which removes every "<...>" tag
			// from the text.
			s += (rx)@"<[^<>]+>" / "";
			return s;
		}

		/// <summary>
		/// Gets the collection of buttons to be displayed when button panel is dispplayed
		/// </summary>
		/// <returns></returns>
		public virtual List<ILTControl> GetControlButtons()
		{
			return null;
		}

		/// <summary>
		/// Tells whether the control can accept drag and drop data
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public virtual bool CanAcceptDragDrop(IDataObject data)
		{
			return false;
		}

		/// <summary>
		/// Driop the dragged data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="drgevent"></param>
		public virtual void DropTheDrag(Object sender, DragEventArgs drgevent)
		{
			// default does nothing;
		}

		/// <summary>
		/// The mzi unique ID of the mzi control
		/// </summary>
		public string Id
		{
			get
			{
				if (string.IsNullOrEmpty(m_Id))
				{
					// The fallback id combines the full type name and the hash code. It is not
					// persisted until it is saved in XML or set by LoadFromElement.
					m_Id = string.Format("{0}.{1}", GetType().FullName, GetHashCode());
				}
				return m_Id;
			}
			protected internal set
			{
				m_Id = value;
			}
		}

		/// <summary>
		/// Something has changed...
		/// </summary>
		public event EventHandler PropertyChanged;

		/// <summary>
		/// Logic to disable the FrameWinToolBars commands defined here.
		/// </summary>
		/// <param name="caller"></param>
		/// <returns></returns>
		public virtual List<ICommand> GetCurrentCommands(object caller)
		{
			List<ICommand> list = new List<ICommand>();
			return list;
		}

		/// <summary>
		/// Tells whether the object needs to be saved
		/// </summary>
		public virtual bool DoSave
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Gets the Xml element representation of the object
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			// If the control was loaded but its XML has not been consumed yet, the loaded XML is
			// returned as a copy, because the live properties may still be unapplied defaults.
			if (m_XmlElement != null)
			{
				return Lanralin.Misc.Misc.CopyXmlElement(m_XmlElement, doc);
			}
			SaveableHelper helper = new SaveableHelper(this);
			// Id, and for tab controls SelectedIndex and Orientation, are saved explicitly in
			// addition to the [Saveable] properties.
			helper.WhiteList.Add("Id");
			if (IsMultiTab)
			{
				helper.WhiteList.Add("SelectedIndex");
				helper.WhiteList.Add("Orientation");
			}

			// Serializing fires before the properties are read, so subscribers can push their
			// state into properties first.
			if (Serializing != null)
			{
				Serializing(this, EventArgs.Empty);
			}
			XmlElement xmlElement = helper.GetXmlElement(doc);

			// Locked is written as a child element and only when true. LoadLockedProperty reads it
			// back from that child element.
			if (Locked)
			{
				XmlElement lockedElement = doc.CreateElement("Locked");
				lockedElement.SetAttribute("Value", Locked.ToString());
				xmlElement.AppendChild(lockedElement);
			}
			// TemplateTime is written only for controls created from a template with a set time,
			// using the fixed "dd-MM-yy HH:mm:ss" format.
			if (TemplateFile != null && TemplateTime!= DateTime.MinValue)
			{
				xmlElement.SetAttribute("TemplateTime", TemplateTime.ToString(TemplateTimeFormat));
			}
			return xmlElement;
		}

		/// <summary>
		/// Gets the xml element associated with the object
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public XmlElement GetXmlElement(XmlDocument doc)
		{
			return GetXmlElement(doc, SaveableOption.None);
		}

		/// <summary>
		/// Serializing event
		/// </summary>
		public event EventHandler Serializing;
		/// <summary>
		/// Loads the control's properties from the element
		/// </summary>
		/// <param name="xmlElement">an xml element with properties to load</param>
		public virtual void LoadFromElement(XmlElement xmlElement)
		{
			// The element is stored first. Properties are applied only on the first load. Later
			// loads update only Id and AlwaysActive and keep the element for the next
			// GetXmlElement or Clone.
			m_XmlElement = xmlElement;

			string id = xmlElement.GetAttribute("Id");

			if (!string.IsNullOrEmpty(id))
			{
				m_Id = id;
			}
			else
			{
				// Reading Id generates and fixes the fallback id when the XML has none.
				m_Id = Id;
			}
			string alwaysActive = xmlElement.GetAttribute("AlwaysActive");
			if (!string.IsNullOrEmpty(alwaysActive))
			{
				try
				{
					// AlwaysActive is read from an attribute here, even though it is also
					// [Saveable]. An invalid value is ignored.
					bool active = bool.Parse(alwaysActive);
					m_AlwaysActive = active;
				}
				catch
				{
				}
			}

			if (!m_Loaded)
			{
				DoLoadFromElement();
			}
			m_Loaded = true;
		}

		/// <summary>
		/// Loads properties from the xml element, including Locked property.
		/// </summary>
		protected void DoLoadFromElement()
		{
			try
			{
				// IsLoading suppresses tab sync and SelectedIndexChanged while properties are
				// applied. The finally block clears it even if loading fails.
				m_IsLoading = true;
				XmlElement el = m_XmlElement;
				if (el != null)
				{
					InternalLoadFromElement();
					// Locked is applied after the other properties, because setting Locked raises
					// change events and affects drop.
					LoadLockedProperty(el);
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Failed to load properties from XML element", TraceEventType.Error);
			}
			finally
			{
				m_IsLoading = false;
			}
		}

		/// <summary>
		/// Loads the locked property from the xml element
		/// </summary>
		/// <param name="xmlElement"></param>
		private void LoadLockedProperty(XmlElement xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}
			XmlNode lockedNode = xmlElement.SelectSingleNode("Locked");
			if (lockedNode == null)
			{
				return ;
			}
			XmlElement el = lockedNode as XmlElement;
			if (el == null)
			{
				return;
			}
			string val = el.GetAttribute("Value");
			bool bVal = false;
			if (!bool.TryParse(val, out bVal))
			{
				return;
			}
			Locked = bVal;
		}

		/// <summary>
		/// This class override this function to load the properties of the control.
		/// </summary>
		/// <returns>True for success</returns>
		protected virtual bool InternalLoadFromElement()
		{
			if (m_XmlElement == null)
				return false;
			string templateDateStr = m_XmlElement.GetAttribute("TemplateTime");
			DateTime dt;
			if (!string.IsNullOrEmpty(templateDateStr) && DateTimeParser.TryParseExact(templateDateStr, out dt))
			{
				TemplateTime = dt;
			}
			// The attribute is blanked before SaveableHelper runs, which keeps the helper from
			// loading TemplateTime a second time.
			m_XmlElement.SetAttribute("TemplateTime", "");
			SaveableHelper helper = new SaveableHelper(this);
			helper.LoadProperties(m_XmlElement);
			// The XML is consumed here. GetXmlElement then serializes the live properties instead.
			m_XmlElement = null;
			return true;
		}

		/// <summary>
		/// Gets the Xml element of the object
		/// </summary>
		protected XmlElement XmlElement
		{
			get
			{
				return m_XmlElement;
			}
			set
			{
				if (m_XmlElement == value)
				{
					return;
				}
				m_XmlElement = value;
			}
		}

		/// <summary>
		/// Developers should override this method when the MziControl requires initialization logic.
		/// This method is called on control activation and also when cloned. 
		/// </summary>
		/// <returns></returns>
		public virtual bool Initialize()
		{
			return true;
		}
		/// <summary>
		/// Overrides the xml element from another source element
		/// </summary>
		/// <param name="xmlElement"></param>
		public virtual void OverrideFromElement(XmlElement xmlElement)
		{
			
		}

		private XmlElement SmartCopyXmlElement(XmlElement sourceElement, string newid)
		{
			if (sourceElement == null)
			{
				return null;
			}

			// The copy lives in a new document. Every attribute is copied, and only Id is replaced
			// so that the clone gets its own identity.
			XmlDocument doc = new XmlDocument();
			XmlElement copyin = doc.CreateElement(sourceElement.Name);
			copyin.InnerXml = sourceElement.InnerXml;

			foreach(XmlAttribute att in sourceElement.Attributes)
			{
				string val = att.Value;
				if (att.Name == "Id")
				{
					val = newid;
				}
				copyin.SetAttribute(att.Name, val);
			}
			return copyin;
		}

		/// <summary>
		/// Clone the control
		/// </summary>
		/// <returns></returns>
		public virtual object Clone()
		{
			// The cache is filled by the constructor, so this lookup succeeds only for types
			// constructed at runtime.
			ConstructorInfo constructorInfo = m_Constructors[GetType()];
			AceControlBase ctl = constructorInfo.Invoke(new object[0]) as AceControlBase;
			// A control whose XML has not been consumed is cloned from that XML only. Its tabs and
			// orientation are not copied, and they come back when the clone loads.
			if (XmlElement != null)
			{
				ctl.XmlElement = SmartCopyXmlElement(XmlElement, ctl.Id);
				return ctl;
			}
			if (TabsData != null)
			{
				foreach(MziControlTabData data in TabsData)
				{
					ctl.TabsData.Add(data.Clone() as MziControlTabData);
				}
				ctl.SelectedIndex = SelectedIndex;
			}
			
			// Clones start inactive.
			ctl.m_ActiveStatus = false;
			ctl.Orientation = Orientation;
			return ctl;
		}

		private void HandleAfterTabCountChanged(object sender, CollectionEventArgs<MziControlTabData> e)
		{
			int iTabIndex = e.Index;
			// Indexes outside the collection are ignored. A remove event can report an index that
			// no longer exists.
			if (iTabIndex < 0 || iTabIndex > TabCount - 1 || TabCount < 1)
			{
				return;
			}

			MziControlTabData tabData = m_TabsData[iTabIndex];

			if (iTabIndex == SelectedIndex)
			{
				ApplyProperties(tabData.Properties);
			}
		}

		private void HandleTabsDataPropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}

		private void InitTabDataProperties()
		{
			m_TabDataProperties = new List<PropertyInfo>();
			// Only public instance properties up to the type's discovery level that carry
			// TabDataAttribute are stored per tab.
			int discoveryLevel = DiscoveryLevelAttribute.GetLevel(GetType());
			List<PropertyInfo> props = Util.Reflection.GetProperties(GetType(), BindingFlags.Instance | BindingFlags.Public,
			                                                         discoveryLevel);
			foreach (PropertyInfo prop in props)
			{
				Attribute attr = Util.Reflection.GetAttribute(typeof(TabDataAttribute), prop);
				if (attr != null)
				{
					m_TabDataProperties.Add(prop);
				}
			}
		}

		private void HandleSelectedIndexChanged(object sender, EventArgs e)
		{
			int tabIndex = SelectedIndex;
			// An out-of-range selection is logged and ignored.
			if (tabIndex < 0 || tabIndex > TabCount - 1)
			{
				Logger.WriteInfo("New selected index {0} is not reasonable. There are {1} tabs in this control", tabIndex, TabCount);
				return;
			}

			MziControlTabData tabData = m_TabsData[tabIndex];
			ApplyProperties(tabData.Properties);
			OnPropertyChanged();
			OnSelectedIndexChanged();
		}

		/// <summary>
		/// Apllies a namedPropertyCollection to the AceControl
		/// </summary>
		/// <param name="namedPropertyCollection"></param>
		public void ApplyProperties(NamedPropertyCollection namedPropertyCollection)
		{
			if (namedPropertyCollection == null)
			{
				return;
			}
			Type t = GetType();
			// The sorted list applies properties in name order, so the result does not depend on
			// collection order. A duplicate name throws from Add before any property is set.
			SortedList<string, NamedProperty> list = new SortedList<string, NamedProperty>();
			foreach(NamedProperty namedProperty in namedPropertyCollection)
			{
				list.Add(namedProperty.Name, namedProperty);
			}
			// HandlePropertyChange stays false for the whole loop, so setters do not write back
			// into the selected tab. Each failure is logged and skipped.
			HandlePropertyChange = false;
			foreach(NamedProperty namedProperty in list.Values)
			{
				try
				{
					PropertyInfo prop = t.GetProperty(namedProperty.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
					if (prop == null)
					{
						Logger.WriteInfo("No property having name {0}", namedProperty.Name);
						continue;
					}
					prop.SetValue(this, namedProperty.Value, null);
				}
				catch(Exception e)
				{
					Logger.WriteInfo("Failed to set property {0}. {1}", namedProperty.Name, e.Message);
				}
			}
			HandlePropertyChange = true;
		}

		/// <summary>
		/// A collection of the tabs
		/// </summary>
		[Saveable]
		public MziControlTabDataCollection TabsData
		{
			get
			{
				return m_TabsData;
			}
		}

		/// <summary>
		/// Gets the number of tabs in the multi tabbed control
		/// </summary>
		public int TabCount
		{
			get
			{
				if (m_TabsData == null)
				{
					return 0;
				}
				return m_TabsData.Count;
			}
		}

		/// <summary>
		/// Orientation of the control
		/// </summary>
		[DefaultValue(MultiTabMziControlOrientation.All)]
		[Saveable]
		public virtual MultiTabMziControlOrientation Orientation
		{
			get
			{
				return m_Orientation;
			}
			set
			{
				if (value == m_Orientation)
				{
					return;
				}
				m_Orientation = value;
				if (OrientationChanged != null)
				{
					OrientationChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Event fired when orientation changes
		/// </summary>
		public event EventHandler OrientationChanged;

		private NamedPropertyCollection GetTabProperties()
		{
			NamedPropertyCollection namedPropertyCollection = new NamedPropertyCollection();
			foreach(PropertyInfo info in m_TabDataProperties)
			{
				object val = info.GetValue(this, null);
				// Reference values are cloned where possible, so tabs do not share mutable objects
				// with the control. Non-cloneable references are shared.
				if (!info.PropertyType.IsValueType)
				{
					ICloneable valClone = val as ICloneable;
					if (valClone != null)
					{
						val = valClone.Clone();
					}
				}
				namedPropertyCollection.Add(new NamedProperty(info.Name, info.PropertyType, val));
			}
			return namedPropertyCollection;
		}

		private void SetTabProperties(int index)
		{
			if (index < 0 || index > TabCount - 1)
			{
				return;
			}
			MziControlTabData data = m_TabsData[index];
			foreach(PropertyInfo info in m_TabDataProperties)
			{
				object val = info.GetValue(this, null);
				data.Properties.SetValue(info.Name, val);
			}
		}

		private string GetNewTabCaption(string tabCaption)
		{
			string newTabCaption = tabCaption;
			// The first free caption is kept. Each clash moves to "caption N". For example, with
			// tabs "Tab" and "Tab 1", "Tab" becomes "Tab 1", then "Tab 2". At most TabCount
			// attempts are made.
			for (int i = 0; i <= TabCount -1; i++)
			{
				bool found = false;
				foreach(MziControlTabData data in TabsData)
				{
					if (String.Compare(newTabCaption, data.Caption, true) == 0)
					{
						found = true;
						newTabCaption = string.Format("{0} {1}", tabCaption, i + 1);
						break;
					}
				}
				if (!found)
				{
					break;
				}
			}
			return newTabCaption;
		}

		/// <summary>
		/// Gets the default tab caption
		/// </summary>
		/// <returns></returns>
		protected virtual string GetDefaultTabCaption()
		{
			return Locale.GetString("לשונית");
		}


		/// <summary>
		/// Gets the mziControl parent of a control.
		/// All controls at surface either are mzi controls or are their descendant controls.
		/// </summary>
		/// <param name="c">Parent control</param>
		/// <returns>AceControlBase or null if no mzi control parent exists</returns>
		public static AceControlBase GetMziControl(Control c)
		{
			AceControlBase mzC = c as AceControlBase;
			if (mzC != null)
			{
				return mzC;
			}
			return Util.Window.GetParent<AceControlBase>(c);
		}

		/// <summary>
		/// Gets/Sets a flag whoch tells whether to handle the "Property chaned event"
		/// </summary>
		protected bool HandlePropertyChange
		{
			get
			{
				return m_HandlePropertyChange;
			}
			private set
			{
				m_HandlePropertyChange = value;
			}
		}

		/// <summary>
		/// Adds a tab to the multi tabbed control
		/// </summary>
		/// <param name="select">When true, the tab is selected</param>
		/// <param name="list">Objetc containing ther data; may be any object; no meaning in core.
		/// May contain an object Properties
		/// When missing, the current properties are chosen
		/// </param>
		/// <param name="tabCaption"></param>
		public virtual void AddTab(bool select, object list, string tabCaption)
		{
			
			// A locked control adds no tabs. BuildTabs then leaves a locked control with zero
			// tabs.
			if (Locked)
			{
				return;
			}
			string tabCaptionCandidate;
			if (tabCaption != null && tabCaption.Length > 0)
			{
				tabCaptionCandidate = tabCaption;
			}
			else
			{
				tabCaptionCandidate = GetDefaultTabCaption();
			}
			string newTabCaption = GetNewTabCaption(tabCaptionCandidate);
			MziControlTabData tabData = new MziControlTabData(newTabCaption, GetTabProperties());
			// Change handling is suspended during the insert so the selection change does not
			// write current values into a tab. The new tab is a snapshot of the current values.
			HandlePropertyChange = false;
			m_TabsData.Add(tabData, select);
			HandlePropertyChange = true;
			MziGui.Dirty = true;
			OnTabAdded(m_TabsData.Count - 1, tabData);
			if (select)
			{
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Removes the tab from the multitab control
		/// </summary>
		public virtual void RemoveTab(int index)
		{
			if (Locked)
			{
				return;
			}
			if (index < 0 || index > TabCount - 1)
			{
				return;
			}

			MziControlTabData data = m_TabsData[index];
			m_TabsData.RemoveAt(index);
			OnTabRemoved(index, data);
			MziGui.Dirty = true;
			OnPropertyChanged();
		}

		/// <summary>
		/// Copy the tab
		/// </summary>
		/// <param name="index"></param>
		public virtual void CopyTab(int index)
		{
			if (index < 0 || index > TabCount -1)
			{
				return;
			}
			MziControlTabData tabData = m_TabsData[index];
			XmlDocument doc = new XmlDocument();
			XmlElement el = tabData.GetXmlElement(doc);
			Clipboard.SetData(DataFormats.Text, el.OuterXml);
		}

		/// <summary>
		/// Pastes the tab
		/// </summary>
		/// <param name="index"></param>
		public virtual void PasteTab(int index)
		{
			if (Locked)
			{
				return;
			}
			if (index < 0 || index > TabCount - 1)
			{
				return;
			}
			// The clipboard is assumed to hold text. CanPasteTab should be checked first, because
			// a load failure is only logged.
			string str = (string)Clipboard.GetData(DataFormats.Text);
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(str);
			}
			catch(Exception e)
			{
				Logger.WriteException(e, "failed to paste tab");
				return;
			}

			XmlElement el = doc.DocumentElement;
			MziControlTabData tabData = new MziControlTabData();
			tabData.LoadFromElement(el);
			HandlePropertyChange = false;

			// The pasted tab is inserted before index and does not get a fresh caption, so
			// duplicate captions are possible.
			m_TabsData.Insert(index, tabData);
			HandlePropertyChange = true;
			MziGui.Dirty = true;
			OnTabAdded(index, tabData);
			OnPropertyChanged();
		}

		/// <summary>
		/// Tells whether the tab can be pasted
		/// </summary>
		/// <returns></returns>
		public virtual bool CanPasteTab()
		{
			if (Locked)
			{
				return false;
			}
			string str = (string)Clipboard.GetData(DataFormats.Text);
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}
			// This is a cheap pre-filter before the XML is parsed. The root must be named after
			// the tab data type's full name.
			if (!str.Contains("<") && !str.Contains(typeof(MziControlTabData).FullName))
			{
				return false;
			}

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(str);
			}
			catch
			{
				return false;
			}

			XmlElement el = doc.DocumentElement;

			if (el != null)
			{
				return el.Name == typeof(MziControlTabData).FullName;
			}
			return false;
		}

		/// <summary>
		/// Selected tab has been changed
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Selected index was changed
		/// </summary>
		protected void OnSelectedIndexChanged()
		{
			// The event is suppressed while loading, which avoids reacting to a restored
			// selection.
			if (IsLoading)
			{
				return;
			}
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, new EventArgs());
			}
		}
		/// <summary>
		/// Gets/Sets the selected index of the children collection.
		/// XMzi8
		/// </summary>
		[Saveable]
		[DefaultValue(0)]
		public virtual int SelectedIndex
		{
			get
			{
				if (m_TabsData == null)
				{
					return 0;
				}
				return m_TabsData.SelectedIndex;
			}
			set
			{
				if (m_TabsData == null)
				{
					return;
				}
				m_TabsData.SelectedIndex = value;
			}
		}

		/// <summary>
		/// Event is fired after a tab has been added
		/// </summary>
		public event TabChangeEventHandler TabAdded;

		/// <summary>
		/// handles Trab added event
		/// </summary>
		/// <param name="index"></param>
		/// <param name="tabData"></param>
		protected void OnTabAdded(int index, MziControlTabData tabData)
		{
			if (TabAdded != null)
			{
				TabAdded(this, new TabChangeEventArgs(index, tabData));
			}
		}

		/// <summary>
		/// Event is fired after a tab has been removed
		/// </summary>
		public event TabChangeEventHandler TabRemoved;

		/// <summary>
		/// handles Trab removed event
		/// </summary>
		/// <param name="index"></param>
		/// <param name="tabData"></param>
		protected void OnTabRemoved(int index, MziControlTabData tabData)
		{
			if (TabRemoved != null)
			{
				TabRemoved(this, new TabChangeEventArgs(index, tabData));
			}
		}

		/// <summary>
		/// the caption of the tab has been changed
		/// </summary>
		public event TabChangeEventHandler TabCaptionChanged;

		/// <summary>
		/// Handles Tab caption change event
		/// </summary>
		/// <param name="index"></param>
		/// <param name="tabData"></param>
		protected void OnTabCaptionChanged(int index, MziControlTabData tabData)
		{
			if (TabCaptionChanged != null)
			{
				TabCaptionChanged(this, new TabChangeEventArgs(index, tabData));
			}
		}
	/// <summary>
	/// Opens a context menu. Right click anywhere in the client area of the component
	/// </summary>
	/// <param name="e"></param>
	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		// The need for a delayed timer is that if we show a message box to confirm something, the mouse will return
		// to the form and will be captured, causing a bug - clicking the X of the tab containing this control will
		// close tab X and then tab Y
		Timer menuTimer = new Timer();
		menuTimer.Tick += new EventHandler(Timer_Tick);
		menuTimer.Interval = 10;
		menuTimer.Start();
	}

	/// <summary>
	/// Timer tick used to delay invocation of context menu
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	protected virtual void Timer_Tick(object sender, EventArgs e)
	{
		Timer timer = sender as Timer;
		if (timer != null)
		{
			timer.Stop();
			timer.Dispose();
		}
		// The current mouse position is used at tick time, not the original click point.
		Point p = Control.MousePosition;
		p = PointToClient(p);
		ShowMenu(p);
	}

	/// <summary>
	/// Gets an Mzi component for menu seleciton. Each component has
	/// a list of commonds that is recognized by the Mzi main menu
	/// This can be overridden for each control depending on the position of the mouse
	/// </summary>
	/// <param name="at"></param>
	/// <returns></returns>
	protected virtual string GetMenuComponent(Point at)
	{
		return m_MenuDefaultComponent;
	}
	/// <summary>
	/// Default implementation, showing the menu for the most applicable component as returned by
	/// this.GetMenuComponent
	/// </summary>
	/// <param name="at"></param>
	protected virtual void ShowMenu(Point at)
	{
		string component = GetMenuComponent(at);
		ShowMenu(component, at);
	}

	/// <summary>
	/// Implemntation of IMultiTabMzi interface... handles the clicked menu commands
	/// </summary>
	/// <param name="component"></param>
	/// <param name="cmd"></param>
	/// <param name="parm"></param>
	public virtual void MenuClick(string component, string cmd, string parm)
	{
		switch (cmd)
		{
			case "Style":
				MziGui.Application.ShowStyleDialog(this);
				break;

			case "StyleCR":
				MziGui.Application.ShowColorRefDialog(this);
				break;

			case "Properties":
				MziGui.Application.ShowPropertiesForObject(this);
				break;

			case "Print":
				Print();
				break;
			case "CopyAsImage":
				// This captures the whole containing article, not just this control.
				Bitmap bmp = AcePrint.CaptureControl(MziArticle.GetArticle(this));
				Clipboard.SetImage(bmp);
				break;

			case "SaveAsImage":
				Bitmap bmp1 = AcePrint.CaptureControl(MziArticle.GetArticle(this));
				SaveAsImage(bmp1);
				break;
			default:
				MziArticle article = MziArticle.GetArticle(this);
				if (article != null)
				{
					article.MenuClick(component, cmd, parm);
				}
				break;
		}
	}

	private void SaveAsImage(Bitmap bmp)
	{
		string savedimages	= "SavedImages";
		AceFile.Instance.CreateUserFolder(null, savedimages);
		SaveFileDialog saveFileDialogImageFile = new SaveFileDialog();
		// The filter order sets the extension. Unknown extensions fall back to PNG in SaveAsImage.
		saveFileDialogImageFile.Filter = "תמונות | *.png; *.jpg; *.jpeg; *.gif; *.bmp; *.tiff | All files(*.*) | *.* ";
		saveFileDialogImageFile.InitialDirectory = Path.Combine(AceFile.Instance.UserAppData, savedimages);
		saveFileDialogImageFile.DefaultExt = "png";
		saveFileDialogImageFile.Title		= "בחר קובץ לשמירת התמונה";
		saveFileDialogImageFile.OverwritePrompt = true;
		saveFileDialogImageFile.FilterIndex = 0;
		saveFileDialogImageFile.RestoreDirectory = true;
		if (saveFileDialogImageFile.ShowDialog() != DialogResult.OK)
		{
			return;
		}
		string fileName = saveFileDialogImageFile.FileName;
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}
		SaveAsImage(bmp, fileName);
	}

	private void SaveAsImage(Image image, string fileName)
	{
		string msg;
		// Saving into the application's system folders is refused.
		if (AceFile.Instance.IsSysPath(fileName))
		{
			msg = "לא ניתן לשמור קבצים למחיצת " + AceFile.Instance.RunDir;
			AceMessageBox.Show(MziGui.Application.Caption, msg);
			return;
		}
		ImageFormat imageFormat = ImageFormat.Png;
		string ext = Path.GetExtension(fileName);
		switch (ext.ToLower())
		{
			case ".gif":
				imageFormat = ImageFormat.Gif;
				break;

			case ".jpg":
			case ".jpeg":
				imageFormat = ImageFormat.Jpeg;
				break;
			case ".png":
				imageFormat = ImageFormat.Png;
				break;
			case ".bmp":
				imageFormat = ImageFormat.Bmp;
				break;
			case ".tif":
			case ".tiff":
				imageFormat = ImageFormat.Tiff;
				break;
		}
		try
		{
			image.Save(fileName, imageFormat);
		}
		catch ( Exception e )
		{
			Logger.WriteException(e, string.Format("Failed to save control {0}:{1} as image file {2}", GetType().Name, Id, fileName));
			msg = "שמירת התמונה לקובץ נכשלה";
			AceMessageBox.Show(MziGui.Application.Caption, msg);
		}
	}

	/// <summary>
	/// Command to show the title of current article
	/// </summary>
	public bool ShowTitle
	{
		get
		{
			MziArticle article = MziArticle.GetArticle(this);
			if (article == null)
			{
				return false;
			}
			return article.ShowTitle;
		}
		set
		{
			MziArticle article = MziArticle.GetArticle(this);
			if (article == null)
			{
				return;
			}
			article.ShowTitle = value;
		}
	}

	/// <summary>
	/// Tells whether the tabs are shown in the current article
	/// </summary>
	public bool ShowTabs
	{
		get
		{
			MziArticle article = MziArticle.GetArticle(this);
			if (article == null)
			{
				return false;
			}
			return article.ShowTabs;
		}
	}

	/// <summary>
	/// Gets/Sets the IsMaximized property
	/// </summary>
	public bool IsMaximized
	{
		get
		{
			return MziGui.IsMaximized(this);
		}
	}

	/// <summary>
	/// Tahs whether the tools of the conyte control are visible
	/// </summary>
	public bool ToolsVisible
	{
		get
		{
			if (!ActiveStatus)
			{
				return false;
			}
			MziArticle article = MziArticle.GetArticle(this);
			if (article == null)
			{
				return false;
			}
			MziControlView currentView = article.CurrentControlView;
			if (currentView == null || currentView.MziControl != this)
			{
				return false;
			}
			return currentView.ToolsVisible;
		}
	}

	/// <summary>
	/// Tells whether the clipboard content can be pasted
	/// </summary>
	public virtual bool CanPaste
	{
		get
		{
			return MziControlHelper.CanPaste();
		}
	}

	/// <summary>
	/// Shows a context menu
	/// </summary>
	/// <param name="component"></param>
	/// <param name="at"></param>
	/// <returns></returns>
	public virtual void ShowMenu(string component, Point at)
	{
		OnBeforeShowMenu(at);
		LanralinMenuManager.Instance.ShowMenu(this, component, at, new LanralinMenuManager.MenuClickDelegate(MenuClick));

	}

	/// <summary>
	/// Shows the context meny programatically
	/// </summary>
	/// <param name="c"></param>
	/// <param name="obj"></param>
	/// <param name="component"></param>
	/// <param name="at"></param>
	public virtual void ShowMenu(Control c, object obj, string component, Point at)
	{
		OnBeforeShowMenu(at);
		LanralinMenuManager.Instance.ShowMenu(c, obj, component, at, new LanralinMenuManager.MenuClickDelegate(MenuClick));

	}

	/// <summary>
	/// Handles the menu show event, which occurs before the menu is shown
	/// </summary>
	/// <param name="pt"></param>
	protected virtual void OnBeforeShowMenu(Point pt)
	{
		// not needed
	}

	private static Dictionary<Type, ConstructorInfo> m_Constructors = new Dictionary<Type, ConstructorInfo>();

	}
}
