/*
 * Checks that options survive a round trip. Auto-save options go through an XmlElement built by
 * SaveableHelper and are loaded into a second, empty object. The application options, including
 * their child SpreadOptions and MailServerOptions, go through SaveOptions and LoadOptions on a
 * file. A third test fills column-header templates from a Context. The tests that need the running
 * application call App.Start first.
 */
using System;
using System.IO;
using System.Xml;
using Lanralin.Core;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class OptionsTests
	{
		[Fact]
		public void SaveableHelperBringsBackAnOptionsObject()
		{
			AutoSaveOptions saved = new AutoSaveOptions();
			// SaveDay is a flags value, so the assert checks that both days come back and not just
			// one.
			saved.SaveDay = AutoSaveDay.Sunday | AutoSaveDay.Friday;
			saved.StartTime = new DateTime(2026, 5, 3, 9, 30, 0);
			saved.Interval = TimeSpan.FromMinutes(15);
			saved.TimeFileName = true;
			saved.AutoSaveFolder = "/tmp/auto save";
			saved.DefaultFileType = "Xlsx";
			saved.Enabled = TresValues.True;

			// Only the element passes the values to the fresh object, so whatever loaded holds can
			// only have come from el.
			XmlElement el = new SaveableHelper(saved).GetXmlElement(new XmlDocument());
			AutoSaveOptions loaded = new AutoSaveOptions();
			new SaveableHelper(loaded).LoadProperties(el);

			Assert.Equal(AutoSaveDay.Sunday | AutoSaveDay.Friday, loaded.SaveDay);
			Assert.Equal(new DateTime(2026, 5, 3, 9, 30, 0), loaded.StartTime);
			Assert.Equal(TimeSpan.FromMinutes(15), loaded.Interval);
			Assert.True(loaded.TimeFileName);
			Assert.Equal("/tmp/auto save", loaded.AutoSaveFolder);
			Assert.Equal("Xlsx", loaded.DefaultFileType);
			Assert.Equal(TresValues.True, loaded.Enabled);
		}

		[Fact]
		public void OptionsFileKeepsValuesAndChildOptions()
		{
			App.Start();
			string folder = Path.Combine(Path.GetTempPath(), "workstation-tests-xls");
			AceApplicationOptions saved = new AceApplicationOptions();
			saved.HomePage = "http://127.0.0.1/home";
			// Toggling the current value, rather than setting a constant, makes the saved value
			// differ from the default whichever default applies.
			saved.ShowDesktopAlerts = !saved.ShowDesktopAlerts;
			saved.HighlightTime = 2.5;
			saved.DetailsClose = HiddenDetailsClose.Close;
			saved.SpreadOptions.ExportValuesTimeout = 45;
			saved.SpreadOptions.XlsFileFolder = folder;
			// One string is given here, yet the loaded options expose it split at "::". For
			// example, "_::-" gives the match "_" and the replacement "-".
			saved.SpreadOptions.ExportCapsRegex = @"_::-";
			saved.MailServerOptions.Address = "127.0.0.1";
			Assert.True(saved.SaveOptions());
			// The file lies in the folder named by ACE_USERDATA. If that variable is unset,
			// Path.Combine gets null and throws.
			Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("ACE_USERDATA"), "options.ace")));

			AceApplicationOptions loaded = new AceApplicationOptions();
			Assert.True(loaded.LoadOptions());

			Assert.Equal("http://127.0.0.1/home", loaded.HomePage);
			Assert.Equal(saved.ShowDesktopAlerts, loaded.ShowDesktopAlerts);
			Assert.Equal(2.5, loaded.HighlightTime);
			Assert.Equal(HiddenDetailsClose.Close, loaded.DetailsClose);
			Assert.Equal(45, loaded.SpreadOptions.ExportValuesTimeout);
			Assert.Equal(folder, loaded.SpreadOptions.XlsFileFolder);
			Assert.Equal("_", loaded.SpreadOptions.ExportCapsMatch);
			Assert.Equal("-", loaded.SpreadOptions.ExportCapsReplace);
			Assert.Equal("127.0.0.1", loaded.MailServerOptions.Address);
		}

		[Fact]
		public void ColumnHeaderContextIsFilledThroughRx()
		{
			App.Start();
			Context context = new Context("account:1001,item:1135912");
			string name = Lanralin.CoreClient.CoreClient.Instance.GetItemName("1135912");
			Assert.False(string.IsNullOrEmpty(name));

			// Traced: {account} becomes 1001, {@item} becomes the item's name from CoreClient, and
			// {} becomes the whole context string.
			Assert.Equal("Acc 1001 of " + name + " [account:1001,item:1135912]",
				AceBase.ReplaceColumnHeaderContext("Acc {account} of {@item} [{}]", context));
			// With a null context the placeholder becomes nothing, so "Yield ({account})" gives
			// "Yield ()".
			Assert.Equal("Yield ()", AceBase.ReplaceColumnHeaderContext("Yield ({account})", null));
		}
	}
}
