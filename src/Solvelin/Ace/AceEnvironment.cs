using System;
using System.IO;

namespace Solvelin.Ace
{
	/// <summary>
	/// Facts about the machine the program runs on.
	/// </summary>
	public class AceEnvironment
	{
		static readonly AceEnvironment s_Instance = new AceEnvironment();

		public static AceEnvironment Instance
		{
			get { return s_Instance; }
		}

		/// <summary>
		/// True on Windows XP (NT 5.1) or later; false on other systems.
		/// </summary>
		public bool XpOrHigher
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				return os.Platform == PlatformID.Win32NT && os.Version >= new Version(5, 1);
			}
		}
	}

	/// <summary>
	/// Names of the files the program writes.
	/// </summary>
	public static class AceTextStreamWriter
	{
		/// <summary>
		/// The file name with the current time before its extension: "Print.png" gives
		/// "Print_20240307_140509.png".
		/// </summary>
		public static string GetTimedFname(string fileName)
		{
			string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
			return Path.GetFileNameWithoutExtension(fileName) + "_" + stamp + Path.GetExtension(fileName);
		}
	}

	/// <summary>
	/// A required parameter was null.
	/// </summary>
	public class AceNullParameterException : ArgumentNullException
	{
		public AceNullParameterException(string parameterName)
			: base(parameterName)
		{
		}
	}
}
