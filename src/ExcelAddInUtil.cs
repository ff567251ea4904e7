/*
 * Checks whether the Excel add-in is registered as installed, offers to run its installer when it
 * is not, and locates the add-in's install folder. Installation is detected by scanning the 32-bit
 * and 64-bit uninstall registry views for a DisplayName matching the add-in name. The installer
 * package is chosen by the installed Excel version and started from the program's run directory.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Solvelin.Ace.UI
{
	public class ExcelAddInUtil
	{
        const string ADDIN_NAME = "AceExcelAddIn";
        const string ADDIN_SETUP_FILE = "AceExcelAddInSetup.msi";
        const string ADDIN_SETUP_FILE_2013 = "AceExcelAddInSetup13.msi";

        /// <summary>
        /// Returns true only when the add-in is already installed; otherwise it asks Yes/No with
        /// Yes preselected and returns false even if the installer was started.
        /// </summary>
        public static bool ChechkAndInstallAddin()
		{
			if (!IsAddinInstalled())
			{
				AceMessageBoxResult res = AceMessageBox.Show(
					AceMessageBoxButtons.YesNo , AceMessageBoxResult.Yes, 
					"הרצת תוכנת אקסל",
					" תוסף התוכנה עבור אקסל אינו מתוקן," +
					" האם להתקין?");
				if(res == AceMessageBoxResult.Yes)
				{
					InstallAddin();
				}
				return false;
			}
			return true;
		}

		public static bool IsAddinInstalled()
		{
			string uninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			// The 32-bit registry view is checked first and the 64-bit view second, since a
			// package may register under either.
			RegistryKey rKeyWow64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			if(IsAddinInstalled(rKeyWow64.OpenSubKey(uninstallKeyPath)))
			{
				return true;
			}
			

			RegistryKey rKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			if(IsAddinInstalled(rKey.OpenSubKey(uninstallKeyPath)))
			{
				return true;
			}
			return false;
		}

		private static bool IsAddinInstalled(RegistryKey baseKey)
		{
			// A missing Uninstall key counts as not installed.
			if (baseKey == null)
				return false;

			RegistryKey hklm = baseKey;

			// Reads each uninstall subkey's DisplayName. The match below is case-insensitive and
			// unanchored, so any name containing AceExcelAddIn counts, for example "AceExcelAddIn
			// Setup".
			var displayNames = from name in hklm.GetSubKeyNames()
 								select new
								{        
									subKey = hklm.OpenSubKey(name)
								}
							   into t
							   select new
							   {
								   displayName = t.subKey.GetValue("DisplayName"),
							   };


			var disNames = displayNames.ToList();
			var addinEntry = disNames.Find(c => c.displayName != null
							&& Regex.IsMatch(c.displayName.ToString(),
							ADDIN_NAME, RegexOptions.IgnoreCase));
			return (addinEntry != null);

		}

		public static void InstallAddin()
		{
			// The run directory, or the current directory when it is empty, must hold the .msi
			// file.
			string setupFilePath = Lanralin.AceFile.Instance.RunDir;

			if (string.IsNullOrEmpty(setupFilePath))
			{
				setupFilePath = System.Environment.CurrentDirectory;
			}
			setupFilePath = System.IO.Path.Combine(setupFilePath, GetExceAddinMsiName());
			if (System.IO.File.Exists(setupFilePath))
			{
				// Process.Start returns without waiting for the installer to finish.
				System.Diagnostics.Process.Start(setupFilePath);
			}
			else
			{
				AceMessageBox.Show(
					"התקנת תוסף לאקסל",
					"תוסף התוכנה עבור אקסל אינו קיים במחיצת התוכנה...");
			}
		}

        static string GetExceAddinMsiName()
        {
            // Excel versions above 14 get the separate package.
            if (Solvelin.Ace.Excel.ExcelUtil.GetExcelVersion() > 14)
            {
                return ADDIN_SETUP_FILE_2013;
            }
            return ADDIN_SETUP_FILE;
        }

		/// <summary>
		/// Tries three fixed folders in order and returns the first that holds AceExcelAddIn.dll;
		/// otherwise the user picks a folder, and cancelling returns null. A folder the user picks
		/// is not checked for the DLL.
		/// </summary>
		public static string GetAddinIstallFolder()
		{
			string fileName = "AceExcelAddIn.dll";
			string path = @"C:\Lanralin\" + ADDIN_NAME;
            string combinedPath = System.IO.Path.Combine(path, fileName);
			if (System.IO.File.Exists(combinedPath))
			{
				return path;
			}

            path = @"C:\Program Files (x86)\AddIns\" + ADDIN_NAME;
            combinedPath = System.IO.Path.Combine(path, fileName);
            if (System.IO.File.Exists(combinedPath))
            {
                return path;
            }

            path = @"C:\Program Files\AddIns\" + ADDIN_NAME;
			combinedPath = System.IO.Path.Combine(path, fileName);
			if (System.IO.File.Exists(combinedPath))
			{
				return path;
			}
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
			System.Windows.Forms.DialogResult res = fbd.ShowDialog();
			if (res == System.Windows.Forms.DialogResult.OK)
			{
				return fbd.SelectedPath;
			}
			return null;
		}
	}
}
