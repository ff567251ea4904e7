/*
 * Holds the auto-save settings: day, start and end times, interval, time-based file names, target
 * folder, file type and an enabled flag. Every setter except Enabled ignores an unchanged value.
 * Otherwise the setter stores the new value and calls OnOptionsChanged, which notifies the
 * attached AutoSaveUser when there is one. StartTime, EndTime and Interval report a stored minimum
 * date or zero span as null.
 */
using System;
using System.Text;
using Lanralin.Core;
using System.ComponentModel;
using Solvelin.Ace.UI;

namespace Solvelin.Ace
{
	[SaveAsElement]
	public class AutoSaveOptions : MziObjectNoId
	{
		private AutoSaveDay m_SaveDay = AutoSaveDay.None;
		private DateTime? m_StartTime = null;
		private DateTime? m_EndTime = null;
		private TimeSpan? m_Interval = null;
		private bool m_TimeFileName = false;
		private string m_AutoSaveFolder = null;
		/// <summary>
		/// Starts as "Csv". The setter refuses null or empty input, so the property cannot be
		/// emptied through it.
		/// </summary>
		private string m_DefaultFileType = "Csv";
		private TresValues m_Enabled = TresValues.Default;
		public AutoSaveOptions()
		{
		}

		/// <summary>
		/// Receives change notifications; while it is null, changes are stored without notice.
		/// </summary>
		public IAutoSaveOptionsUser AutoSaveUser
		{
			get;
			set;
		}

		[GlobalizedDisplayNameAttribute("שמירה אוטומטית יום שמירה"),
		DefaultValue(AutoSaveDay.None),
		GlobalizedCategory("Properties"),
		Saveable]
		public AutoSaveDay SaveDay
		{
			get { return m_SaveDay; }
			set
			{
				if (m_SaveDay == value)
					return;

				m_SaveDay = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("שמירה אוטומטית זמן התחלה"),
		DefaultValue(null),
		GlobalizedCategory("Properties"),
		Saveable]
		public DateTime? StartTime
		{
			// A stored DateTime.MinValue reads back as null, but the setter compares against the
			// raw field. For example, after storing MinValue, assigning null counts as a change
			// (MinValue is not null), so the value is stored and a notification fires even though
			// the getter returned null both times.
			get { return m_StartTime == DateTime.MinValue ? null : m_StartTime; }
			set
			{
				if (m_StartTime == value)
					return;

				m_StartTime = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("שמירה אוטומטית זמן סיום"),
		DefaultValue(null),
		GlobalizedCategory("Properties"),
		Saveable]
		public DateTime? EndTime
		{
			get { return m_EndTime == DateTime.MinValue ? null : m_EndTime; }
			set
			{
				if (m_EndTime == value)
					return;

				m_EndTime = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("שמירה אוטומטית תדירות"),
		DefaultValue(null),
		GlobalizedCategory("Properties"),
		Saveable]
		public TimeSpan? Interval
		{
			// Same mapping as the times: a stored TimeSpan.Zero reads as null, while the setter
			// compares the raw field.
			get { return m_Interval == TimeSpan.Zero ? null : m_Interval; }			
			set
			{
				if (m_Interval == value)
					return;

				m_Interval = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("שם הקובץ לפי זמן"),
		DefaultValue(false),
		GlobalizedCategory("Properties"),
		Saveable]		
		public bool TimeFileName
		{
			get { return m_TimeFileName; }
			set
			{
				if (m_TimeFileName == value)
					return;

				m_TimeFileName = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("מחיצת שמירה"),
		DefaultValue(null),
		GlobalizedCategory("Properties"),
		Saveable]		
		public string AutoSaveFolder
		{
			get { return m_AutoSaveFolder; }
			set
			{
				// String == compares contents ordinally, so assigning an equal string with a
				// different reference does not notify.
				if (m_AutoSaveFolder == value)
					return;

				m_AutoSaveFolder = value;
				OnOptionsChanged();
			}
		}

		[GlobalizedDisplayNameAttribute("סוג קובץ"),
		DefaultValue(null),
		GlobalizedCategory("Properties"),
		Saveable]		
		public string DefaultFileType
		{
			get { return m_DefaultFileType; }
			set
			{
				if (m_DefaultFileType == value)
					return;

				// Null or empty input is dropped silently and the previous type is kept.
				if (string.IsNullOrEmpty(value))
					return;

				if (value != (Lanralin.rx)"^(Xlsx|Csv)$")
					return;

				m_DefaultFileType = value;
				OnOptionsChanged();
			}
		}

		[DefaultValue(TresValues.Default), Saveable]
		public TresValues Enabled
		{
			get { return m_Enabled; }
			// This setter stores the value without calling OnOptionsChanged, so changing Enabled
			// does not notify AutoSaveUser.
			set { m_Enabled = value; }
		}

		public override string ToString()
		{
			return Util.Locale.GetString("שמירה אוטומטית");
		}

		public override string Caption
		{
			// Caption always mirrors ToString, and assignments to it are discarded.
			get { return ToString(); }
			set { }
		}

		/// <summary>
		/// Central change hook called by the setters after they store a new value.
		/// </summary>
		void OnOptionsChanged()
		{
			if (AutoSaveUser != null)
				AutoSaveUser.OnOptionChanged();
		}
	}
}
