/*
 * Holds spreadsheet settings. Setters check input: out-of-range or malformed values are ignored
 * without changing state, and the check-before-open and formula-conversion flags keep each other
 * consistent.
 */
using System;
using System.Text;
using Solvelin.Ace;
using System.IO;
using Lanralin;
using System.ComponentModel;
using Solvelin.Ace.Collections;
using Solvelin.Ace.Io;
using Solvelin.Ace.Ctrl;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// The ace setup for spreads
	/// </summary>
	/// <remarks>
	/// This element is not an MZI standard element and will not be loaded by misc!!!
	/// </remarks>
	[AceObjectImage("Solvelin.Ace.UI.Resources.log.png;Mzi")]
	[SaveAsElement]
	public class SpreadOptions : MziObjectNoId
	{
		bool m_CopySpreadFileToLayout = true;
		string m_XlsFileFolder;
		string m_DefaultActiveItem = "629014";
		bool m_CheckExcelFileBeforeOpen = true;
		bool m_ConvertM2kFormulas = true;
		int m_ExportValuesTimeout = 20;
		string m_ExportCapsMatch = @"\|"; //regex
		string m_ExportCapsReplace = " "; //regex
		int m_NicDuration;
		int m_SpreadRequestsCount = 1000;

		/// <summary>
		/// Gets or sets a value indicating XlsFileFolder.
		/// </summary>
		[GlobalizedCategory("Properties")]
		[GlobalizedDisplayName("ספריה לשמירת קבצי אקסל")]
		[Saveable]
		public string XlsFileFolder
		{
			get
			{
				// Defaults to an AceExcel folder under the user's Personal folder. Every read
				// creates the folder if it is missing; a creation failure is only logged, and the
				// path is still returned.
				if (m_XlsFileFolder == null)
				{
					m_XlsFileFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AceExcel");
				}

				if (false==Directory.Exists(m_XlsFileFolder))
				{
					try
					{
						Directory.CreateDirectory(m_XlsFileFolder);
						Logger.WriteInfo("Create new folder: " + m_XlsFileFolder);
					}
					catch
					{
						Logger.WriteInfo("fail to create folder: " + m_XlsFileFolder);
					}
				}
				return m_XlsFileFolder;
			}
			set { m_XlsFileFolder = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating CopySpreadFileToLayout.
		/// </summary>
		[Saveable]
		[GlobalizedCategory("Properties")]
		[GlobalizedDisplayName("שמור העתק לפרישה")]
		[DefaultValue(true)]
		public bool CopySpreadFileToLayout
		{
			get { return m_CopySpreadFileToLayout; }
			set { m_CopySpreadFileToLayout = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating DefaultActiveItem.
		/// </summary>
		[DefaultValue("Solvelin:629014")]
		[GlobalizedDisplayName("נייר ערך ברירת מחדל")]
		[GlobalizedCategory("Properties")]
		[Saveable]
		public string DefaultActiveItem
		{
			get { return m_DefaultActiveItem; }
			set
			{
				if (value == m_DefaultActiveItem)
					return;

				m_DefaultActiveItem = value;
			}
		}

		[GlobalizedCategory("Properties")]
		[DefaultValue("true")]
		[GlobalizedDisplayName("בדוק קבצי אקסל לפני פתיחה")]
		[Saveable]
		public bool CheckExcelFileBeforeOpen
		{
			get { return m_CheckExcelFileBeforeOpen; }
			set
			{
				this.m_CheckExcelFileBeforeOpen = value;
				// Turning the check off also turns conversion off, because conversion requires the
				// check. That call re-enters ConvertM2kFormulas, whose own condition is then
				// false, so the recursion stops.
				if(!this.m_CheckExcelFileBeforeOpen && this.m_ConvertM2kFormulas)
				{
					this.ConvertM2kFormulas = false;
				}
			}
		}

		[DefaultValue("true")]
		[Saveable]
		[GlobalizedDisplayName("הרץ תוכנית להמרת קבצים")]
		[GlobalizedCategory("Properties")]
		public bool ConvertM2kFormulas
		{
			get { return m_ConvertM2kFormulas; }
			set
			{
				this.m_ConvertM2kFormulas = value;
				// Turning conversion on forces the check on. The reverse setter's condition is
				// then false, so the two setters do not loop.
				if(this.m_ConvertM2kFormulas && ! this.m_CheckExcelFileBeforeOpen)
				{
					this.CheckExcelFileBeforeOpen = true;
				}
			}
		}

		[GlobalizedCategory("Properties")]
		[DefaultValue(20)]
		[GlobalizedDisplayName("זמן המתנה מקסימלי ליצוא תמונת מצב בשניות")]
		[Saveable]
		public int ExportValuesTimeout
		{
			get { return m_ExportValuesTimeout; }
			set
			{
				// Values outside 5..600 seconds are ignored; for example, 3 keeps the previous
				// timeout.
				if (value < 5 || value > 600)
					return;

				m_ExportValuesTimeout = value;
			}
		}
		//undocumented menu setup for export caption
		public string ExportCapsMatch { get { return m_ExportCapsMatch; } }
		public string ExportCapsReplace { get { return m_ExportCapsReplace; } }

		[GlobalizedDisplayName("החלפת כותרות ביצוא תמונת מצב")]
		[GlobalizedCategory("Properties")]
        [Saveable]
		[DefaultValue(@"\|:: ")]
		public string ExportCapsRegex
		{
			get
			{
				// Shown as match::replace, so the defaults read as \|:: with a space replacement.
				return m_ExportCapsMatch + "::" + m_ExportCapsReplace;
			}
			set
			{
				if (value == null)
					return;

				// Text without "::" is ignored. Otherwise the parts before and after it become the
				// match pattern and the replacement.
				if (value != (rx)@"::")
					return;

				string match = rx.Pre;
				string replace = rx.Post;

				try
				{
					// The Regex is built only to validate the pattern. An invalid pattern is
					// logged, and both previous parts are kept.
					new System.Text.RegularExpressions.Regex(match);
				}
				catch (ArgumentException)
				{
					Logger.WriteError("SpreadOptions.ExportCapsRegex: {0} is an invalid regex - ignoring ({1})", match, value);
					return;
				}

				m_ExportCapsMatch = match;
				m_ExportCapsReplace = replace;
			}
		}

		[DefaultValue(0)]
		[Saveable]
		public int NicDuration
		{
			get { return m_NicDuration; }
			set
			{
				// Values outside 0..60000 are ignored.
				if (value < 0 || value > 60000)
					return;
				m_NicDuration = value;
			}
		}

		[DefaultValue(1000)]
		[Saveable]
		public int SpreadRequestsCount
		{
			get { return m_SpreadRequestsCount; }
			set { m_SpreadRequestsCount = value; }
		}

		public override string ToString()
		{
			return Solvelin.Ace.Util.Locale.GetString("גליון אלקטרוני");
		}

		/// <summary>
		/// Always returns the localized ToString text. Assignments are discarded.
		/// </summary>
		public override string Caption { get { return ToString(); } set { } }
	}

}
