/*
 * Mails a file through the mail form to a local SMTP server that writes what it receives into a
 * temp folder. The test checks what arrives and that the address is offered again in the next
 * form. Send drives the form while a timer closes every other modal form, so message boxes cannot
 * block the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class MailTests
	{
		/// <summary>
		/// Opens the form with the file, types the address and presses send; the message boxes the
		/// control shows are closed as they come.
		/// </summary>
		static void Send(string file, string to)
		{
			using (MailMessageForm form = new MailMessageForm(file))
			using (Timer closer = new Timer { Interval = 100 })
			{
				// Every 100 ms, closes each modal form other than the mail form. The list is
				// copied with ToArray because closing a form changes OpenForms while it is being
				// walked.
				closer.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
						if (f != form && f.Modal)
							f.Close();
				};
				closer.Start();
				form.Show();
				ComboBox box = (ComboBox)form.Controls.Find("toComboBox", true)[0];
				box.Text = to;
				((Button)form.Controls.Find("sendButton", true)[0]).PerformClick();
				Application.DoEvents();
			}
		}

		[Fact]
		public void FileIsMailedToTheServerAndTheAddressRemembered()
		{
			App.Start();
			string dir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
			using (var server = new SmtpStandIn.SmtpServer(dir, 0))
			{
				AceApplicationOptions options = (AceApplicationOptions)(object)AceBase.Application.Options;
				options.MailServerOptions.Address = server.Address;
				options.MailServerOptions.EmailAdress = "trader@example.com";
				string file = Path.Combine(dir, "layout.xml");
				File.WriteAllText(file, "<layout>attached</layout>");
				string list = Path.Combine(Environment.GetEnvironmentVariable("ACE_USERDATA"), "emailList.ace");
				File.Delete(list);

				// An empty address sends nothing within one second.
				Send(file, "");
				Assert.False(server.WaitForMessages(1, TimeSpan.FromSeconds(1)));

				Send(file, "Desk@Example.com");
				Assert.True(server.WaitForMessages(1, TimeSpan.FromSeconds(10)));
				string eml = File.ReadAllText(server.Received[0]);
				// The recipient appears lower-cased in the sent message, while the remembered list
				// keeps the case the user typed.
				Assert.Contains("desk@example.com", eml);
				Assert.Contains("Emailing: layout.xml", eml);
				// Quotes are removed so the attachment name matches whether or not it was quoted.
				Assert.Contains("name=layout.xml", eml.Replace("\"", ""));
				Assert.Contains("Desk@Example.com", File.ReadAllText(list));

				// A new form starts with the address from the list.
				using (MailMessageForm again = new MailMessageForm(file))
				{
					ComboBox box = (ComboBox)again.Controls.Find("toComboBox", true)[0];
					Assert.Equal("Desk@Example.com", box.Text);
				}
			}
		}
	}
}
