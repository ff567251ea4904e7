using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lanralin;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;
using Xunit.Abstractions;

namespace Workstation.Tests
{
	public class ControlsTests
	{
		readonly ITestOutputHelper m_Out;

		public ControlsTests(ITestOutputHelper output)
		{
			m_Out = output;
		}

		static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		static string ReadLog()
		{
			Logger.Flush();
			string dir = Path.Combine(AceFile.Instance.UserAppData, "Logs");
			if (!Directory.Exists(dir))
				return string.Empty;
			string text = string.Empty;
			foreach (string f in Directory.GetFiles(dir))
				using (FileStream s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader r = new StreamReader(s))
					text += r.ReadToEnd();
			return text;
		}

		/// <summary>
		/// Each [MziControl] control opened as the main window's menu opens it: it is created, shown
		/// in its window with its data, logs no exception, and its window closes.
		/// </summary>
		[Fact]
		public void EveryControlOfTheMenuOpensWithItsDataAndCloses()
		{
			App.Start();
			List<string> failures = new List<string>();
			Exception thrown = null;
			ThreadExceptionEventHandler onThread = (s, e) => thrown = e.Exception;
			Application.ThreadException += onThread;
			// A control may ask for something in a dialog as it opens (the alert editor asks for a
			// template): the first choice is taken when the dialog lists any, else it is cancelled.
			System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
			dialogs.Interval = 200;
			dialogs.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
				{
					if (!f.Modal)
						continue;
					AlertTemplatesDialog templates = f as AlertTemplatesDialog;
					if (templates != null && templates.m_ListBox.Items.Count > 0)
					{
						templates.m_ListBox.SelectedIndex = 0;
						f.DialogResult = DialogResult.OK;
					}
					else
						f.DialogResult = DialogResult.Cancel;
					break;
				}
			};
			dialogs.Start();
			try
			{
				List<MziControlDescription> list = AceControlsManager.Instance.Descriptions;
				Assert.NotEmpty(list);
				foreach (MziControlDescription d in list)
				{
					int logLength = ReadLog().Length;
					thrown = null;
					IMziControl c = null;
					try
					{
						c = MziControlHelper.OpenFloating(d.Type);
						Pump();
					}
					catch (Exception e)
					{
						thrown = e;
					}
					string log = ReadLog().Substring(logLength);
					Control ctl = c as Control;
					Form form = ctl == null ? null : ctl.FindForm();
					string problem = null;
					if (thrown != null)
						problem = thrown.ToString();
					else if (ctl == null)
						problem = "not created: " + log;
					else if (form == null || !form.Visible || !ctl.Visible)
						problem = "not shown";
					else if (!HasItsData(c))
						problem = "opened without its data";
					else if (log.Contains("Exception") || log.Contains("[Error]"))
						problem = "logged: " + log;
					m_Out.WriteLine("{0} ({1}): {2}", d.Name, d.Type.Name, problem ?? "ok");
					if (problem != null)
						failures.Add(d.Type.Name + ": " + problem);
					if (form != null)
					{
						form.Close();
						Pump();
						if (!form.IsDisposed && form.Visible)
							failures.Add(d.Type.Name + ": window did not close");
					}
				}
			}
			finally
			{
				dialogs.Stop();
				Application.ThreadException -= onThread;
			}
			Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
		}

		/// <summary>
		/// The control shows what it is made of: a caption, and child controls in its window.
		/// </summary>
		static bool HasItsData(IMziControl c)
		{
			Control ctl = (Control)c;
			return !string.IsNullOrEmpty(c.ControlDisplayName) && ctl.Controls.Count > 0 && ctl.Width > 0 && ctl.Height > 0;
		}
	}
}
