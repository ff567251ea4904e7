using System;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Contains all data related to the Bull website
	/// </summary>
	[SaveAsElement]
	[AceObjectImageAttribute("Solvelin.Ace.UI.Resources.bull.png;Mzi")]
	public class BullOptions : MziObject
	{

		private string m_MainScriptUrl = "http://external.bull.co.il/main.php";
		/// <summary>
		/// The Full adress of the main script on the bull website
		/// </summary>
		[DefaultValue("http://external.bull.co.il/main.php")]
		[GlobalizedCategory("Properties")]
		[Saveable]
		[GlobalizedDisplayName("כתובת של הסקריפט הראשי בבול")]
		public string MainScriptUrl
		{
			get { return m_MainScriptUrl; }
			set { m_MainScriptUrl = value; }
		}

		private int m_PlugNumber = -1;
		/// <summary>
		/// The Dynamic part of the main script url.
		/// </summary>
		[Saveable]
		[DefaultValue(-1)]
		public int PlugNumber
		{
			// A value of -1 means no plug number yet; reading it creates one from the current time
			// and restarts the daily counter at zero for today.
			get
			{
				// Generate a new Plug number if not existing or outdated
				if (m_PlugNumber == -1)
				{
					// Math.Abs throws OverflowException if the hash equals int.MinValue.
					m_PlugNumber = Math.Abs(DateTime.Now.GetHashCode());
					ScannedReportsRequestCounter = 0;
					LastScannedReportsRequestDate = DateTime.Today;
				}
				return m_PlugNumber;
			}
			private set
			{
				m_PlugNumber = value;
			}
		}

		private int m_ScannedReportsRequestCounter = 0;
		/// <summary>
		/// The counter of GetAll request for documents in the current day. 
		/// Usually used for the scanned reports of Bull
		/// </summary>
		[Saveable]
		[DefaultValue(0)]
		public int ScannedReportsRequestCounter
		{
			get { return m_ScannedReportsRequestCounter; }
			private set { m_ScannedReportsRequestCounter = value; }
		}

		private DateTime m_LastScannedReportsRequestDate = DateTime.MinValue;
		/// <summary>
		/// The date of the last date request for documents
		/// </summary>
		[Saveable]
		public DateTime LastScannedReportsRequestDate
		{
			get { return m_LastScannedReportsRequestDate; }
			private set
			{
				// Only the date part is stored, so a time of day is dropped; assigning the current
				// stored value is ignored.
				if (value == m_LastScannedReportsRequestDate)
					return;
				m_LastScannedReportsRequestDate = value.Date;
			}
		}

		/// <summary>
		/// Counts requests per day: on the same day the counter goes up by one, on a new day it
		/// restarts at zero and the date moves to today. So the first request of a day leaves it at
		/// 0 and the third at 2.
		/// </summary>
		public void AdvanceScannedReportsRequestCounter()
		{
			if (LastScannedReportsRequestDate == DateTime.Today)
			{
				ScannedReportsRequestCounter++;
			}
			else
			{
				ScannedReportsRequestCounter = 0;
				LastScannedReportsRequestDate = DateTime.Today;
			}
		}

		/// <summary>
		/// Get a string representing this bull options
		/// </summary>
		/// <returns>The Url of the bull site</returns>
		public override string ToString()
		{
			return @"bull.co.il";
		}

		#region MziObject related

		public override string Caption
		{
			get
			{
				return "אתר בול";
			}
			// The caption is fixed, so assignments are ignored.
			set
			{
				// Nothing to do
			}
		}

		#endregion

	}

}
