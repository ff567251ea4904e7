using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Lanralin.Core
{
	public enum UpdStatus
	{
		NotChange,
		Modified,
		IsNew,
		Deleted
	}

	public enum AlertParamKind
	{
		TextBox,
		/// <summary>
		/// A yes/no choice.
		/// </summary>
		ComboBox,
		Double,
		/// <summary>
		/// A value whose editor follows its format: text when it has none, else number or date.
		/// </summary>
		MziString,
		FieldChooser,
		Item,
		Operator
	}

	public enum AlertParamControlType
	{
		TextBox,
		CheckBox,
		Number,
		Date,
		Time,
		Field,
		Item,
		Operator
	}

	/// <summary>
	/// A comparison an alert condition applies; between/outside use two values.
	/// </summary>
	[Serializable]
	public class AceOperator
	{
		public static readonly AceOperator[] List =
		{
			new AceOperator(">", "גדול מ"),
			new AceOperator("<", "קטן מ"),
			new AceOperator("=", "שווה"),
			new AceOperator("!=", "שונה"),
			new AceOperator(">=", "גדול שווה"),
			new AceOperator("<=", "קטן שווה"),
			new AceOperator("between", "בתחום"),
			new AceOperator("outside", "מחוץ לתחום")
		};

		AceOperator(string val, string hebName)
		{
			Val = val;
			HebName = hebName;
		}

		public string Val { get; private set; }
		public string HebName { get; private set; }

		public bool IsRange
		{
			get { return Val == "between" || Val == "outside"; }
		}

		public static AceOperator FromVal(string val)
		{
			foreach (AceOperator o in List)
				if (o.Val == val || o.HebName == val)
					return o;
			return null;
		}

		public bool Apply(double value, double a, double b)
		{
			switch (Val)
			{
				case ">": return value > a;
				case "<": return value < a;
				case "=": return value == a;
				case "!=": return value != a;
				case ">=": return value >= a;
				case "<=": return value <= a;
				case "between": return value >= Math.Min(a, b) && value <= Math.Max(a, b);
				default: return value < Math.Min(a, b) || value > Math.Max(a, b);
			}
		}

		public override bool Equals(object obj)
		{
			AceOperator o = obj as AceOperator;
			return o != null && o.Val == Val;
		}

		public override int GetHashCode()
		{
			return Val.GetHashCode();
		}

		public override string ToString()
		{
			return HebName;
		}
	}

	[Serializable]
	public class AlertTemplateInfo
	{
		public AlertTemplateInfo(string name, string caption, string description, bool isCluster, bool changeMode)
		{
			Name = name;
			Caption = caption;
			Description = description;
			IsCluster = isCluster;
			ChangeMode = changeMode;
		}

		public string Name { get; private set; }
		public string Caption { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// The alert watches every item of a cluster rather than one item.
		/// </summary>
		public bool IsCluster { get; private set; }
		/// <summary>
		/// The alert fires on each change rather than on a condition becoming true.
		/// </summary>
		public bool ChangeMode { get; private set; }

		public override string ToString()
		{
			return Caption;
		}
	}

	[Serializable]
	public class AlertActionInfo
	{
		public AlertActionInfo(string kindName, string parameter)
		{
			KindName = kindName;
			Parameter = parameter;
		}

		/// <summary>
		/// "Default", "Message", "Sound" or "Mail".
		/// </summary>
		public string KindName { get; private set; }
		public string Parameter { get; private set; }

		public override bool Equals(object obj)
		{
			AlertActionInfo o = obj as AlertActionInfo;
			return o != null && o.KindName == KindName && o.Parameter == Parameter;
		}

		public override int GetHashCode()
		{
			return (KindName ?? string.Empty).GetHashCode();
		}
	}

	[Serializable]
	public class AlertParameter
	{
		readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public AlertParameter(string id, string caption, AlertParamKind kind, Formatter formatter)
		{
			Id = id;
			Caption = caption;
			ParameterKind = kind;
			Formatter = formatter;
		}

		public string Id { get; private set; }
		public string Caption { get; set; }
		public AlertParamKind ParameterKind { get; set; }
		public Formatter Formatter { get; set; }
		/// <summary>
		/// FieldInfo, ItemInfo, AceOperator, bool, double, DateTime or string, by kind.
		/// </summary>
		public object Value { get; set; }
		/// <summary>
		/// The value was set by the user, so the core keeps it instead of recomputing a default.
		/// </summary>
		public bool ValueReadOnly { get; set; }
		/// <summary>
		/// The value's default depends on earlier parameters (a field or an item).
		/// </summary>
		public bool DependentProps { get; set; }

		public AlertParamControlType ControlType
		{
			get
			{
				switch (ParameterKind)
				{
					case AlertParamKind.ComboBox: return AlertParamControlType.CheckBox;
					case AlertParamKind.FieldChooser: return AlertParamControlType.Field;
					case AlertParamKind.Item: return AlertParamControlType.Item;
					case AlertParamKind.Operator: return AlertParamControlType.Operator;
					case AlertParamKind.TextBox: return AlertParamControlType.TextBox;
				}
				if (Formatter == null || string.IsNullOrEmpty(Formatter.FormatString))
					return ParameterKind == AlertParamKind.Double ? AlertParamControlType.Number : AlertParamControlType.TextBox;
				if (Formatter.GetDataType() == typeof(DateTime))
					return Formatter.FormatString == LanralinFormat.TimeOfDay ? AlertParamControlType.Time : AlertParamControlType.Date;
				return AlertParamControlType.Number;
			}
		}

		/// <summary>
		/// A template property of the parameter ("minimum", "maximum", ...), or null.
		/// </summary>
		public string GetProperty(string name)
		{
			string v;
			return m_Properties.TryGetValue(name, out v) ? v : null;
		}

		public void SetProperty(string name, string value)
		{
			m_Properties[name] = value;
		}

		internal IEnumerable<KeyValuePair<string, string>> Properties
		{
			get { return m_Properties; }
		}

		/// <summary>
		/// The value as a number (dates as OLE dates), or NaN.
		/// </summary>
		public double NumericValue
		{
			get
			{
				if (Value is double)
					return (double)Value;
				if (Value is DateTime)
					return ((DateTime)Value).ToOADate();
				double d;
				if (Value is string && (Formatter != null && Formatter.TryParse((string)Value, out d) ||
					double.TryParse((string)Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)))
					return d;
				if (Value is IConvertible && !(Value is string) && !(Value is bool))
					return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
				return double.NaN;
			}
		}

		/// <summary>
		/// The value as text for messages.
		/// </summary>
		public string DisplayValue
		{
			get
			{
				if (Value == null)
					return string.Empty;
				FieldInfo fi = Value as FieldInfo;
				if (fi != null)
					return string.IsNullOrEmpty(fi.Name) ? fi.FullSymbol : fi.Name;
				ItemInfo ii = Value as ItemInfo;
				if (ii != null)
					return string.IsNullOrEmpty(ii.Name) ? ii.FullSymbol : ii.Name;
				if (Formatter != null && !string.IsNullOrEmpty(Formatter.FormatString) && !(Value is string) && !(Value is bool))
					return Formatter.ToString(Value, Value.GetType(), 0);
				if (Value is bool)
					return (bool)Value ? "כן" : "לא";
				return Convert.ToString(Value, CultureInfo.InvariantCulture);
			}
		}

		internal void WriteTo(XmlElement el)
		{
			el.SetAttribute("Id", Id);
			el.SetAttribute("Caption", Caption ?? string.Empty);
			el.SetAttribute("Kind", ParameterKind.ToString());
			if (Formatter != null)
				el.SetAttribute("Format", Formatter.FormatString);
			el.SetAttribute("ReadOnly", ValueReadOnly ? "true" : "false");
			el.SetAttribute("Dependent", DependentProps ? "true" : "false");
			string text = null, name = null, type = null;
			if (Value is FieldInfo)
			{
				text = ((FieldInfo)Value).FullSymbol;
				name = ((FieldInfo)Value).Name;
			}
			else if (Value is Item)
			{
				text = ((Item)Value).FullSymbol;
				name = Value is ItemInfo ? ((ItemInfo)Value).Name : null;
			}
			else if (Value is AceOperator)
				text = ((AceOperator)Value).Val;
			else if (Value is DateTime)
			{
				text = ((DateTime)Value).ToString("o", CultureInfo.InvariantCulture);
				type = "date";
			}
			else if (Value is bool)
			{
				text = (bool)Value ? "true" : "false";
				type = "bool";
			}
			else if (Value is double || Value is int || Value is decimal)
			{
				text = Convert.ToDouble(Value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				type = "double";
			}
			else if (Value != null)
				text = Value.ToString();
			if (text != null)
				el.SetAttribute("Value", text);
			if (name != null)
				el.SetAttribute("ValueName", name);
			if (type != null)
				el.SetAttribute("ValueType", type);
			foreach (var kv in m_Properties)
			{
				XmlElement p = el.OwnerDocument.CreateElement("Prop");
				p.SetAttribute("Name", kv.Key);
				p.SetAttribute("Value", kv.Value);
				el.AppendChild(p);
			}
		}

		internal static AlertParameter ReadFrom(XmlElement el)
		{
			AlertParamKind kind = (AlertParamKind)Enum.Parse(typeof(AlertParamKind), el.GetAttribute("Kind"));
			string fmt = el.HasAttribute("Format") ? el.GetAttribute("Format") : null;
			var p = new AlertParameter(el.GetAttribute("Id"), el.GetAttribute("Caption"), kind, fmt == null ? null : new Formatter(fmt));
			p.ValueReadOnly = el.GetAttribute("ReadOnly") == "true";
			p.DependentProps = el.GetAttribute("Dependent") == "true";
			foreach (XmlNode n in el.SelectNodes("Prop"))
				p.SetProperty(((XmlElement)n).GetAttribute("Name"), ((XmlElement)n).GetAttribute("Value"));
			if (!el.HasAttribute("Value"))
				return p;
			string text = el.GetAttribute("Value");
			string name = el.GetAttribute("ValueName");
			switch (kind)
			{
				case AlertParamKind.FieldChooser:
					p.Value = new FieldInfo(text, name);
					return p;
				case AlertParamKind.Item:
					var ii = new ItemInfo();
					ii.Symbol = new Item(text).Symbol;
					ii.Context = new Item(text).Context;
					ii.Name = name;
					p.Value = ii;
					return p;
				case AlertParamKind.Operator:
					p.Value = AceOperator.FromVal(text);
					return p;
			}
			switch (el.GetAttribute("ValueType"))
			{
				case "date":
					p.Value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
					break;
				case "bool":
					p.Value = text == "true";
					break;
				case "double":
					p.Value = double.Parse(text, CultureInfo.InvariantCulture);
					break;
				default:
					p.Value = text;
					break;
			}
			return p;
		}

		public AlertParameter Clone()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement el = doc.CreateElement("Param");
			WriteTo(el);
			return ReadFrom(el);
		}
	}

	[Serializable]
	public abstract class AlertBase
	{
		public int Id { get; set; }
		/// <summary>
		/// The item symbol, or the cluster text of a cluster alert.
		/// </summary>
		public string ItemId { get; set; }
		public string Message { get; set; }
		public DateTime Created { get; set; }
		public bool IsClusterAlert { get; set; }

		public override string ToString()
		{
			return Message ?? string.Empty;
		}
	}

	/// <summary>
	/// An alert definition as it is edited and listed, with its current state.
	/// </summary>
	[Serializable]
	public class Alert : AlertBase
	{
		public Alert()
		{
			ParamsList = new List<AlertParameter>();
			AndAlertsIds = new List<int>();
			ActionsList = new List<AlertActionInfo>();
			ValueDistance = double.NaN;
		}

		public AlertTemplateInfo TemplateInfo { get; set; }
		public List<AlertParameter> ParamsList { get; set; }
		public UpdStatus UpdStatus { get; set; }
		public string ItemCaption { get; set; }
		/// <summary>
		/// Minutes between checks after the alert fired; -1 checks again only the next day.
		/// </summary>
		public int ChecksInterval { get; set; }
		/// <summary>
		/// Fire at once when the condition is already true on creation.
		/// </summary>
		public bool AlertImmediate { get; set; }
		/// <summary>
		/// The condition's last value; null when it could not be evaluated.
		/// </summary>
		public bool? CondVal { get; set; }
		public DateTime? OccurTime { get; set; }
		public DateTime? NextCheckTime { get; set; }
		/// <summary>
		/// How far, in percent, the watched value is from the alert's limit.
		/// </summary>
		public double ValueDistance { get; set; }
		/// <summary>
		/// Alerts that must also hold for this one to fire.
		/// </summary>
		public List<int> AndAlertsIds { get; set; }
		public List<AlertActionInfo> ActionsList { get; set; }

		public string TemplateCaption
		{
			get { return TemplateInfo == null ? string.Empty : TemplateInfo.Caption; }
		}

		public AlertParameter GetParam(string id)
		{
			return ParamsList.Find(p => p.Id == id);
		}

		public XmlElement GetAsXmlElement(XmlDocument doc)
		{
			XmlElement el = doc.CreateElement("Alert");
			el.SetAttribute("Id", Id.ToString(CultureInfo.InvariantCulture));
			el.SetAttribute("ItemId", ItemId ?? string.Empty);
			el.SetAttribute("ItemCaption", ItemCaption ?? string.Empty);
			el.SetAttribute("Message", Message ?? string.Empty);
			el.SetAttribute("Created", Created.ToString("o", CultureInfo.InvariantCulture));
			el.SetAttribute("Cluster", IsClusterAlert ? "true" : "false");
			el.SetAttribute("UpdStatus", UpdStatus.ToString());
			el.SetAttribute("Interval", ChecksInterval.ToString(CultureInfo.InvariantCulture));
			el.SetAttribute("Immediate", AlertImmediate ? "true" : "false");
			if (TemplateInfo != null)
			{
				XmlElement t = doc.CreateElement("Template");
				t.SetAttribute("Name", TemplateInfo.Name);
				t.SetAttribute("Caption", TemplateInfo.Caption);
				t.SetAttribute("Description", TemplateInfo.Description ?? string.Empty);
				t.SetAttribute("Cluster", TemplateInfo.IsCluster ? "true" : "false");
				t.SetAttribute("ChangeMode", TemplateInfo.ChangeMode ? "true" : "false");
				el.AppendChild(t);
			}
			foreach (AlertParameter p in ParamsList)
			{
				XmlElement pe = doc.CreateElement("Param");
				p.WriteTo(pe);
				el.AppendChild(pe);
			}
			foreach (int id in AndAlertsIds)
			{
				XmlElement a = doc.CreateElement("And");
				a.SetAttribute("Id", id.ToString(CultureInfo.InvariantCulture));
				el.AppendChild(a);
			}
			foreach (AlertActionInfo act in ActionsList)
			{
				XmlElement a = doc.CreateElement("Action");
				a.SetAttribute("Kind", act.KindName);
				if (act.Parameter != null)
					a.SetAttribute("Param", act.Parameter);
				el.AppendChild(a);
			}
			XmlElement st = doc.CreateElement("State");
			if (CondVal != null)
				st.SetAttribute("CondVal", CondVal.Value ? "true" : "false");
			if (OccurTime != null)
				st.SetAttribute("OccurTime", OccurTime.Value.ToString("o", CultureInfo.InvariantCulture));
			if (NextCheckTime != null)
				st.SetAttribute("NextCheck", NextCheckTime.Value.ToString("o", CultureInfo.InvariantCulture));
			st.SetAttribute("Distance", ValueDistance.ToString("R", CultureInfo.InvariantCulture));
			el.AppendChild(st);
			return el;
		}

		public static Alert FromXml(XmlElement el)
		{
			Alert a = new Alert();
			a.Id = int.Parse(el.GetAttribute("Id"), CultureInfo.InvariantCulture);
			a.ItemId = el.GetAttribute("ItemId");
			a.ItemCaption = el.GetAttribute("ItemCaption");
			a.Message = el.GetAttribute("Message");
			a.Created = ParseDate(el.GetAttribute("Created")) ?? DateTime.MinValue;
			a.IsClusterAlert = el.GetAttribute("Cluster") == "true";
			a.UpdStatus = (UpdStatus)Enum.Parse(typeof(UpdStatus), el.GetAttribute("UpdStatus"));
			a.ChecksInterval = int.Parse(el.GetAttribute("Interval"), CultureInfo.InvariantCulture);
			a.AlertImmediate = el.GetAttribute("Immediate") == "true";
			XmlElement t = el.SelectSingleNode("Template") as XmlElement;
			if (t != null)
				a.TemplateInfo = new AlertTemplateInfo(t.GetAttribute("Name"), t.GetAttribute("Caption"), t.GetAttribute("Description"),
					t.GetAttribute("Cluster") == "true", t.GetAttribute("ChangeMode") == "true");
			foreach (XmlNode n in el.SelectNodes("Param"))
				a.ParamsList.Add(AlertParameter.ReadFrom((XmlElement)n));
			foreach (XmlNode n in el.SelectNodes("And"))
				a.AndAlertsIds.Add(int.Parse(((XmlElement)n).GetAttribute("Id"), CultureInfo.InvariantCulture));
			foreach (XmlNode n in el.SelectNodes("Action"))
			{
				XmlElement ae = (XmlElement)n;
				a.ActionsList.Add(new AlertActionInfo(ae.GetAttribute("Kind"), ae.HasAttribute("Param") ? ae.GetAttribute("Param") : null));
			}
			XmlElement st = el.SelectSingleNode("State") as XmlElement;
			if (st != null)
			{
				if (st.HasAttribute("CondVal"))
					a.CondVal = st.GetAttribute("CondVal") == "true";
				a.OccurTime = ParseDate(st.GetAttribute("OccurTime"));
				a.NextCheckTime = ParseDate(st.GetAttribute("NextCheck"));
				a.ValueDistance = double.Parse(st.GetAttribute("Distance"), CultureInfo.InvariantCulture);
			}
			return a;
		}

		public static Alert FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return FromXml(doc.DocumentElement);
		}

		static DateTime? ParseDate(string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		public Alert Clone()
		{
			return FromXml(GetAsXmlElement(new XmlDocument()));
		}

		/// <summary>
		/// Copies this alert into target. With mergeParams the target keeps its parameter objects
		/// (matched by id) and only their contents change, so editors bound to them stay valid.
		/// </summary>
		public void CopyTo(Alert target, bool mergeParams)
		{
			Alert src = Clone();
			target.Id = src.Id;
			target.ItemId = src.ItemId;
			target.ItemCaption = src.ItemCaption;
			target.Message = src.Message;
			target.Created = src.Created;
			target.IsClusterAlert = src.IsClusterAlert;
			target.UpdStatus = src.UpdStatus;
			target.ChecksInterval = src.ChecksInterval;
			target.AlertImmediate = src.AlertImmediate;
			target.TemplateInfo = src.TemplateInfo;
			target.AndAlertsIds = src.AndAlertsIds;
			target.ActionsList = src.ActionsList;
			target.CondVal = src.CondVal;
			target.OccurTime = src.OccurTime;
			target.NextCheckTime = src.NextCheckTime;
			target.ValueDistance = src.ValueDistance;
			if (!mergeParams)
			{
				target.ParamsList = src.ParamsList;
				return;
			}
			var merged = new List<AlertParameter>();
			foreach (AlertParameter p in src.ParamsList)
			{
				AlertParameter old = target.GetParam(p.Id);
				if (old == null)
				{
					merged.Add(p);
					continue;
				}
				old.Caption = p.Caption;
				old.ParameterKind = p.ParameterKind;
				old.Formatter = p.Formatter;
				old.Value = p.Value;
				old.ValueReadOnly = p.ValueReadOnly;
				old.DependentProps = p.DependentProps;
				foreach (var kv in p.Properties)
					old.SetProperty(kv.Key, kv.Value);
				merged.Add(old);
			}
			target.ParamsList = merged;
		}

		public override bool Equals(object obj)
		{
			Alert o = obj as Alert;
			if (o == null)
				return false;
			if (ReferenceEquals(o, this))
				return true;
			XmlDocument doc = new XmlDocument();
			return o.GetAsXmlElement(doc).OuterXml == GetAsXmlElement(doc).OuterXml;
		}

		public override int GetHashCode()
		{
			return Id;
		}
	}

	/// <summary>
	/// An alert that fired, as handed out for display.
	/// </summary>
	[Serializable]
	public class AlertToShow : AlertBase
	{
		public AlertToShow()
		{
			ActionsList = new List<AlertActionInfo>();
		}

		public DateTime OccurTime { get; set; }
		public string TemplateCaption { get; set; }
		public List<AlertActionInfo> ActionsList { get; set; }
		/// <summary>
		/// Set on the client while the alert's display is paused.
		/// </summary>
		public bool InPauseDisplay { get; set; }

		public override string ToString()
		{
			return OccurTime.ToString("HH:mm:ss") + "  " + Message;
		}
	}

	public class AlertsOccurred
	{
		public AlertsOccurred(AlertToShow[] alerts, DateTime maxOccurredTime)
		{
			Alerts = alerts;
			MaxOccurredTime = maxOccurredTime;
		}

		public AlertToShow[] Alerts { get; private set; }
		/// <summary>
		/// The latest occurrence time in the reply; MinValue when the log was reset since the asked time.
		/// </summary>
		public DateTime MaxOccurredTime { get; private set; }
	}
}
