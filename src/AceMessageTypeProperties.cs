/*
 * Defines the event data and settings types for a messages center, plus a control for choosing
 * message sources. Three event-argument classes carry a removed source, an edited source, or a
 * snapshot of message read flags. A static helper reads an enum value's image, caption and
 * description through Reflection. MessagesCenterOptions holds the saved options, checking each
 * value and raising a change only when the value really changes. MessagesSourceChooser pairs a
 * sources tree with an editor panel. Picking a group or a source switches the editor between add
 * and edit mode. Its buttons add or edit RSS sources through AceMessagesManager.Instance. On
 * activation it takes the selected control of the page's active article and reflects that
 * control's properties as checks in the tree.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using Lanralin;
using Lanralin.Message;
using Solvelin.Ace.Util;
using Lanralin.ConfigurationHandling;

namespace Solvelin.Ace.UI
{
	#region[MyRegion]
	public class AceMessageSourceRemovedEventArgs : EventArgs
	{
		private AceMessageSource m_RemovedSource;

		public AceMessageSourceRemovedEventArgs(AceMessageSource removedSource)
		{
			m_RemovedSource = removedSource;
		}

		public AceMessageSource RemovedSource
		{
			get { return m_RemovedSource; }
		}
	}
	#endregion
	public class AceMessageSourceAfterEditEventArgs : EventArgs
	{
		private LanralinMessageSource m_EditedSource;

		public AceMessageSourceAfterEditEventArgs(LanralinMessageSource editedSource)
		{
			m_EditedSource = editedSource;
		}

		public LanralinMessageSource EditedSource
		{
			get { return m_EditedSource; }
		}
	}
	/// <summary>
	/// Copies each message's Read flag, keyed by Id, when the object is built, so later changes to
	/// the messages do not change the event data; if two messages share an Id, the later one in the
	/// list wins.
	/// </summary>
	public class MessagesReadChangedEventArgs : EventArgs
	{
		private Dictionary<int, bool> m_MessagesReadStatuses = new Dictionary<int, bool>();

		public MessagesReadChangedEventArgs(List<LanralinMessage> messages)
		{
			foreach (LanralinMessage lanralinMessage in messages)
			{
				m_MessagesReadStatuses[lanralinMessage.Id] = lanralinMessage.Read;
			}
		}

		public Dictionary<int, bool> MessagesReadStatuses
		{
			get { return m_MessagesReadStatuses; }
		}
	}

	public class AceMessageTypeProperties
	{

		public static Image GetImage(object aceMessageTypeValue)
		{
			return Reflection.GetEnumValueImage(aceMessageTypeValue);
		}

		public static string GetCaption(object aceMessageTypeValue)
		{
			return Reflection.GetEnumValueDisplayName(aceMessageTypeValue);
		}

		public static string GetDescription(object aceMessageTypeValue)
		{
			return Reflection.GetEnumValueDescription(aceMessageTypeValue);
		}

		/// <summary>
		/// Returns null for a null type, for a type whose instance is not a Control (the as cast),
		/// or when construction throws; a failure is logged and published as an error instead of
		/// rethrown.
		/// </summary>
		static Control CreateControl(Type type)
		{
			if (type == null)
			{
				return null;
			}

			Control result = null;

			try
			{
				result = Activator.CreateInstance(type) as Control;
			}
			catch (Exception e)
			{
				// When construction fails, Activator wraps the constructor's exception in a
				// TargetInvocationException with a generic message, so the inner message is
				// preferred when it is present.
				string innerException = e.Message;
				if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
				{
					innerException = e.InnerException.Message;
				}
				Logger.WriteInfo("Failed to initialize control {0}. {1}",
					type.Name, innerException);
				string exceptionMessage = string.Format("{0} - {1}", "שגיאה ביצירה של", type.Name);
				string loggedMessage = Logger.WriteException(e);
				SystemMessage.PublishError(e.Source, exceptionMessage, loggedMessage);
				return null;
			}

			return result;
		}
	}

	[Solvelin.Ace.AceObjectImage("Solvelin.Ace.UI.Resources.MessagesCenter.png;Mzi"),
	 Solvelin.Ace.SaveAsElement]
	public class MessagesCenterOptions : MziObject
	{
		/// <summary>
		/// These starting values match the DefaultValue attributes on the properties below, so they
		/// match what the property grid treats as unchanged.
		/// </summary>
		bool m_ConnectToRssDB = true;
		int m_RssMessagesToLoadPerSource = 100;
		int m_MessageTextThreshold = 4096;
		private int m_RssMessagesSelectMultiplier = 2;

		public override string ToString()
		{
			return Solvelin.Ace.Util.Locale.GetString("מרכז הודעות");
		}

		public override string Caption
		{
			get { return ToString(); }
			set { }
		}

		[Solvelin.Ace.Saveable,
		Solvelin.Ace.AceObjectImage("Solvelin.Ace.UI.Resources.rss.png;Mzi"),
		Solvelin.Ace.GlobalizedCategory("Properties"),
		Solvelin.Ace.GlobalizedDisplayName("התחבר לשרת RSS"),
		DefaultValue(true)]
		public bool ConnectToRssDB
		{
			get { return m_ConnectToRssDB; }
			set
			{
				// Returning on an equal value means OnPropertyChanged fires only on a real change.
				if (value == m_ConnectToRssDB)
				{
					return;
				}
				m_ConnectToRssDB = value;
				OnPropertyChanged();
			}
		}


		[Solvelin.Ace.Saveable,
		Solvelin.Ace.GlobalizedCategory("Properties"),
		Solvelin.Ace.GlobalizedDisplayName("אורך מקסימלי להודעה בזיכרון"),
		DefaultValue(4096)]
		public int MessageTextThreshold
		{
			get { return m_MessageTextThreshold; }
			set
			{
				// A negative value is silently ignored and the old threshold stays; zero is
				// accepted.
				if (value < 0 || m_MessageTextThreshold == value)
				{
					return;
				}

				m_MessageTextThreshold = value;
				OnPropertyChanged();
			}
		}

		[Solvelin.Ace.Saveable,
		Solvelin.Ace.AceObjectImage("Solvelin.Ace.UI.Resources.rss.png;Mzi"),
		DefaultValue(100),
		Solvelin.Ace.GlobalizedCategory("Properties"),
		Solvelin.Ace.GlobalizedDisplayName("כמות הודעות מקסימלית שיוטענו בעליה מכל פיד")]
		public int RssMessagesToLoadPerSource
		{
			get { return m_RssMessagesToLoadPerSource; }
			set
			{
				if (value == m_RssMessagesToLoadPerSource)
				{
					return;
				}
				// A negative value means no per-feed limit and is stored as int.MaxValue, so
				// setting -5 stores 2147483647.
				if (value < 0)
				{
					m_RssMessagesToLoadPerSource = int.MaxValue;
				}
				else
				{
					m_RssMessagesToLoadPerSource = value;
				}
				OnPropertyChanged();
			}
		}

		[Solvelin.Ace.Saveable,
		DefaultValue(2),
		Solvelin.Ace.GlobalizedCategory("Properties"),
		Solvelin.Ace.GlobalizedDisplayName("מכפיל RSS"),
		Solvelin.Ace.AceObjectImage("Solvelin.Ace.UI.Resources.rss.png;Mzi")]
		public int RssMessagesSelectMultiplier
		{
			get { return m_RssMessagesSelectMultiplier; }
			set
			{
				// Values below 1 are dropped, so the multiplier is always at least 1.
				if (value == m_RssMessagesSelectMultiplier || value < 1)
				{
					return;
				}
				m_RssMessagesSelectMultiplier = value;
				OnPropertyChanged();
			}
		}

	}

	[TypeConverter(typeof(MziControlTypeConverter))]
	[MziControl("הודעות", "הודעות", "__MessagesCenter.png", MziControlUsage.WorkSpace)]
	public class MessagesSourceChooser : AceRTControlBase
	{
		private ILanralinMessageSourcesConfigurable m_SelectedSourcesConfigurable;
		private LanralinMessageSourceEditor m_LanralinMessageSourceEditor;
		private MessagesSourcesTree m_SourcesTree;

		/// <summary>
		/// Tree and editor clicks are both forwarded through M_SourcesTree_TreeMouseClick, so they
		/// surface as this control's MouseClick.
		/// </summary>
		public MessagesSourceChooser()
		{
			InitializeComponent();
			m_SourcesTree.SourceSelected += new EventHandler(HandleSourcesTreeSourceSelected);
			m_SourcesTree.SourcesGroupSelected += new EventHandler(HandleSourcesTreeSourcesGroupSelected);
			m_LanralinMessageSourceEditor.AddButtonClick += new EventHandler(HandleLanralinMessageSourceEditorAddButtonClick);
			m_LanralinMessageSourceEditor.EditButtonClick += new EventHandler(HandleLanralinMessageSourceEditorEditButtonClick);
			m_SourcesTree.TreeMouseClick += new MouseEventHandler(M_SourcesTree_TreeMouseClick);
			m_LanralinMessageSourceEditor.MouseClick += new MouseEventHandler(M_SourcesTree_TreeMouseClick);
		}

		/// <summary>
		/// Skipped while the control is inactive. Otherwise every check is cleared first, so checks
		/// left by an earlier configurable do not linger. With a null configurable the tree ends
		/// fully unchecked.
		/// </summary>
		public void ApplySourcesConfigurable()
		{
			if (!ActiveStatus)
			{
				return;
			}
			m_SourcesTree.UncheckAll();
			if (SelectedSourcesConfigurable != null)
			{
				m_SourcesTree.ReflectProperties(SelectedSourcesConfigurable.Props);
			}
		}

		/// <summary>
		/// Appends day, hour, minute and second; for example, at 14:05:09 on the 3rd the suffix is
		/// " 03140509". Two names made in the same second, or at the same time of day on the same
		/// day of another month, come out equal.
		/// </summary>
		public static string GetNewSourceName()
		{
			string result = "ערוץ חדש";
			result += DateTime.Now.ToString(" ddHHmmss");
			return result;
		}

		/// <summary>
		/// Only RSS sources are edited. An unchanged URL keeps the current caption, while a changed
		/// URL gets a freshly generated name.
		/// </summary>
		private void HandleLanralinMessageSourceEditorEditButtonClick(object sender, EventArgs e)
		{
			AceMessageSource editedSource = m_SourcesTree.SelectedSource;
			if (editedSource == null)
			{
				return;
			}
			if (editedSource.MessageType != LanralinMessageType.Rss)
			{
				return;
			}
			string newSourceUrl = m_LanralinMessageSourceEditor.Url;
			string newSourceName = editedSource.Caption;
			if (editedSource.Url != newSourceUrl)
			{
				newSourceName = GetNewSourceName();
			}
			AceMessagesManager.Instance.EditSource(editedSource, newSourceName, newSourceUrl);
		}

		/// <summary>
		/// Needs a selected RSS group. The group itself is not passed to AddSource. A null result
		/// and an exception both log and leave the tree untouched; only a successful add puts the
		/// new feed in the tree.
		/// </summary>
		private void HandleLanralinMessageSourceEditorAddButtonClick(object sender, EventArgs e)
		{
			AceMessagesSourcesGroup selectedGroup = m_SourcesTree.SelectedSourcesGroup;
			if (selectedGroup == null)
			{
				return;
			}
			if (selectedGroup.MessageType != LanralinMessageType.Rss)
			{
				return;
			}
			AceMessageSource newSource;
			try
			{
				newSource = AceMessagesManager.Instance.AddSource(GetNewSourceName(), m_LanralinMessageSourceEditor.Url);
				if (newSource == null)
				{
					Logger.WriteInfo("Rss Chooser: fail to add source {0}", m_LanralinMessageSourceEditor.Url);
					return;
				}
			}
			catch (Exception exception)
			{
				Logger.WriteException(exception, "Rss Chooser: fail to add source " + m_LanralinMessageSourceEditor.Url);
				return;
			}
			Logger.WriteInfo("Rss Chooser: source add ok {0}", m_LanralinMessageSourceEditor.Url);
			m_SourcesTree.AddFeed(newSource);
		}

		private void InitializeComponent()
		{
			m_SourcesTree = new MessagesSourcesTree();
			m_LanralinMessageSourceEditor = new LanralinMessageSourceEditor();
			SuspendLayout();
			// 
			// m_SourcesTree
			// 
			m_SourcesTree.AllowDrop = true;
			m_SourcesTree.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
																		| AnchorStyles.Left)
																	   | AnchorStyles.Right)));
			m_SourcesTree.Location = new Point(0, 0);
			m_SourcesTree.Name = "m_SourcesTree";
			m_SourcesTree.RightToLeft = RightToLeft.Yes;
			m_SourcesTree.Size = new Size(267, 395);
			m_SourcesTree.TabIndex = 0;
			// 
			// m_LanralinMessageSourceEditor
			// 
			m_LanralinMessageSourceEditor.BorderStyle = BorderStyle.FixedSingle;
			m_LanralinMessageSourceEditor.Dock = DockStyle.Bottom;
			m_LanralinMessageSourceEditor.Location = new Point(0, 396);
			m_LanralinMessageSourceEditor.Name = "m_LanralinMessageSourceEditor";
			m_LanralinMessageSourceEditor.Size = new Size(267, 79);
			m_LanralinMessageSourceEditor.TabIndex = 1;
			// 
			// MessagesSourceChooser
			// 
			Controls.Add(m_LanralinMessageSourceEditor);
			Controls.Add(m_SourcesTree);
			Name = "MessagesSourceChooser";
			Size = new Size(267, 475);
			ResumeLayout(false);
		}

		public void Check(AceMessageSource aceMessagesSource)
		{
			m_SourcesTree.Check(aceMessagesSource);
		}

		#region[MyRegion]
		protected override void OnSkinChanged()
		{
			base.OnSkinChanged();
			m_SourcesTree.OnSkinChanged();
			m_LanralinMessageSourceEditor.OnSkinChanged();
		}

		#endregion

		#region PUBLIC
		void HandleSourcesTreeSourcesGroupSelected(object sender, EventArgs e)
		{
			// Non-RSS groups hide the editor; an RSS group resets the editor to new-source mode,
			// which is the state the Add button relies on.
			if (m_SourcesTree.SelectedSourcesGroup.MessageType != LanralinMessageType.Rss)
			{
				m_LanralinMessageSourceEditor.Hide();
				return;
			}

			m_LanralinMessageSourceEditor.New();
			m_LanralinMessageSourceEditor.Show();
		}

		void HandleSourcesTreeSourceSelected(object sender, EventArgs e)
		{
			// A null selection hides the editor; any other source is loaded into it, though the
			// Edit button acts only on RSS sources.
			LanralinMessageSource selectedSource = m_SourcesTree.SelectedSource;
			if (selectedSource == null)
			{
				m_LanralinMessageSourceEditor.Hide();
				return;
			}
			m_LanralinMessageSourceEditor.Edit(selectedSource);
			m_LanralinMessageSourceEditor.Show();
		}

		/// <summary>
		/// The setter reapplies the tree checks on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public ILanralinMessageSourcesConfigurable SelectedSourcesConfigurable
		{
			get { return m_SelectedSourcesConfigurable; }
			set
			{
				m_SelectedSourcesConfigurable = value;
				ApplySourcesConfigurable();
			}
		}
		#endregion

		public override string Caption
		{
			get { return string.Empty; }
		}

		#region[Selected]

		/// <summary>
		/// Holds the page whose ActiveControlChanged is subscribed, so the handler can be removed
		/// later.
		/// </summary>
		MziPage m_Page;

		void HandlePageActiveControlChanged(object sender, EventArgs e)
		{
			SelectedSourcesConfigurable = GetSelected();
		}

		/// <summary>
		/// The tree is rebuilt before the configurable is fetched, so its checks land on the fresh
		/// nodes.
		/// </summary>
		protected override void OnControlActivate(bool firstTime)
		{
			base.OnControlActivate(firstTime);
			m_SourcesTree.ReBuildTree();
			SelectedSourcesConfigurable = GetSelected();
		}

		/// <summary>
		/// Called both on activation and from the page handler. It unsubscribes from the previous
		/// page before subscribing again, which leaves at most one subscription; removal with a new
		/// delegate works because delegates compare equal by target and method. It returns null
		/// when there is no page, or when the active panel does not hold an MziArticle.
		/// </summary>
		public ILanralinMessageSourcesConfigurable GetSelected()
		{
			if (m_Page != null)
			{
				m_Page.ActiveControlChanged -= new EventHandler(HandlePageActiveControlChanged);
			}
			m_Page = MziPage.GetPage(this);
			if (m_Page == null)
			{
				return null;
			}
			m_Page.ActiveControlChanged += new EventHandler(HandlePageActiveControlChanged);

			MziArticle activeArticle = m_Page.MziMesh.ActivePanel.Control as MziArticle;
			if (activeArticle == null)
			{
				return null;
			}
			// The as cast yields null when the article's selected control does not implement the
			// configurable interface, which clears the tree's checks.
			return activeArticle.GetSelectedControl() as ILanralinMessageSourcesConfigurable;
		}
		#endregion

		void M_SourcesTree_TreeMouseClick(object sender, MouseEventArgs e)
		{
			OnMouseClick(e);
		}

		#region[MenuItems]
		/// <summary>
		/// Known menu commands go to the tree's handlers; any other command falls through to the
		/// base control.
		/// </summary>
		public override void MenuClick(string component, string cmd, string parm)
		{
			switch (cmd)
			{
				case "AddGroup":
					m_SourcesTree.HandleAddGroupMenuItemClick();
					break;
				case "DeleteItem":
					m_SourcesTree.HanldeDeleteMenuItemClick();
					break;
				case "RenameItem":
					m_SourcesTree.HandleRenameMenuItemClick();
					break;
				case "ServerFeeds":
					m_SourcesTree.HandleServerFeedsMIClick();
					break;
				default:
					base.MenuClick(component, cmd, parm);
					break;
			}
		}

		public bool AnySelected
		{
			get
			{
				return m_SourcesTree.AnySelected;
			}
		}

		/// <summary>
		/// True only while the manager's state is Active.
		/// </summary>
		public bool ManagerActive
		{
			get
			{
				return AceMessagesManager.Instance.State == AceMessagesManagerState.Active;
			}
		}

		#endregion

		/// <summary>
		/// Tree and editor handlers are removed before the tree is disposed, and the page
		/// subscription is dropped so the page no longer calls into a disposed control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_SourcesTree.SourceSelected -= new EventHandler(HandleSourcesTreeSourceSelected);
				m_SourcesTree.SourcesGroupSelected -= new EventHandler(HandleSourcesTreeSourcesGroupSelected);
				m_SourcesTree.Dispose();
				m_LanralinMessageSourceEditor.AddButtonClick -= new EventHandler(HandleLanralinMessageSourceEditorAddButtonClick);
				m_LanralinMessageSourceEditor.EditButtonClick -= new EventHandler(HandleLanralinMessageSourceEditorEditButtonClick);
				if (m_Page != null)
				{
					m_Page.ActiveControlChanged -= new EventHandler(HandlePageActiveControlChanged);
				}
			}
			base.Dispose(disposing);
		}
	}
}
