using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lanralin.Core
{
	public enum UserFileType
	{
		XmlFile,
		Xml = XmlFile,
		Xls
	}

	/// <summary>
	/// What a user-metadata request does. Callers name the same action differently: Create, Add
	/// and AddNewFile are one value, as are Edit/EditFile and AddField/AddNewEditableField.
	/// </summary>
	public enum UserActionType
	{
		Get = 0,
		Create = 1,
		Add = Create,
		AddNewFile = Create,
		Edit = 2,
		EditFile = Edit,
		AddField = 3,
		AddNewEditableField = AddField,
		EditField = 4,
		RemoveField = 5,
		Delete = 6
	}

	/// <summary>
	/// A user storage: a file of values for user fields, kept by the core.
	/// </summary>
	public class UserFileInfo
	{
		public UserFileInfo(string symbol, string nameSpace, bool isUserNS, string fileName, bool isLocal, bool isAccount,
			UserFileType fileType, string description, string dataFileName)
		{
			Symbol = symbol ?? string.Empty;
			NameSpace = nameSpace;
			IsUserNS = isUserNS;
			FileName = fileName;
			IsLocal = isLocal;
			IsAccount = isAccount;
			FileType = fileType;
			Description = description;
			DataFileName = dataFileName;
		}

		public string Symbol { get; private set; }
		public string NameSpace { get; private set; }
		/// <summary>
		/// The namespace is a group the user chose, not a folder of the core.
		/// </summary>
		public bool IsUserNS { get; set; }
		public string FileName { get; private set; }
		public bool IsLocal { get; private set; }
		/// <summary>
		/// Values are kept per account.
		/// </summary>
		public bool IsAccount { get; private set; }
		public UserFileType FileType { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// The spreadsheet an Xls storage reads its values from.
		/// </summary>
		public string DataFileName { get; private set; }
	}

	/// <summary>
	/// A field of a user storage.
	/// </summary>
	public class UserFieldInfo : FieldInfo
	{
		public UserFieldInfo(string symbol, string nameSpace, string name, string header, string source, bool readOnly,
			string format, XlsFieldReference reference)
			: base(string.IsNullOrEmpty(nameSpace) ? symbol : nameSpace + ":" + symbol, name)
		{
			Header = string.IsNullOrEmpty(header) ? Name : header;
			Source = source;
			IsEditable = !readOnly;
			Formatter = new Formatter(format);
			Reference = reference;
			Category = FieldCategory.User;
			DataTypeString = Formatter.GetDataType() == typeof(double) ? "double" :
				Formatter.GetDataType() == typeof(DateTime) ? "date" : "string";
		}

		/// <summary>
		/// Where an Xls storage reads the field's values; null for an editable field.
		/// </summary>
		public XlsFieldReference Reference { get; private set; }
	}

	/// <summary>
	/// Where the item keys of a spreadsheet storage are: "Sheet:A2" or "Sheet:A2.C" with an
	/// account column.
	/// </summary>
	public class XlsKeyReference
	{
		public XlsKeyReference(string sheetName, string itemColumn, int firstRow, string contextColumn)
		{
			SheetName = sheetName;
			ItemColumn = itemColumn;
			FirstRow = firstRow;
			ContextColumn = contextColumn;
		}

		public string SheetName { get; private set; }
		public string ItemColumn { get; private set; }
		public int FirstRow { get; private set; }
		public string ContextColumn { get; private set; }

		public override bool Equals(object obj)
		{
			XlsKeyReference o = obj as XlsKeyReference;
			return o != null && string.Equals(o.SheetName, SheetName, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(o.ItemColumn, ItemColumn, StringComparison.OrdinalIgnoreCase) && o.FirstRow == FirstRow &&
				string.Equals(o.ContextColumn ?? string.Empty, ContextColumn ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return ToString().ToUpperInvariant().GetHashCode();
		}

		public override string ToString()
		{
			string s = string.Format(CultureInfo.InvariantCulture, "{0}:{1}{2}", SheetName, ItemColumn, FirstRow);
			return ContextColumn == null ? s : s + "." + ContextColumn;
		}
	}

	public class XlsFieldReference
	{
		static readonly Regex s_KeyRx = new Regex(@"^\s*(?<sheet>[^:]+?)\s*:\s*(?<col>[A-Za-z]{1,3})\s*(?<row>\d+)?\s*(\d*)\s*(\.\s*(?<acc>[A-Za-z]{1,3}))?\s*$");
		static readonly Regex s_ColRx = new Regex(@"^\s*([A-Za-z]{1,3})\s*$");

		XlsFieldReference(XlsKeyReference keyRef, string fieldColumn)
		{
			KeyRef = keyRef;
			FieldColumn = fieldColumn;
		}

		public XlsKeyReference KeyRef { get; private set; }
		/// <summary>
		/// The column holding the field's values.
		/// </summary>
		public string FieldColumn { get; private set; }

		/// <summary>
		/// Checks a key reference ("Sheet:A2", "Sheet:A2.C") and a value column ("B"). Returns null
		/// and the reference, or an error message (Hebrew, for the user) and null.
		/// </summary>
		public static string TryParse(string keyReference, string fieldColumn, out XlsFieldReference reference)
		{
			reference = null;
			Match m = s_KeyRx.Match(keyReference ?? string.Empty);
			if (!m.Success)
				return string.Format("סימוכין לא חוקי: '{0}'. יש להזין גליון:עמודהשורה, לדוגמא Sheet1:A2", keyReference);
			int row = 1;
			if (m.Groups["row"].Success)
				row = int.Parse(m.Groups["row"].Value, CultureInfo.InvariantCulture);
			if (row < 1)
				return "מספר השורה חייב להיות גדול מאפס";
			Match c = s_ColRx.Match(fieldColumn ?? string.Empty);
			if (!c.Success)
				return string.Format("עמודת ערך לא חוקית: '{0}'", fieldColumn);
			string itemCol = m.Groups["col"].Value.ToUpperInvariant();
			string valueCol = c.Groups[1].Value.ToUpperInvariant();
			string accCol = m.Groups["acc"].Success ? m.Groups["acc"].Value.ToUpperInvariant() : null;
			reference = new XlsFieldReference(new XlsKeyReference(m.Groups["sheet"].Value, itemCol, row, accCol), valueCol);
			return null;
		}
	}

	/// <summary>
	/// Reads and writes storage metadata:
	/// &lt;Storage IsLocal=".."&gt;&lt;Metadata Symbol NameSpace IsUserNS IsAccount DataFileKind FileName ...&gt;
	/// &lt;ExternalDataFile&gt;..&lt;/ExternalDataFile&gt;&lt;Field .../&gt;...&lt;/Metadata&gt;&lt;/Storage&gt;
	/// </summary>
	public static class StorageMetadata
	{
		static XmlElement MetadataOf(XmlElement element)
		{
			if (element == null)
				return null;
			if (element.Name == "Metadata")
				return element;
			return element.SelectSingleNode("Metadata") as XmlElement;
		}

		public static UserFileInfo LoadInfoFromXml(XmlElement element)
		{
			XmlElement md = MetadataOf(element);
			if (md == null)
				return null;
			UserFileType type;
			if (!Enum.TryParse(md.GetAttribute("DataFileKind"), out type))
				type = UserFileType.XmlFile;
			XmlElement ext = md.SelectSingleNode("ExternalDataFile") as XmlElement;
			string isLocal = element.Name == "Metadata" ? md.GetAttribute("IsLocal") : element.GetAttribute("IsLocal");
			string ns = md.GetAttribute("NameSpace");
			return new UserFileInfo(md.GetAttribute("Symbol"), ns.Length == 0 ? null : ns, md.GetAttribute("IsUserNS") == "True",
				md.GetAttribute("FileName"), isLocal != "False", md.GetAttribute("IsAccount") == "True", type,
				md.GetAttribute("Description"), ext == null ? null : ext.InnerText);
		}

		/// <summary>
		/// The fields under the metadata element, as UserFieldInfo; null when it is missing.
		/// </summary>
		public static List<FieldInfo> LoadFieldsFromXml(UserFileInfo info, XmlElement metadata)
		{
			XmlElement md = MetadataOf(metadata);
			if (info == null || md == null)
				return null;
			var res = new List<FieldInfo>();
			foreach (XmlNode n in md.SelectNodes("Field"))
			{
				XmlElement f = (XmlElement)n;
				XlsFieldReference reference = null;
				if (info.FileType == UserFileType.Xls && f.HasAttribute("FieldKeyRef"))
				{
					if (XlsFieldReference.TryParse(f.GetAttribute("FieldKeyRef"), f.GetAttribute("FieldColumn"), out reference) != null)
						return null;
				}
				string ns = f.HasAttribute("NameSpace") ? f.GetAttribute("NameSpace") : info.NameSpace;
				res.Add(new UserFieldInfo(f.GetAttribute("Symbol"), ns, f.GetAttribute("Name"), f.GetAttribute("Header"),
					f.HasAttribute("Source") ? f.GetAttribute("Source") : "Storage", f.GetAttribute("ReadOnly") == "True" || reference != null,
					f.GetAttribute("Format"), reference));
			}
			return res;
		}

		/// <summary>
		/// Writes info (and the fields when withFields) as the document's root. False when info
		/// is missing or a field has no symbol.
		/// </summary>
		public static bool SaveMetadataToXml(XmlDocument doc, UserFileInfo info, List<FieldInfo> fields, bool withFields)
		{
			if (doc == null || info == null || string.IsNullOrEmpty(info.Symbol))
				return false;
			doc.RemoveAll();
			XmlElement root = doc.CreateElement("Storage");
			root.SetAttribute("IsLocal", info.IsLocal ? "True" : "False");
			doc.AppendChild(root);
			XmlElement md = doc.CreateElement("Metadata");
			md.SetAttribute("Symbol", info.Symbol);
			md.SetAttribute("NameSpace", info.NameSpace ?? string.Empty);
			md.SetAttribute("IsUserNS", info.IsUserNS ? "True" : "False");
			md.SetAttribute("IsAccount", info.IsAccount ? "True" : "False");
			md.SetAttribute("DataFileKind", info.FileType == UserFileType.Xls ? "Xls" : "Xml");
			md.SetAttribute("FileName", info.FileName ?? string.Empty);
			if (!string.IsNullOrEmpty(info.Description))
				md.SetAttribute("Description", info.Description);
			root.AppendChild(md);
			if (!string.IsNullOrEmpty(info.DataFileName))
			{
				XmlElement ext = doc.CreateElement("ExternalDataFile");
				ext.InnerText = info.DataFileName;
				md.AppendChild(ext);
			}
			if (!withFields || fields == null)
				return true;
			foreach (FieldInfo fi in fields)
			{
				if (fi == null || string.IsNullOrEmpty(fi.Symbol))
					return false;
				XmlElement f = doc.CreateElement("Field");
				f.SetAttribute("Symbol", fi.Symbol);
				f.SetAttribute("NameSpace", fi.NameSpace ?? string.Empty);
				f.SetAttribute("Name", fi.Name ?? string.Empty);
				f.SetAttribute("Header", fi.Header ?? string.Empty);
				f.SetAttribute("Source", fi.Source ?? "Storage");
				f.SetAttribute("ReadOnly", fi.IsEditable ? "False" : "True");
				f.SetAttribute("Format", fi.Formatter == null ? string.Empty : fi.Formatter.FormatString);
				UserFieldInfo ufi = fi as UserFieldInfo;
				if (ufi != null && ufi.Reference != null)
				{
					f.SetAttribute("FieldKeyRef", ufi.Reference.KeyRef.ToString());
					f.SetAttribute("FieldColumn", ufi.Reference.FieldColumn);
				}
				md.AppendChild(f);
			}
			return true;
		}
	}
}
