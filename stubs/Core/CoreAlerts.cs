// Stand-in for the core market-data server (part): alerts. Templates come from coredata.xml;
// alerts are created, modified and deleted by the program, their conditions are evaluated on
// the core's values whenever they change, and fired alerts are kept for GetAlertsOccurred.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Lanralin.CoreServer
{
	public partial class CoreServer
	{
		class TemplateRec
		{
			public AlertTemplateInfo Info;
			public string Condition;
			public string MessageFormat;
			public int Interval;
			public List<XmlElement> Params = new List<XmlElement>();
		}

		class AlertRec
		{
			public Alert Alert;
			public bool? LastCond;
			public double? Reference;
		}

		readonly Dictionary<string, TemplateRec> m_Templates = new Dictionary<string, TemplateRec>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> m_TemplateOrder = new List<string>();
		readonly SortedDictionary<int, AlertRec> m_Alerts = new SortedDictionary<int, AlertRec>();
		readonly List<AlertToShow> m_Occurred = new List<AlertToShow>();
		int m_NextAlertId;
		DateTime m_LogStart = DateTime.Now;

		void LoadAlerts(XmlElement templates, XmlElement alerts)
		{
			foreach (XmlElement t in Children(templates, "template"))
			{
				var rec = new TemplateRec
				{
					Info = new AlertTemplateInfo(t.GetAttribute("name"), t.GetAttribute("caption"), Attr(t, "desc", string.Empty),
						t.GetAttribute("cluster") == "true", t.GetAttribute("changemode") == "true"),
					Condition = t.GetAttribute("cond"),
					MessageFormat = t.GetAttribute("msg"),
					Interval = int.Parse(Attr(t, "interval", "0"), CultureInfo.InvariantCulture)
				};
				rec.Params.AddRange(Children(t, "param"));
				m_Templates[rec.Info.Name] = rec;
				m_TemplateOrder.Add(rec.Info.Name);
			}
			foreach (XmlElement a in Children(alerts, "alert"))
			{
				Alert al = NewAlert(m_Templates[a.GetAttribute("template")], a.GetAttribute("item"));
				al.Id = int.Parse(a.GetAttribute("id"), CultureInfo.InvariantCulture);
				al.ChecksInterval = int.Parse(Attr(a, "interval", al.ChecksInterval.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
				foreach (XmlElement p in Children(a, "p"))
				{
					AlertParameter ap = al.GetParam(p.GetAttribute("id"));
					ap.Value = ParamValue(ap, p.GetAttribute("v"), al.ItemId, al);
					ap.ValueReadOnly = true;
				}
				al.UpdStatus = UpdStatus.NotChange;
				m_NextAlertId = Math.Max(m_NextAlertId, al.Id);
				var rec = new AlertRec { Alert = al };
				Evaluate(rec, DateTime.Now, false);
				rec.LastCond = al.CondVal;
				m_Alerts[al.Id] = rec;
			}
		}

		#region Building alerts

		Alert NewAlert(TemplateRec t, string itemId)
		{
			var al = new Alert
			{
				TemplateInfo = t.Info,
				ItemId = itemId ?? string.Empty,
				IsClusterAlert = t.Info.IsCluster,
				Created = DateTime.Now,
				ChecksInterval = t.Interval,
				UpdStatus = UpdStatus.IsNew
			};
			al.ActionsList.Add(new AlertActionInfo("Default", null));
			foreach (XmlElement pe in t.Params)
			{
				var p = new AlertParameter(pe.GetAttribute("id"), pe.GetAttribute("caption"),
					(AlertParamKind)Enum.Parse(typeof(AlertParamKind), pe.GetAttribute("kind")), null);
				p.DependentProps = pe.GetAttribute("dependent") == "true";
				foreach (XmlAttribute a in pe.Attributes)
					if (a.Name == "minimum" || a.Name == "maximum")
						p.SetProperty(a.Name, a.Value);
				al.ParamsList.Add(p);
				SetDefault(p, pe, al);
			}
			Describe(al);
			return al;
		}

		/// <summary>
		/// A default "=field" takes the current value of the alert's field (and its format);
		/// "=item" the alert's item; "=now" the next full hour.
		/// </summary>
		void SetDefault(AlertParameter p, XmlElement pe, Alert al)
		{
			string fmt = Attr(pe, "format");
			if (fmt == "=field")
			{
				FieldInfo f = al.GetParam("field") == null ? null : al.GetParam("field").Value as FieldInfo;
				FieldDef def = f == null ? null : FindField(f.FullSymbol);
				fmt = def == null ? "#,##0.00" : def.Info.Formatter.FormatString;
			}
			p.Formatter = fmt == null ? null : new Formatter(fmt);
			p.Value = ParamValue(p, Attr(pe, "default", string.Empty), al.ItemId, al);
		}

		object ParamValue(AlertParameter p, string text, string itemId, Alert al)
		{
			switch (p.ParameterKind)
			{
				case AlertParamKind.FieldChooser:
					FieldDef def = FindField(text);
					return def == null ? new FieldInfo(text, text) : CopyField(def, null);
				case AlertParamKind.Item:
					ItemInfo ii = FindInfo(text == "=item" ? itemId : text);
					return ii == null ? new ItemInfo(text, text, ItemType.None, false) : CopyInfo(ii, null);
				case AlertParamKind.Operator:
					return AceOperator.FromVal(text) ?? AceOperator.List[0];
				case AlertParamKind.ComboBox:
					return text == "true";
				case AlertParamKind.TextBox:
					return text;
			}
			if (text == "=field")
			{
				double v = WatchedValue(al, al.ItemId);
				return double.IsNaN(v) ? 0.0 : v;
			}
			if (text == "=now")
				return DateTime.Today.AddHours(DateTime.Now.Hour + 1);
			if (p.Formatter != null && p.Formatter.GetDataType() == typeof(DateTime))
			{
				DateTime dt;
				return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : DateTime.Today;
			}
			double d;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
		}

		/// <summary>
		/// The value the alert watches for one item: its field, less the second item's value for
		/// a spread alert. NaN when missing.
		/// </summary>
		double WatchedValue(Alert al, string symbol)
		{
			AlertParameter fp = al.GetParam("field");
			FieldInfo f = fp == null ? null : fp.Value as FieldInfo;
			FieldDef def = f == null ? null : FindField(f.FullSymbol);
			if (def == null)
				return double.NaN;
			object v = Value(symbol, def, null);
			if (!(v is double))
				return double.NaN;
			AlertParameter other = al.GetParam("item2");
			if (other == null || !(other.Value is Item))
				return (double)v;
			object w = Value(((Item)other.Value).Symbol, def, null);
			return w is double ? (double)v - (double)w : double.NaN;
		}

		void Describe(Alert al)
		{
			TemplateRec t;
			if (al.TemplateInfo == null || !m_Templates.TryGetValue(al.TemplateInfo.Name, out t))
				return;
			ItemInfo ii = FindInfo(al.ItemId);
			al.ItemCaption = al.IsClusterAlert ? "אוכלוסיה: " + al.ItemId : ii == null ? al.ItemId : ii.Name;
			string msg = t.MessageFormat.Replace("{item}", al.ItemCaption);
			foreach (AlertParameter p in al.ParamsList)
				msg = msg.Replace("{" + p.Id + "}", p.DisplayValue);
			al.Message = msg;
		}

		#endregion

		#region Evaluation

		void EvaluateAlerts(DateTime now)
		{
			foreach (AlertRec rec in m_Alerts.Values)
				Evaluate(rec, now, true);
		}

		/// <summary>
		/// Sets the alert's condition and distance from the current values and, when asked, fires
		/// it: on the condition turning true, again after each check interval while it stays true,
		/// and on every step for a change alert.
		/// </summary>
		void Evaluate(AlertRec rec, DateTime now, bool fire)
		{
			Alert al = rec.Alert;
			TemplateRec t;
			if (al.TemplateInfo == null || !m_Templates.TryGetValue(al.TemplateInfo.Name, out t))
				return;
			double distance = double.NaN;
			string matches = null;
			bool? cond = Condition(rec, t, now, ref distance, ref matches);
			foreach (int other in al.AndAlertsIds)
			{
				AlertRec o;
				if (cond == true && (!m_Alerts.TryGetValue(other, out o) || o.Alert.CondVal != true))
					cond = false;
			}
			al.CondVal = cond;
			al.ValueDistance = distance;
			Describe(al);
			if (matches != null)
				al.Message += " (" + matches + ")";
			if (!fire)
				return;
			bool due = al.NextCheckTime == null || now >= al.NextCheckTime.Value;
			bool rising = rec.LastCond != true || al.TemplateInfo.ChangeMode || al.ChecksInterval != 0 && al.NextCheckTime != null;
			rec.LastCond = cond;
			if (cond != true || !due || !rising)
				return;
			Fire(rec, now);
		}

		bool? Condition(AlertRec rec, TemplateRec t, DateTime now, ref double distance, ref string matches)
		{
			Alert al = rec.Alert;
			AlertParameter op = al.GetParam("op"), limit = al.GetParam("limit"), limit2 = al.GetParam("limit2");
			AceOperator oper = op == null ? null : op.Value as AceOperator;
			double a = limit == null ? double.NaN : limit.NumericValue;
			double b = limit2 == null ? a : limit2.NumericValue;
			switch (t.Condition)
			{
				case "time":
					AlertParameter tp = al.GetParam("time");
					if (tp == null || !(tp.Value is DateTime))
						return null;
					TimeSpan at = ((DateTime)tp.Value).TimeOfDay;
					distance = (at - now.TimeOfDay).TotalMinutes;
					return now.TimeOfDay >= at;
				case "change":
					double v = WatchedValue(al, al.ItemId);
					AlertParameter pct = al.GetParam("pct");
					if (double.IsNaN(v) || pct == null)
						return null;
					if (rec.Reference == null || rec.Reference.Value == 0)
						rec.Reference = v;
					double change = Math.Abs(v / rec.Reference.Value - 1) * 100;
					distance = pct.NumericValue - change;
					return change >= pct.NumericValue;
				case "cluster":
					if (oper == null)
						return null;
					Cluster c;
					try
					{
						c = ParseCluster(al.ItemId);
					}
					catch (FormatException)
					{
						return null;
					}
					var hits = new List<string>();
					foreach (Item i in ResolveRows(c))
					{
						double x = i is ItemInfo && !(i is ItemHeader) ? WatchedValue(al, i.Symbol) : double.NaN;
						if (!double.IsNaN(x) && oper.Apply(x, a, b))
							hits.Add(((ItemInfo)i).Name);
					}
					matches = hits.Count == 0 ? null : string.Join(", ", hits.ToArray());
					return hits.Count > 0;
				default:
					double w = WatchedValue(al, al.ItemId);
					if (double.IsNaN(w) || oper == null || double.IsNaN(a))
						return null;
					if (w != 0)
						distance = Math.Round((a - w) / Math.Abs(w) * 100, 2);
					return oper.Apply(w, a, b);
			}
		}

		void Fire(AlertRec rec, DateTime now)
		{
			Alert al = rec.Alert;
			if (m_Occurred.Count > 0 && now <= m_Occurred[m_Occurred.Count - 1].OccurTime)
				now = m_Occurred[m_Occurred.Count - 1].OccurTime.AddTicks(1);
			al.OccurTime = now;
			if (al.ChecksInterval > 0)
				al.NextCheckTime = now.AddMinutes(al.ChecksInterval);
			else if (al.ChecksInterval == -1)
				al.NextCheckTime = now.Date.AddDays(1).Add(ResetHour());
			else
				al.NextCheckTime = null;
			if (al.TemplateInfo.ChangeMode)
				rec.Reference = WatchedValue(al, al.ItemId);
			m_Occurred.Add(new AlertToShow
			{
				Id = al.Id,
				ItemId = al.ItemId,
				Message = al.Message,
				Created = al.Created,
				IsClusterAlert = al.IsClusterAlert,
				OccurTime = now,
				TemplateCaption = al.TemplateCaption,
				ActionsList = new List<AlertActionInfo>(al.ActionsList)
			});
		}

		TimeSpan ResetHour()
		{
			TimeSpan ts;
			return TimeSpan.TryParse(GetProperty("alerts.DailyResetHour"), out ts) ? ts : TimeSpan.FromHours(4);
		}

		#endregion

		#region Requests

		public Alert[] GetAlerts(string itemId, bool evaluate)
		{
			lock (m_Lock)
			{
				if (evaluate)
					foreach (AlertRec r in m_Alerts.Values)
						Evaluate(r, DateTime.Now, false);
				return m_Alerts.Values.Select(r => r.Alert)
					.Where(a => string.IsNullOrEmpty(itemId) || string.Equals(a.ItemId, itemId, StringComparison.OrdinalIgnoreCase))
					.Select(a => a.Clone()).ToArray();
			}
		}

		public Alert GetAlert(int id)
		{
			lock (m_Lock)
			{
				AlertRec r;
				return m_Alerts.TryGetValue(id, out r) ? r.Alert.Clone() : null;
			}
		}

		public AlertTemplateInfo[] GetAlertTemplates(string itemId)
		{
			lock (m_Lock)
				return m_TemplateOrder.Select(n => m_Templates[n].Info).ToArray();
		}

		public Alert CreateAlert(string templateName, string itemId)
		{
			lock (m_Lock)
			{
				TemplateRec t;
				if (templateName == null || !m_Templates.TryGetValue(templateName, out t))
					return null;
				Alert al = NewAlert(t, itemId);
				Evaluate(new AlertRec { Alert = al }, DateTime.Now, false);
				return al.Clone();
			}
		}

		/// <summary>
		/// Recomputes an alert being edited: its message and state, the defaults of dependent
		/// parameters the user did not set (refreshParams), or every parameter (reset).
		/// </summary>
		public Alert RefreshAlert(string alertXml, bool refreshParams, bool reset)
		{
			Alert al = Alert.FromXml(alertXml);
			lock (m_Lock)
			{
				TemplateRec t;
				if (al.TemplateInfo == null || !m_Templates.TryGetValue(al.TemplateInfo.Name, out t))
					return null;
				if (reset)
					al.ParamsList = NewAlert(t, al.ItemId).ParamsList;
				else if (refreshParams)
				{
					for (int i = 0; i < al.ParamsList.Count && i < t.Params.Count; i++)
					{
						AlertParameter p = al.ParamsList[i];
						if (p.DependentProps && !p.ValueReadOnly)
							SetDefault(p, t.Params[i], al);
					}
				}
				AlertRec stored;
				var rec = new AlertRec { Alert = al };
				if (m_Alerts.TryGetValue(al.Id, out stored))
					rec.Reference = stored.Reference;
				Evaluate(rec, DateTime.Now, false);
				return al;
			}
		}

		/// <summary>
		/// Applies an edited alert by its UpdStatus: IsNew adds it, Modified replaces it, Deleted
		/// removes it. Returns null, or an error text.
		/// </summary>
		public string ModifyAlert(string alertXml)
		{
			Alert al;
			try
			{
				al = Alert.FromXml(alertXml);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
			lock (m_Lock)
			{
				AlertRec rec;
				switch (al.UpdStatus)
				{
					case UpdStatus.NotChange:
						return null;
					case UpdStatus.Deleted:
						return m_Alerts.Remove(al.Id) ? null : "ההתראה לא קיימת";
					case UpdStatus.Modified:
						if (!m_Alerts.TryGetValue(al.Id, out rec))
							return "ההתראה לא קיימת";
						al.Created = rec.Alert.Created;
						al.OccurTime = rec.Alert.OccurTime;
						al.NextCheckTime = null;
						al.UpdStatus = UpdStatus.NotChange;
						rec.Alert = al;
						rec.Reference = null;
						Evaluate(rec, DateTime.Now, false);
						rec.LastCond = al.CondVal;
						return null;
					default:
						if (al.TemplateInfo == null || !m_Templates.ContainsKey(al.TemplateInfo.Name))
							return "תבנית התראה לא קיימת";
						al.Id = ++m_NextAlertId;
						al.Created = DateTime.Now;
						al.UpdStatus = UpdStatus.NotChange;
						al.OccurTime = al.NextCheckTime = null;
						rec = new AlertRec { Alert = al };
						m_Alerts[al.Id] = rec;
						Evaluate(rec, DateTime.Now, al.AlertImmediate);
						rec.LastCond = al.CondVal;
						return null;
				}
			}
		}

		public string DeleteAlert(int id)
		{
			lock (m_Lock)
				return m_Alerts.Remove(id) ? null : "ההתראה לא קיימת";
		}

		/// <summary>
		/// Alerts that fired after the given time (time alerts are checked now as well). The log
		/// is emptied at the daily reset hour; an empty reply carries MinValue only to a caller
		/// whose time is from before that reset, otherwise the time it has reached.
		/// </summary>
		public AlertsOccurred GetAlertsOccurred(DateTime since)
		{
			lock (m_Lock)
			{
				DateTime reset = m_LogStart.Date.Add(ResetHour());
				if (reset <= m_LogStart)
					reset = reset.AddDays(1);
				if (DateTime.Now >= reset)
				{
					m_Occurred.Clear();
					m_LogStart = DateTime.Now;
				}
				EvaluateAlerts(DateTime.Now);
				var list = m_Occurred.Where(o => o.OccurTime > since).Select(o => new AlertToShow
				{
					Id = o.Id,
					ItemId = o.ItemId,
					Message = o.Message,
					Created = o.Created,
					IsClusterAlert = o.IsClusterAlert,
					OccurTime = o.OccurTime,
					TemplateCaption = o.TemplateCaption,
					ActionsList = new List<AlertActionInfo>(o.ActionsList)
				}).ToArray();
				if (list.Length > 0)
					return new AlertsOccurred(list, list.Max(o => o.OccurTime));
				return new AlertsOccurred(list, since != DateTime.MinValue && since < m_LogStart ? DateTime.MinValue
					: since > m_LogStart ? since : m_LogStart);
			}
		}

		#endregion
	}
}
