using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Data.ConnectionUI.Dialog;
using Solvelin.Ace;
using Lanralin;
using Lanralin.CoreClient;
using Lanralin.Data.ConnectionUI;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// The start: creates the application, loads the options, connects to the core, starts the
	/// services the host starts, and shows the main window.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			XMziBar bar = Start();
			System.Windows.Forms.Application.Run(bar);
		}

		/// <summary>
		/// Everything the start does before the main window runs; the bar is the main window.
		/// </summary>
		public static XMziBar Start()
		{
			XMziBar bar = new XMziBar();
			AceBase.Application = new StandInApplication(bar);
			SyncManager.AddSyncSupportKind(AceBase.ArticleSyncName);
			SyncManager.AddSyncSupportKind(AceBase.BridgeSyncName);
			SyncManager.AddSyncSupportKind(AceBase.AccountSyncName);

			AceApplicationOptions options = new AceApplicationOptions();
			options.LoadOptions();
			CoreClient.Instance.Connect(string.IsNullOrEmpty(options.LocalCoreUrl) ? "localhost" : options.LocalCoreUrl);
			Lanralin.Core.Curve.CurveDataManager.Instance.CoreClient = CoreClient.Instance;
			StandInServers.Start();
			AceBase.Application.Options = options;

			AceMessagesManager.Instance.ToString();
			TorenHelper.Instance.ToString();
			AlertActionPerformer.Instance.Start(1000);
			AcePopupManager.Instance.Initialize();
			// The host shows the popup manager's queued messages, one at a time, from its UI thread.
			System.Windows.Forms.Timer popups = new System.Windows.Forms.Timer { Interval = 500 };
			popups.Tick += (s, e) => AcePopupManager.Instance.PopupMessage();
			popups.Start();

			BuildMainMenu(bar, options);
			return bar;
		}

		static void BuildMainMenu(XMziBar bar, AceApplicationOptions options)
		{
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem controls = new ToolStripMenuItem("Controls");
			foreach (MziControlDescription d in AceControlsManager.Instance.Descriptions)
			{
				Type type = d.Type;
				controls.DropDownItems.Add(d.Category + ": " + d.Name, null, (s, e) => MziControlHelper.OpenFloating(type));
			}
			ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
			tools.DropDownItems.Add("Options", null, (s, e) => ShowOptions(options));
			tools.DropDownItems.Add("Custom format", null, (s, e) => new CustomFormatDialog("#,##0.00", "1234.5", typeof(double)).ShowDialog(bar));
			tools.DropDownItems.Add("Send a file by mail", null, (s, e) =>
			{
				using (OpenFileDialog dlg = new OpenFileDialog())
					if (dlg.ShowDialog(bar) == DialogResult.OK)
						new MailMessageForm(dlg.FileName).ShowDialog(bar);
			});
			tools.DropDownItems.Add("Properties of the active control", null, (s, e) =>
			{
				AceRTControlBase active = MziControlHelper.ActiveControl as AceRTControlBase;
				if (active != null)
					new PropertyControlDialog(active, "ctrprops").Show(bar);
			});
			// The chat window hides when closed and is shown again.
			ChatControlWindow chat = null;
			tools.DropDownItems.Add("Chat", null, (s, e) =>
			{
				if (chat == null)
					chat = new ChatControlWindow { Owner = bar };
				chat.Show();
				chat.Activate();
			});
			tools.DropDownItems.Add("Data connection", null, (s, e) =>
			{
				using (DataConnectionDialog dlg = new DataConnectionDialog())
				{
					dlg.DataSources.Add(SqLite.SqLiteDataSource);
					dlg.ShowDialog(bar);
				}
			});
			menu.Items.Add(controls);
			menu.Items.Add(tools);
			bar.MainMenuStrip = menu;
			bar.Controls.Add(menu);
			bar.Text = "Workstation";
			bar.Width = 600;
			bar.Height = 120;
			bar.StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// The options in a property grid; a change is saved back to options.ace.
		/// </summary>
		static void ShowOptions(AceApplicationOptions options)
		{
			using (Form f = new Form())
			{
				PropertyGrid grid = new PropertyGrid();
				grid.Dock = DockStyle.Fill;
				grid.SelectedObject = options;
				grid.PropertyValueChanged += (s, e) => options.SaveOptions();
				f.Text = "Options";
				f.Size = new System.Drawing.Size(500, 600);
				f.Controls.Add(grid);
				f.ShowDialog(AceBase.Application.AceBar);
			}
		}
	}
}
