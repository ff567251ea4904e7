/*
 * Hosts an embedded web browser inside a docked application control and decides what it shows:
 * item-derived URLs built from a format symbol, a typed or dropped web address, or a message whose
 * link or HTML body is written to a local file. The browser is created on first activation, and
 * addresses or messages set before then are held and replayed at that point. Addresses starting
 * with the internal ace prefix are never loaded; they are parsed into an active item or a context
 * instead. Events from the browser are posted to the application bar's thread, and saved state
 * records whether the address came from an item, so that a restored control navigates by item
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Solvelin.AIEBrowser;

using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using Lanralin.Message;
using Solvelin.Ace;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
	[MziControl("דפדפן", "דפדפן אינטרנט פשוט", "__browser.png", MziControlUsage.All, "כלים")]
	[NeededTool("Solvelin.Ace.UI.ItemChooser")]
	[AceBridge(AceBridgeType.Remote)]
	[TypeConverter(typeof(MziControlTypeConverter))]
	[InnerLinks()]
	[GlassPanel()]

	public class WebBrowserControl : AceRTControlBase, IAceMessagesListener
	{
		#region Constants
		/// <summary>
		/// URLs with this prefix are internal commands handled by DoRedirect rather than pages to
		/// load.
		/// </summary>
		private const string aceprefix = "ace://url/";
		/// <summary>
		///  קידומת לקובץ HTML
		/// </summary>
		private const string m_HtmlPrefix = "untitled";
		/// <summary>
		/// סיומת לקובץ HTML
		/// </summary>
		private const string m_HtmlExtension = ".html";

		/// <summary>
		/// Lets the static list overload of Show re-post itself through BeginInvoke when it is
		/// called off the UI thread.
		/// </summary>
		private delegate void Show2Delegate(List<LanralinMessage> messages);
		#endregion

		#region Fields

		private static string m_HomeAddress = "http://www.tase.co.il";
		
		/// <summary>
		/// Created once, in InitControl, on the first activation; it stays null before that, and
		/// every navigation path checks for this.
		/// </summary>
		protected aiebrowser browser_;
		/// <summary>
		/// Delays handling of ace: URLs raised by the page so that they run from a UI timer tick
		/// rather than inside the browser callback.
		/// </summary>
		private System.Windows.Forms.Timer m_RedirectTimer = new System.Windows.Forms.Timer();
		private string m_RedirectUrl = string.Empty;
		private Form m_PrevActiveForm;
		private string m_SelectedFormatSymbol = string.Empty;
		/// <summary>
		/// Address set while no browser exists yet; OnControlActivate replays it and clears it.
		/// </summary>
		private string m_holdURL = String.Empty;
		/// <summary>
		/// The message most recently given to NavigateTo, kept even while inactive so that
		/// activation can show it later.
		/// </summary>
		protected LanralinMessage m_PendingMessage = null;
		/// <summary>
		/// int.MinValue means no source is known, and RegisterMessagesListener skips registration
		/// in that case.
		/// </summary>
		private int m_LayMessageSourceId = int.MinValue;
		private string m_LayMessageSubject = null;
		private bool m_NeedRegister;
		protected bool SupportSetCodeJS = false;
		/// <summary>
		/// The URL last derived from an item; save and reconnect logic compare it with m_WebAddress
		/// to tell item navigation from a fixed address.
		/// </summary>
		private string m_lastItemUrl = string.Empty;
		private Point m_LastScreenLocation = Point.Empty;
		private string m_WebAddress = string.Empty;
		private static Show2Delegate m_Show2Delegate = new Show2Delegate(Show);
		/// <summary>
		/// Address restored from the saved BackupUrl attribute, used when no item URL can be built.
		/// </summary>
		private string m_BackupUrl = null;
		private string m_HtlmPath = null;
		private bool m_ReflectSkinOnHtml = false;
		/// <summary>
		/// True only while OnMessagesRefresh re-navigates, so that SaveHtmlToFile does not register
		/// a listener again during that refresh.
		/// </summary>
		private bool m_OnNeedRefresh = false;

		#endregion

		#region Constructor

		public WebBrowserControl()
		{
			this.Dock = System.Windows.Forms.DockStyle.None;
			this.Size = new Size(300, 300);
			SetAllowDrop(true);
			m_RedirectTimer.Tick += new EventHandler(RedirectTimer_Tick);
			// With a 30 ms interval, a redirect raised by the page runs on the next UI tick after
			// the browser event returns.
			m_RedirectTimer.Interval = 30;
			IsSingleItem = true;
		}
		#endregion

		#region Methods

		void RedirectTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes each queued redirect run once; a second ace: URL that arrives
			// before the tick overwrites m_RedirectUrl, so only the later one runs.
			m_RedirectTimer.Stop();
			DoRedirect(m_RedirectUrl);
		}

		protected virtual void ReplaceContext(Context ctx)
		{
			Context = ctx;
		}

		private bool DoRedirect(string url)
		{
			// Returns false for ordinary URLs so that InternalNavigate goes on to load them; any
			// ace-prefixed URL returns true even if neither pattern matches.
			if (!url.StartsWith(aceprefix))
				return false;
			Logger.WriteVerbose("Redirecting from URL {0}", url);

			string cmd = url.Remove(0, aceprefix.Length);
			string[] arrItems = new string[0];
			// arrItems is filled only when this first pattern matches; entries are separated by
			// semicolons.
			if (cmd == (rx)(rx_i)@"itemlist=")
				arrItems = rx.Post.Split(';');
			// Only a single non-empty entry becomes the active item, so a list of two or more
			// entries is ignored here.
			if (arrItems.Length == 1 && !string.IsNullOrEmpty(arrItems[0]))
			{
				Item item = new Item(arrItems[0]);
				ReplaceActiveItem(item);
			}
			// The braces group captured here, for example {a=1}, is passed whole to the Context
			// constructor.
			if (cmd == (rx)(rx_i)@"context=(\{[^\}]+\})")
			{
				Context ctx = new Context(rx.D1);
				ReplaceContext(ctx);
			}
			return true;
		}

		protected override bool SetActiveItem(Item item)
		{
			// Takes the item only in single-item mode and when the cluster holds at most one
			// element; it then replaces that element and raises the cluster change.
			if (!IsSingleItem)
				return false;
			List<ClusterElement> elements = Cluster.Elements;
			if (elements != null && elements.Count > 1)
				return false;
			AceBase.SetLastActiveItem(item);
			Cluster.Elements.Clear();
			Cluster.Add(item);
			OnClusterChanged();
			return true;
		}

		private void InitControl(aiebrowser br)
		{
			// Runs once: later activations return here, so handlers are never attached twice.
			if (browser_ != null)
				return;
			browser_ = br;
			if (browser_ == null)
				throw new AceException("Failed to create aiebrowser");
			SetAllowDrop(true);
			browser_.AddressChanged += browser__AddressChanged;
			browser_.aieMessageReceived += new aiebrowser.aieBrowserMessageHandler(browser__aieMessageReceived);
			browser_.FKeyDown += new aiebrowser.aieBrowserMessageHandler(browser__FKeyDown);
			browser_.HTMLNotify += new aiebrowser.aieBrowserMessageHandler(browser__HTMLNotify);
			browser_.Dock = DockStyle.Fill;
			browser_.BackColor = GetDrawStyle().BackColor;
			this.Controls.Add(browser_);
			Logger.WriteVerbose("WebBrowser for {0} will be: {1}", this.Id, browser_.BrowserType.ToString());
		}

		protected virtual void browser__HTMLNotify(aieBrowserEventArgs e)
		{
			// A right-click in the page first closes any open application menu, then shows this
			// control's menu 50 ms later at the current cursor position.
			if (e.Url == "contextmenu")
			{
				LanralinMenuManager.Instance.CloseOpenedMenu();
				System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
				t.Interval = 50;
				t.Enabled = true;
				t.Tick += (sender, ev) =>
					{
						t.Stop();
						ShowMenu(this.PointToClient(Cursor.Position));
					};
				t.Start();
			}
			else if (e.Url == "mouseclick")
			{
				// A plain click only closes an application menu that is already open.
				LanralinMenuManager.Instance.CloseOpenedMenu();
				return;
			}
		}
		
		private void browser__FKeyDown(aieBrowserEventArgs e)
		{
			System.Windows.Forms.Keys fnkeys = System.Windows.Forms.Keys.None;
			// LongParam is parsed by its string form into key flags; on failure fnkeys stays
			// Keys.None, and the result is combined with the key code from IntParam.
			Enum.TryParse<System.Windows.Forms.Keys>(e.Message.LongParam.ToString(), out fnkeys);
			System.Windows.Forms.Keys keys = (System.Windows.Forms.Keys)e.Message.IntParam | fnkeys;
			Action act = () => { ProcessKeyDown(keys); };
			// Key handling is posted to the application bar's thread, where the enclosing notebook
			// processes it as a normal key press.
			MziGui.Application.AceBar.BeginInvoke(act);
		}

		private void ProcessKeyDown(System.Windows.Forms.Keys keys)
		{
			Message msg = new Message();
			MziNotebook np = MziNotebook.GetWindow(this);
			if (np != null)
				np.ProcessKey(ref msg, keys);
		}

		private void browser__aieMessageReceived(aieBrowserEventArgs e)
		{
			if (e.Message.NotifyCode == iemessage.Notification.HTMLAceEvent)
			{
				string r = e.Url;
				Logger.WriteVerbose("WebBrowserControl: SpecialAce message {0}", r);
				// The URL is unescaped before it is stored, so an escaped prefix such as ace%3A...
				// would not pass this check.
				if (r.StartsWith("ace:"))
				{
					m_RedirectUrl = System.Uri.UnescapeDataString(r);
					m_RedirectTimer.Start();
				}
			}
			else if (e.Message.NotifyCode == iemessage.Notification.HTMLContextMenuClick)
			{
				string s = e.Message.StrParam;
				Logger.WriteError("WebBrowserControl: browser context menu clicked? {0}", s);
			}
		}

		protected virtual void browser__AddressChanged(aieBrowserEventArgs e)
		{
			OnPropertyChanged();
			OnCaptionChanged();
			MziArticle article = MziArticle.GetArticle(this);
			if (article != null)
			{
				article.RefreshNavigationButtons();
			}
			// Focus goes back to the form that was active when navigation began, unless another
			// form has become active since then.
			if (Form.ActiveForm == null || Form.ActiveForm == m_PrevActiveForm)
			{
				Control ctrl = FindFocusedControl(m_PrevActiveForm);
				if (ctrl != null)
					ctrl.Focus();
			}
		}

		[GlobalizedDisplayName("דף הבית")]
		[GlobalizedCategory("Properties")]
		public string HomeAddress
		{
			get
			{
				return AceBase.ApplicationOptions.HomePage;
			}
			set
			{
				// Empty values are ignored, and values that are not absolute URIs fail in the Uri
				// constructor and are only logged, so the stored home page is left unchanged.
				if (string.IsNullOrEmpty(value))
					return;
				try
				{
					new Uri(value);
				}
				catch (Exception e)
				{
					Logger.WriteWarning("{0} is not a valid WebAddress. {1}", value, e.Message);
					return;
				}
				m_HomeAddress = value;
				AceBase.ApplicationOptions.HomePage = value;
			}
		}

		public aiebrowser Browser
		{
			get { return browser_; }
		}

		protected virtual aiebrowser GetBrowser()
		{
			// A BrowserOptions value of 0 selects the embedded IE9 engine; any other value selects
			// the Chrome engine.
			aiefarm.BROWSER_TYPE bt = aiefarm.BROWSER_TYPE.ABB_CHROME;
			if (AceBase.ApplicationOptions.BrowserOptions == 0)
				bt = aiefarm.BROWSER_TYPE.ABB_IE9_EMBEDDED;
			// The browser is created against the active form, or against this control's own form
			// when no form is active.
			Form frm = Form.ActiveForm;
			if (frm == null)
				frm = this.FindForm();
			Logger.WriteVerbose("{0}.GetBrowser({1})", this.GetType(), bt);
			return aiefarm.GetBrowser(frm, bt);
		}

		protected override void OnControlActivate(bool firstTime)
		{
			if (firstTime)
			{
				m_WebAddress = string.Empty;
				aiebrowser br = GetBrowser();
				InitControl(br);
			}
			base.OnControlActivate(firstTime);
			// A pending message takes precedence over a held address; the listener is registered
			// only when no message is pending but a saved subject exists, as after a restore.
			if (m_PendingMessage != null)
			{
				NavigateTo(m_PendingMessage);
			}
			else if (!string.IsNullOrEmpty(m_holdURL))
			{
				WebAddress = m_holdURL;
				m_holdURL = string.Empty;
			}
			if (m_PendingMessage == null && !string.IsNullOrEmpty(m_LayMessageSubject))
				RegisterMessagesListener();
		}

		/// <summary>
		/// Unregistering on deactivation means message refreshes reach only active controls;
		/// activation registers again.
		/// </summary>
		protected override void OnControlDeactivated()
		{
			UnRegisterMessagesListener();
			base.OnControlDeactivated();
		}

		void cm_Opening(object sender, CancelEventArgs e)
		{
			HandleContextMenuOpening(sender, e, this);
		}

		public static void HandleContextMenuOpening(object sender, CancelEventArgs e, AceControlBase ctrl)
		{
			// Rebuilds the menu each time it opens: the control's commands, then the article's
			// commands, each group followed by a separator, then style and properties entries;
			// with no article the last two groups are left out.
			e.Cancel = false;
			ContextMenuStrip menu = sender as ContextMenuStrip;
			menu.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			menu.Items.Clear();

			List<ICommand> commands = ctrl.GetCurrentCommands(ctrl);
			foreach (ICommand command in commands)
				menu.Items.Add(ObjectBrowser.ToolStripItemFromCommand(command));
			if (commands.Count > 0)
				menu.Items.Add(new ToolStripSeparator());
			MziArticle article = MziArticle.GetArticle(ctrl);
			if (article == null)
				return;
			commands = article.GetCurrentCommands(ctrl);
			foreach (ICommand command in commands)
				menu.Items.Add(ObjectBrowser.ToolStripItemFromCommand(command));
			if (commands.Count > 0)
				menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add(ObjectBrowser.ToolStripItemFromCommand(new ShowStyleEditorCommand(ctrl)));
			menu.Items.Add(ObjectBrowser.ToolStripItemFromCommand(new ShowPropertiesCommand(ctrl)));
		}

		[AceCommand("מאפיינים", "Solvelin.Ace.UI.Resources.properties.png;Mzi", "כללי")]
		public void ShowProperties()
		{
			MziGui.Application.ShowPropertiesForObject(this);
		}

		[GlobalizedDisplayName("סוג ניווט מבוסס נייר")]
		[Saveable()]
		[DependsOn("WebAddress")]
		[GlobalizedCategory("Properties")]
		public string SelectedFormatSymbol
		{
			get
			{
				return m_SelectedFormatSymbol;
			}
			private set
			{
				// Any change to a non-empty symbol triggers navigation to the active item, or to
				// the last active item of this type; this is skipped when a fixed address is set
				// and the cluster is empty.
				if (m_SelectedFormatSymbol == value)
					return;
				m_SelectedFormatSymbol = value;
				if (string.IsNullOrEmpty(m_SelectedFormatSymbol))
					return;
				if (!string.IsNullOrEmpty(m_WebAddress))
				{
					if (this.Cluster.Elements.Count == 0)
						return;
				}
				Item item = GetActiveItem();
				if (item == null || item == Item.Empty)
					item = AceBase.GetLastActiveItem(ItemType);
				if (item != null && item != Item.Empty)
					DoItemNavigate(item);
				OnPropertyChanged();
			}
		}

		public Uri Url
		{
			set
			{
				try
				{
					if (value == null)
						return;
					// The address is recorded even while inactive, but the browser is loaded only
					// when the control is active and the browser exists.
					m_WebAddress = value.ToString();
					if (!ActiveStatus)
						return;
					if (browser_ != null)
					{
						InternalNavigate(value.AbsoluteUri);
					}
				}
				catch (Exception ex)
				{
					Logger.WriteException(ex);
				}
			}
		}

		public System.Windows.Forms.Control FindFocusedControl(System.Windows.Forms.Control control)
		{
			if (control == null)
				return control;
			ContainerControl container;
			// Follows ActiveControl down through nested containers to the innermost focused
			// control; it returns null when a container has no active control.
			while ((container = control as ContainerControl) != null)
			{
				control = container.ActiveControl;
			}
			return control;
		}

		protected virtual bool InternalNavigate(string url)
		{
			if (browser_ == null)
				return false;
			// Internal ace: URLs are handled by DoRedirect and report false, since the browser
			// does not navigate.
			if (DoRedirect(url))
				return false;
			Logger.WriteVerbose("InternalNavigate to {0}", url);

			// The form recorded here is the one browser__AddressChanged gives focus back to after
			// the page changes.
			m_PrevActiveForm = Form.ActiveForm;
			if (m_PrevActiveForm == null)
				m_PrevActiveForm = this.FindForm();
			browser_.Navigate(url);
			return true;
		}

		public static WebBrowserControl OpenFloating()
		{
			return MziControlHelper.OpenFloating(typeof(WebBrowserControl)) as WebBrowserControl;
		}

		public static WebBrowserControl Show(LanralinMessage message)
		{
			// Messages with a negative SourceId are rejected, and no window is opened for them.
			if (message.SourceId < 0)
				return null;
			WebBrowserControl control = OpenFloating();
			if (control == null)
				return null;
			control.NavigateTo(message);
			SetMessageCaption(control, message);
			return control;
		}

		public static void Show(List<LanralinMessage> messages)
		{
			if (messages == null || messages.Count == 0)
				return;
			// When called off the UI thread, the list is re-posted to the application bar through
			// the static delegate and processed on its next run.
			if (MziGui.Application.AceBar.InvokeRequired)
			{
				MziGui.Application.AceBar.BeginInvoke(m_Show2Delegate, new object[] { messages });
				return;
			}
			WebBrowserControl browser = OpenFloating();
			if (browser == null)
				return;
			// The first message goes into a new floating control, and each further message gets a
			// new control added as a tab of the same article, so n messages give n tabs.
			MziFrameWin win = MziFrameWin.GetAceFrameWin(browser);
			if (win != null)
				win.PlsCloseAll = true;
			browser.NavigateTo(messages[0]);
			MziArticle article = MziArticle.GetArticle(browser);
			if (article == null)
				return;
			for (int i = 1; i < messages.Count; ++i)
			{
				WebBrowserControl ctrl = new WebBrowserControl();
				article.InternalAddMziControl(ctrl, -1, false);
				ctrl.NavigateTo(messages[i]);
			}
			for (int i = 0; i < messages.Count; i++)
			{
				// Captions are set by tab index and stop at the first index without a tab.
				if (article.ControlViewCollection.Count <= i)
					return;
				SetMessageCaption(article, messages[i], i);
			}
		}

		private static void SetMessageCaption(WebBrowserControl browser, LanralinMessage message)
		{
			MziArticle article = MziArticle.GetArticle(browser);
			SetMessageCaption(article, message, 0);
		}

		private static void SetMessageCaption(MziArticle article, LanralinMessage message, int tabIndex)
		{
			if (article == null || tabIndex >= article.ControlViewCollection.Count)
				return;

			string s = message.Subject;
			int n = 16;
			// Subjects longer than 13 characters are cut. For example, a 20-character subject
			// keeps its first 13 characters, followed by "..." and a right-to-left mark so that
			// the ellipsis stays at the end in right-to-left text.
			if (s != null && s.Length > n - 3)
				s = s.Substring(0, n - 3) + @"..." + "\u200F";
			string txt = "הודעה - " + s;
			article.ControlViewCollection[tabIndex].Caption = txt;
		}

		[Saveable()]
		public string MessageSubject
		{
			get
			{
				// While a message is pending, its own subject and source win over the saved
				// values, which only matter after a restore.
				if (m_PendingMessage != null)
					return m_PendingMessage.Subject;
				return m_LayMessageSubject;
			}
			set
			{
				m_LayMessageSubject = value;
			}
		}

		[Saveable()]
		public int MessageSourceId
		{
			get
			{
				if (m_PendingMessage != null)
					return m_PendingMessage.SourceId;
				return m_LayMessageSourceId;
			}
			set
			{
				m_LayMessageSourceId = value;
			}
		}

		public void NavigateTo(LanralinMessage message)
		{
			// The message is stored before the active check, so that OnControlActivate can replay
			// it when the control is still inactive.
			m_PendingMessage = message;
			if (!ActiveStatus || m_PendingMessage == null)
				return;


			if (message.Link != null)
			{
				Uri url = message.Link;
				if (url.IsAbsoluteUri)
				{
					Url = url;
				}
				else
				{
					// Relative links are resolved under the core root's down folder; if that
					// folder does not exist, nothing is loaded, although the message is still
					// marked below.
					string coreRoot = CoreClient.Instance.GetCoreProperty("CoreRoot");
					string path = Path.Combine(coreRoot, "down");
					if (Directory.Exists(path))
					{
						Url = new Uri(Path.Combine(path, url.ToString()));
					}
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(message.MessageBody))
				{
					// A message without a link is shown from its body saved as a local HTML file;
					// with no body yet, the HTML is requested from the messages manager.
					this.DocumentText = message.GetBodyAsHtml();
				}
				else
				{
					AceMessagesManager.Instance.BeginGettingMessageHtml(this, message);
				}
				ReflectSkinOnHtml = true;
			}

			AceMessagesManager.Instance.MarkMessage(message, true);
		}

		[Saveable()]
		public bool NeedRegister
		{
			get { return m_NeedRegister; }
			set { m_NeedRegister = value; }
		}

		private void RegisterMessagesListener()
		{
			// Registers only for controls that show saved HTML (NeedRegister), while active, and
			// with a known source; the request asks that source for one message in any read state.
			if (!m_NeedRegister || !ActiveStatus)
				return;
			int id = MessageSourceId;
			if (id == int.MinValue)
				return;
			string[] sourceIds = new string[]{id.ToString()};
			int time = int.MaxValue;
			int count = 1;
			LanralinReadState state = (LanralinReadState)Enum.ToObject(typeof(LanralinReadState), ReadFilter.All);
			LanralinMessageRequest request = new LanralinMessageRequest(LanralinTypeServer.UserSources, sourceIds, count, time, state);
			AceMessagesManager.Instance.RegisterMessagesListener(this, request);
		}

		private void UnRegisterMessagesListener()
		{
			AceMessagesManager.Instance.UnRegisterMessagesListener(this);
		}

		protected bool IsEqualOrDifferOnlyBySeccode(string url1, string url2)
		{
			string pattern = @"seccode=[^&]+";
			return IsEqualOrDifferOnlyByPattern(url1, url2, pattern);
		}

		protected bool IsEqualOrDifferOnlyByPattern(string url1, string url2, string pattern)
		{
			// Equal strings, including two nulls, match; if only one is empty they differ.
			// Otherwise both are split on the pattern and the remaining pieces must match in order
			// and number.
			if (url1 == url2)
				return true;
			if (string.IsNullOrEmpty(url1) || string.IsNullOrEmpty(url2))
				return false;
			// For example, "q?seccode=1&x=2" and "q?seccode=9&x=2" both split into "q?" and
			// "&x=2", so they count as equal.
			string[] s1 = System.Text.RegularExpressions.Regex.Split(url1, pattern);
			string[] s2 = System.Text.RegularExpressions.Regex.Split(url2, pattern);
			if (s1.Length != s2.Length)
				return false;
			for (int i = 0; i < s1.Length; ++i)
			{
				if (s1[i] != s2[i])
					return false;
			}
			return true;
		}


		protected virtual bool IsEqualUrls(string url1, string url2)
		{
			return IsEqualOrDifferOnlyBySeccode(url1, url2);
		}

		protected virtual void DoItemNavigate(Item it)
		{
			// Item changes can come from other threads, so navigation is posted to the application
			// bar's thread.
			if (MziGui.Application.AceBar.InvokeRequired)
			{
				Action act = () => { DoItemNavigate(it); };
				MziGui.Application.AceBar.BeginInvoke(act);
				return;
			}

			Uri url = GetUri(it);
			// When no item URL can be built, the restored backup address, or else the current
			// address, is used.
			if (url == null)
			{
				string bu = BackupUrl;
				if (String.IsNullOrEmpty(bu))
					return;
				url = new Uri(bu);
			}
			if (m_WebAddress == url.AbsoluteUri)
				return;
			if (it != null && browser_ != null && this.SupportSetCodeJS)
			{
				// With SupportSetCodeJS, a page that differs only by its seccode parameter is not
				// reloaded.
				if (m_WebAddress != null && IsEqualUrls(m_WebAddress, url.AbsoluteUri))
				{
					return;
				}
			}
			// Recording the URL as item-derived lets saving and reconnecting tell it apart from a
			// fixed address.
			m_lastItemUrl = url.AbsoluteUri;
			this.WebAddress = url.AbsoluteUri;
		}

		protected virtual Uri GetUri(Item it)
		{
			if (it == null)
				return null;

			// The default symbol is written to the field directly, so the setter's navigation is
			// not triggered from inside navigation.
			if (String.IsNullOrEmpty(m_SelectedFormatSymbol))
				m_SelectedFormatSymbol = "GeneralUrlFormat";
			string url = CoreClient.GetItemUrl(it.Symbol, SelectedFormatSymbol);
			if (String.IsNullOrEmpty(url))
				return null;
			return new Uri(url);
		}

		[AceCommand("שמור תבנית", "Solvelin.Ace.UI.Resources.save.png;Mzi", "כללי")]
		public void MakeTemplate()
		{
			AceControlsManager.Instance.SaveAsTemplate(this, false);
		}

		public static bool CanAcceptObjects(System.Windows.Forms.IDataObject data)
		{
			if (data.GetDataPresent("UniformResourceLocator"))
			{
				return true;
			}
			return false;
		}

		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs drgevent)
		{
			if (drgevent.Data.GetDataPresent("UniformResourceLocator"))
			{
				// Browsers put a dragged link under this data format; other drops go to the base
				// handling.
				MemoryStream ms = drgevent.Data.GetData("UniformResourceLocator") as MemoryStream;
				// The whole stream is read as the ASCII URL, up to its first null character.
				if (ms == null)
					return;
				byte[] buf = ms.ToArray();
				string adres = System.Text.Encoding.ASCII.GetString(buf, 0, buf.Length);
				int nullIndex = adres.IndexOf('\0');
				if (nullIndex >= 0)
					adres = adres.Substring(0, nullIndex);
				WebAddress = adres;
				return;
			}
			base.OnDragDrop(drgevent);
		}

		protected override void HandleDragOver(object sender, DragEventArgs e)
		{
			// A locked control refuses every drag.
			if (Locked)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			base.HandleDragOver(sender, e);
		}

		protected override void SetAllowDrop(bool allow)
		{
			this.AllowDrop = allow;
			if (this.browser_ != null)
				browser_.AllowDrop = allow;
		}

		protected override void HandleGuiTimer(object sender, EventArgs e)
		{
			base.HandleGuiTimer(sender, e);
			Point p = this.PointToScreen(this.Location);
			// The browser is told about moves only when the screen position changes; the first
			// sample sets the baseline without a notification.
			if (p != m_LastScreenLocation && m_LastScreenLocation != Point.Empty)
			{
				if (browser_ != null)
					browser_.Moved();
			}
			m_LastScreenLocation = p;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The timer is stopped and detached before the browser, so a queued redirect tick
				// does not run against a disposed browser.
				if (m_RedirectTimer != null)
					m_RedirectTimer.Stop();
				m_RedirectTimer = null;
				UnRegisterMessagesListener();
				if (browser_ != null)
				{
					browser_.AddressChanged -= browser__AddressChanged;
					browser_.aieMessageReceived -= new aiebrowser.aieBrowserMessageHandler(browser__aieMessageReceived);
					browser_.FKeyDown -= new aiebrowser.aieBrowserMessageHandler(browser__FKeyDown);
					browser_.HTMLNotify -= new aiebrowser.aieBrowserMessageHandler(browser__HTMLNotify);
					// The browser is removed from Controls and disposed only after its handlers
					// have been detached.
					this.Controls.Clear();
					browser_.Dispose();
					browser_ = null;
				}
			}
			base.Dispose(disposing);
		}


		private void WebBrowserControl_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
		}
		#endregion

		#region Properties
		[Saveable()]
		[MziProperty(typeof(AceToolStripWebAddress))]
		[GlobalizedCategory("Properties")]
		[DependsOn("SelectedFormatSymbol")]
		[GlobalizedDisplayName("כתובת אינטרנט")]
		public string WebAddress
		{
			get
			{
				return m_WebAddress;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					return;
				try
				{
					Uri uri = new Uri(value, UriKind.RelativeOrAbsolute);
					if (uri.IsAbsoluteUri)
					{
						m_WebAddress = uri.AbsoluteUri;
					}
					else
					{
						System.UriBuilder builder = new UriBuilder("http", uri.OriginalString);
						m_WebAddress = builder.Uri.AbsoluteUri;
					}

					// Without a browser, the raw value is held and replayed on activation;
					// otherwise the normalized address is loaded at once.
					if (browser_ == null)
						m_holdURL = value;
					else
					{
						m_holdURL = "";
						InternalNavigate(m_WebAddress);
					}
				}
				catch (Exception e)
				{
					Logger.WriteException(e, value);
				}
			}
		}

		private string BackupUrl
		{
			get
			{
				if (!string.IsNullOrEmpty(m_BackupUrl))
					return m_BackupUrl;
				return m_WebAddress;
			}
		}
		#endregion

		#region Aiedu integration
		public override XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			// The address is blanked during the base save when it came from an item
			// (case-insensitive match), so a restored control navigates by item; a fixed address
			// clears the cluster query instead. The address is restored afterwards, and it is
			// always written as BackupUrl.
			string wa = m_WebAddress;
			if (string.Compare(m_WebAddress, m_lastItemUrl, true) == 0)
				m_WebAddress = string.Empty;
			else if (!string.IsNullOrEmpty(m_WebAddress))
				Cluster.Query = string.Empty;
			XmlElement element = base.GetXmlElement(doc, saveableOption);
			if (!string.IsNullOrEmpty(wa))
				element.SetAttribute("BackupUrl", wa);
			m_WebAddress = wa;
			return element;
		}

		public override void OnClusterItemsChanged()
		{
			base.OnClusterItemsChanged();
			Item item = GetActiveItem();
			if (item != null && item != Item.Empty)
				DoItemNavigate(item);
		}

		/// <summary>
		/// Handles context changed event
		/// </summary>
		protected override void OnContextChanged(Context newContext)
		{
			base.OnContextChanged(newContext);
			Item it = GetActiveItem();
			// In these modes an empty active item stops here, with no fallback; otherwise a null
			// item falls back to the last active item of this type.
			if (SupportSetCodeJS || !this.m_SupportAccount)
			{
				if (it == null || it == Item.Empty)
					return;
			}
			if (it == null)
				it = AceBase.GetLastActiveItem(ItemType);
			DoItemNavigate(it);
		}

		/// <summary>
		/// Handles connect events.
		/// Loads control from core
		/// </summary>
		protected override bool OnConnectToCore()
		{
			if (!base.OnConnectToCore())
				return false;
			// After reconnecting, only item-derived addresses are rebuilt, so a fixed address the
			// user chose is kept.
			if (string.Compare(m_WebAddress, m_lastItemUrl, true) == 0)
			{
				Item item = GetActiveItem();
				if (item != null && item != Item.Empty)
					DoItemNavigate(item);
			}
			return true;
		}
		
		public override string ToString()
		{
			return Locale.GetString("דפדפן"); //get the current locale and return the localized name
		}

		public Image Image
		{
			get
			{
				// The image comes from the MziControl attribute on the runtime type, so subclasses
				// show their own attribute's image.
				MziControlAttribute attr = Reflection.GetAttribute(typeof(MziControlAttribute), this.GetType()) as MziControlAttribute;
				return attr.Image;
			}
		}

		[AceCommand("טען מחדש", "Solvelin.Ace.UI.Resources.refreshweb.png;Mzi", "כללי")]
		public void Refresh()
		{
			try
			{
				if (browser_ != null)
					browser_.Refresh();
			}
			catch { }
		}

		[AceCommand("דף הבית", "Solvelin.Ace.UI.Resources.homeweb.png;Mzi", "כללי")]
		public void Home()
		{
			WebAddress = this.HomeAddress;
		}

		public bool CanGoBack
		{
			get
			{
				return false;
			}
		}

		[AceCommand("פתח בדפדפן חיצוני", "Solvelin.Ace.UI.Resources.browsert.png;Mzi", "כללי")]
		public void OpenInExternalBrowser()
		{
			try {
				// A message box is shown both when the address is empty and when starting the
				// external process fails.
				if (!string.IsNullOrEmpty(WebAddress)) {
					System.Diagnostics.Process.Start(this.WebAddress);
					return;
				}
			} catch (Exception ex) {
				Logger.WriteException(ex, string.Format("Could not open URL {0} in external browser", WebAddress));
			}
			AceMessageBox.Show(AceMessageBoxButtons.OK, AceMessageBoxResult.None, "פתיחת כתובת אינטרנט", "לא ניתן לפתוח כתובת");
		}

		public bool CanGoForward
		{
			get
			{
				return false;
			}
		}

		public void GoBack()
		{
			try
			{
			}
			catch { }
		}

		public void GoForward()
		{
			try
			{
			}
			catch { }
		}

		public string DocumentText
		{
			set
			{
				// The HTML is written to this control's file and then loaded through Url, which
				// records the address.
				Uri uri = SaveHtmlToFile(value);
				if (uri != null)
				{
					this.Url = uri;
				}
			}
		}

		private Uri SaveHtmlToFile(string htmlText)
		{
			string relfolder = "WebPages";
			string folder = AceFile.Instance.CreateUserFolder(null, relfolder);
			// The unique file name is chosen once per control and overwritten on later writes;
			// choosing it also enables listener registration.
			if (m_HtlmPath == null)
			{
				m_HtlmPath = Lanralin.Misc.Misc.GetUniqueFile(folder, m_HtmlPrefix, m_HtmlExtension);
				m_NeedRegister = true;
			}

			// During a refresh triggered by OnMessagesRefresh this step is skipped, since the
			// listener is already registered.
			if (!m_OnNeedRefresh)
				RegisterMessagesListener();

			AceFile.Instance.TryWriteUserFile(null, m_HtlmPath, htmlText);
			return new Uri(m_HtlmPath);
		}

		public override string Caption
		{
			get
			{
				return base.Caption;
			}
		}

		public bool ReflectSkinOnHtml
		{
			get
			{
				return m_ReflectSkinOnHtml;
			}
			set
			{
				m_ReflectSkinOnHtml = value;
			}
		}

		protected override void OnSkinChanged()
		{
			// The draw style is always applied, but the caption update and repaint happen only
			// while active.
			if (ActiveStatus)
				OnCaptionChanged();
			DrawStyle ds = GetDrawStyle();
			AceSkinManager.SimpleApplyDrawStyle(this, ds);
			if (ActiveStatus)
				Invalidate();
		}

		public override void LoadFromElement(XmlElement xmlElement)
		{
			if (xmlElement != null)
			{
				// Read before the base load so that a missing attribute leaves any earlier backup
				// address in place.
				string bu = xmlElement.GetAttribute("BackupUrl");
				if (!string.IsNullOrEmpty(bu))
					m_BackupUrl = bu;
			}
			base.LoadFromElement(xmlElement);
		}
		#endregion
		
		#region IAceMessagesListener Members

		public string MessagesRequestId { get; set;}

		public bool TotalRefreshRequest { get; set; }

		public void OnMessagesRefresh(List<LanralinMessage> messages)
		{
			try
			{
				XMziBar bar = AceBase.Application.AceBar;
				if (bar == null || bar.IsDisposed)
					return;

				// Results may come from another thread, and the call is re-posted to the bar's
				// thread; nothing runs once the bar is gone.
				if (bar.InvokeRequired)
				{
					Action act = () => { OnMessagesRefresh(messages); };
					bar.BeginInvoke(act);
					return;
				}
				if (!ActiveStatus || (m_PendingMessage == null && string.IsNullOrEmpty(MessageSubject)))
					return;
				string subject = MessageSubject;
				// Matches on both source and subject; the first match is shown unless it equals
				// the message already pending.
				LanralinMessage[] found = messages.Where(m => m.SourceId == this.MessageSourceId &&
					m.Subject == subject).ToArray();
				if (found.Length > 0)
				{
					if (m_PendingMessage != null)
					{
						if (m_PendingMessage.Equals(found[0]))
						{
							return;
						}
					}
					m_OnNeedRefresh = true;
					NavigateTo(found[0]);
					m_OnNeedRefresh = false;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
		}

		public void OnMessageHtmlTextReceived(LanralinMessage message, string text)
		{
		}

		public override object Clone()
		{
			WebBrowserControl b = base.Clone() as WebBrowserControl;
			// Copying WebAddress goes through its setter, so the clone either navigates at once or
			// holds the address until it is activated.
			b.SelectedFormatSymbol = this.SelectedFormatSymbol;
			b.WebAddress = this.WebAddress;
			b.m_BackupUrl = this.m_BackupUrl;
			b.m_lastItemUrl = this.m_lastItemUrl;
			b.MessagesRequestId = this.MessagesRequestId;
			b.ReflectSkinOnHtml = this.ReflectSkinOnHtml;
			return b;
		}
		#endregion
	}
}
