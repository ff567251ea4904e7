/*
 * Checks what App.Start sets up: the returned bar is the application's AceBar, the options are
 * AceApplicationOptions, and CoreClient is connected. The first main-menu item must list an entry
 * with the given suffix.
 */
using System.Linq;
using System.Windows.Forms;
using Lanralin.CoreClient;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartConnectsAndListsTheControlsInTheMainMenu()
		{
			XMziBar bar = App.Start();
			Assert.Same(bar, AceBase.Application.AceBar);
			Assert.IsType<AceApplicationOptions>(AceBase.Application.Options);
			Assert.Equal(ConnectionStatus.Connected, CoreClient.Instance.GetConnectionStatus());
			ToolStripMenuItem controls = (ToolStripMenuItem)bar.MainMenuStrip.Items[0];
			Assert.Contains(controls.DropDownItems.Cast<ToolStripItem>(), i => i.Text.EndsWith(": דפדפן"));
		}
	}
}
