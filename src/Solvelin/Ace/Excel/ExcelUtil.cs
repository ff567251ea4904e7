using System;
using Microsoft.Win32;

namespace Solvelin.Ace.Excel
{
	public static class ExcelUtil
	{
		/// <summary>
		/// The major version of the installed Excel, read from the registry's
		/// Excel.Application\CurVer ("Excel.Application.16" gives 16); 0 when Excel is not installed.
		/// </summary>
		public static int GetExcelVersion()
		{
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Excel.Application\CurVer"))
				{
					string curVer = key == null ? null : key.GetValue(null) as string;
					if (string.IsNullOrEmpty(curVer))
						return 0;
					int version;
					return int.TryParse(curVer.Substring(curVer.LastIndexOf('.') + 1), out version) ? version : 0;
				}
			}
			catch (Exception)
			{
				return 0;
			}
		}
	}
}
