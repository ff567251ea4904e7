using System;
using System.IO;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Workstation.Tests
{
	/// <summary>
	/// The program started once, as Program.Main starts it, with its user files in a folder of
	/// the test run.
	/// </summary>
	public static class App
	{
		static XMziBar s_Bar;

		public static XMziBar Start()
		{
			if (s_Bar == null)
			{
				string user = Path.Combine(Path.GetTempPath(), "workstation-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(user);
				Environment.SetEnvironmentVariable("ACE_USERDATA", user);
				// Tests move values with SetValue: the core's ticker stays off.
				Environment.SetEnvironmentVariable("LANRALIN_CORE_TICKER", "0");
				s_Bar = Program.Start();
				// Shown, as Application.Run shows it in Program.Main.
				s_Bar.Show();
			}
			return s_Bar;
		}
	}
}
