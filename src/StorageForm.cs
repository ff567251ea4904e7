/*
 * Edits the stored metadata of a user storage and its user fields: SetProperties supplies the
 * action, the metadata XML and, for field edits, the symbol of the field to edit. On load the XML
 * is parsed into m_StorageInfo and m_FieldsInfo, which fill the controls; the action chooses the
 * titles and which controls can be edited. On the create button the controls are read back into a
 * new storage info and/or field info, written into m_FieldsInfo, serialized and sent to the core
 * client. The form also switches the keyboard layout by text box and reapplies skin styles
 * whenever the current skin changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using Lanralin;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	public partial class StorageForm : MziDialog
	{
		#region Members ...

		/// <summary>
		/// Full symbol of the field to edit, given only as the optional third property; used only
		/// for the EditField action.
		/// </summary>
		private string m_FieldToEditSymbol;
		private XElement m_Metadata;
		/// <summary>
		/// Replaced by SetNewStorageInfo on the AddNewFile and EditFile actions; SaveChanges writes
		/// out whichever value it holds then.
		/// </summary>
		private UserFileInfo m_StorageInfo;
		/// <summary>
		/// For the add actions the last entry is the slot for the new field: load shows it and the
		/// create button overwrites it.
		/// </summary>
		private List<FieldInfo> m_FieldsInfo;
		/// <summary>
		/// Taken in the constructor, before any Enter handler can switch the layout, and restored
		/// when the form closes.
		/// </summary>
		private InputLanguage m_CurrentLanguage;
		/// <summary>
		/// Stays AddNewFile if SetProperties is never called or gets fewer than two properties.
		/// </summary>
		private UserActionType m_CurrAction = UserActionType.AddNewFile;

		#endregion Members ...

		#region CTo'R & LoaDs ...

		/// <summary>
		/// Shown by both symbol Validating handlers when IsLegalSymbol rejects the trimmed text.
		/// </summary>
		public static readonly string IllegalSymbolHebMessage = string.Format("{0}: {1}.",
			"סמל לא יכול להיות ריק להכיל אותיות בעברית ואת התווים הבאים", "'.', ',', ':', ' ', '/', '" + '\\' + "', '-'");

		public StorageForm()
		{
			InitializeComponent();

			// Set language environment for textbox that should be in English.
			m_StorageSymbol.Enter += SetEnglish;
			m_FieldSymbol.Enter += SetEnglish;
			m_StorageNameSpace.Enter += SetEnglish;

			// Set language environment for textbox that should be in Hebrew.
			m_FieldCaption.Enter += SetHebrew;
			m_FieldHeader.Enter += SetHebrew;

			// Keep initial language environment.
			m_CurrentLanguage = InputLanguage.CurrentInputLanguage;
			FormClosed += StorageForm_FormClosed;
		}

		/// <summary>
		/// Maps between the format string stored on a field and the formatter combo box, where the
		/// text entry added first on load stands for an empty format.
		/// </summary>
		private string FieldFormat
		{
			get
			{
				// Nothing selected means the user typed into the box, so the typed text is
				// returned as it is, without mapping the text entry to empty.
				if (m_FieldFormatter.SelectedIndex == -1)
					return m_FieldFormatter.Text;

				string format = "";
				// The items are mixed: FormatItem objects carry a separate Format, while the plain
				// string items are their own format.
				FormatItem selectedFormatItem = m_FieldFormatter.SelectedItem as FormatItem;
				if (selectedFormatItem != null)
					format = selectedFormatItem.Format;

				else
					format = m_FieldFormatter.SelectedItem.ToString();

				if (format == "טקסט")
					format = String.Empty;

				return format;
			}

			set
			{
				// Null or empty shows the text entry, which the getter maps back to an empty
				// string.
				if (string.IsNullOrEmpty(value))
				{
					m_FieldFormatter.Text = "טקסט";
				}
				else
				{
					// The first item that matches wins: a FormatItem is matched by its Format and
					// shows its Caption, a string item by its own text.
					foreach (var item in m_FieldFormatter.Items)
					{
						var fi = item as FormatItem;

						if (fi != null && fi.Format == value)
						{
							m_FieldFormatter.Text = fi.Caption;
							return;
						}
						if (fi == null && item.ToString() == value)
						{
							m_FieldFormatter.Text = value;
							return;
						}
					}

					// A format that no item matches is still shown, as free text.
					m_FieldFormatter.Text = value;
				}
			}
		}

		#endregion CTo'R & LoaDs ...

		#region IObject Members ...

		/// <summary>
		/// Expects the action in props[0] and an XElement in props[1]; with fewer than two
		/// properties nothing changes.
		/// </summary>
		public override void SetProperties(params object[] props)
		{
			// should have at least 2 property.
			if (props == null || props.Length < 2)
				return;

			m_CurrAction = (UserActionType)props[0];
			m_Metadata = props[1] as XElement;

			// Optional parameter.
			if (props.Length > 2 && props[2] != null)
				m_FieldToEditSymbol = props[2].ToString();
		}

		/// <summary>
		/// Hands nothing back; results go to the core client in SaveChanges and are signalled
		/// through DialogResult.
		/// </summary>
		public override object[] GetProperties()
		{
			return null;
		}

		#endregion IObject Members ...

		#region Events handlers ...

		/// <summary>
		/// The format list is built before the storage is loaded, so FieldFormat can match a
		/// field's format against the items.
		/// </summary>
		private void HandleStorageFormLoad(object sender, EventArgs e)
		{
			AceSkinManager.Instance.CurrentSkinChanged += HandleCurrentSkinChanged;

			m_FieldFormatter.Items.Add("טקסט");
			// Numeric formats first, then the date and time patterns, then the formats given for a
			// null type.
			foreach (FormatItem format in FormatsManager.GetAvailableFormats(typeof(double)))
				m_FieldFormatter.Items.Add(format);

			m_FieldFormatter.Items.Add("dd/MM/yyyy");
			m_FieldFormatter.Items.Add("HH:mm:ss");

			foreach (FormatItem format in FormatsManager.GetAvailableFormats(null))
				m_FieldFormatter.Items.Add(format);

			// Try to load storage info from core.
			if (!SetStorageInfoFromCore())
			{
				AceMessageBox.Show("איחסון פגום", "לא ניתן לטעון פרטי איחסון");
				Close();
				return;
			}

			UserFieldInfo currEditField = null;
			// Every branch shows the storage; the branches differ in titles and in which field is
			// shown. EditFile shows the last field with its controls disabled, EditField finds the
			// field by full symbol and locks its symbol.
			switch (m_CurrAction)
			{
				case UserActionType.AddNewFile:
					m_CreateField.Text = "צור איחסון";
					Text = "איחסון חדש";

					SetStorageInfoToControls(m_StorageInfo);
					// Relies on m_FieldsInfo having at least one entry; an entry that is not a
					// UserFieldInfo gives null here.
					currEditField = m_FieldsInfo.Last() as UserFieldInfo;
					if (currEditField != null)
						SetFieldInfoToControls(currEditField, true);

					break;

				case UserActionType.EditFile:
					m_CreateField.Text = "ערוך איחסון";
					Text = "עריכת איחסון";

					SetStorageInfoToControls(m_StorageInfo);
					currEditField = m_FieldsInfo.Last() as UserFieldInfo;
					if (currEditField != null)
						SetFieldInfoToControls(currEditField, false);

					break;

				case UserActionType.AddNewEditableField:
					m_CreateField.Text = "הוסף שדה";
					Text = "הוספת שדה ניתן לעריכה";

					SetStorageInfoToControls(m_StorageInfo);
					currEditField = m_FieldsInfo.Last() as UserFieldInfo;
					if (currEditField != null)
						SetFieldInfoToControls(currEditField, true);

					break;

				case UserActionType.EditField:
					m_CreateField.Text = "ערוך שדה";
					Text = "עריכת פרטי שדה ניתן לעריכה";

					SetStorageInfoToControls(m_StorageInfo);
					currEditField = m_FieldsInfo.Find(x => x.FullSymbol == m_FieldToEditSymbol) as UserFieldInfo;
					if (currEditField != null)
					{
						SetFieldInfoToControls(currEditField, true);
						m_FieldSymbol.Enabled = false;
					}

					break;
			}

			// Covers an EditField symbol that matches no field and a last entry that is not a
			// UserFieldInfo.
			if (currEditField == null)
			{
				AceMessageBox.Show("איחסון פגום", "לא ניתן לטעון פרטי איחסון");
				Close();
			}

			// Init skin.
			OnSkinChanged();
		}

		private bool SetStorageInfoFromCore()
		{
			// The XElement is rendered to text and parsed again because StorageMetadata reads
			// XmlElement. With XmlResolver null, no external resources are fetched while loading.
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(m_Metadata.ToString());

			XmlElement element = doc.DocumentElement;

			m_StorageInfo = StorageMetadata.LoadInfoFromXml(element);
			if (m_StorageInfo == null)
				return false;

			// Fields are read from the first child of the root, next to the storage info read from
			// the root itself.
			m_FieldsInfo = StorageMetadata.LoadFieldsFromXml(m_StorageInfo, element.FirstChild as XmlElement);
			if (m_FieldsInfo == null)
				return false;

			return true;
		}

		private void SetStorageInfoToControls(UserFileInfo info)
		{
			// The shared option is hidden when the core is the internet one, and then it can
			// neither be checked nor enabled.
			m_SharedStoragelabel.Visible = m_SharedStorage.Visible = !AceBase.ApplicationOptions.IsInternetCore;

			m_StorageSymbol.Text = info.Symbol;
			m_LocalStorage.Checked = info.IsLocal;
			m_SharedStorage.Checked = m_SharedStorage.Visible && !info.IsLocal;
			m_AccountCheckBox.Checked = info.IsAccount;

			// An empty namespace marks the storage as a user namespace, on the info object itself;
			// SetNewStorageInfo later copies that flag into the new info.
			if (!String.IsNullOrEmpty(info.NameSpace))
				m_StorageNameSpace.Text = info.NameSpace;

			// No namespace - this is user file.
			else
				info.IsUserNS = true;

			// A user namespace is a group name the user may edit; otherwise the value is a sub
			// folder, shown read-only.
			if (info.IsUserNS)
			{
				m_StorageNSLabel.Text = "קבוצה";
				m_ToolTip.SetToolTip(m_StorageNSLabel, "שם הקבוצה שמאגדת את שדות האיחסון.");
				m_StorageNameSpace.ReadOnly = false;
			}
			else
			{
				m_StorageNSLabel.Text = "מחיצה";
				m_ToolTip.SetToolTip(m_StorageNSLabel, "תת מחיצה לשמירת קובץ האיחסון, תאגד את השדות תחת קבוצה בשם זה.");
				m_StorageNameSpace.ReadOnly = true;
			}

			// No editing if currently editing file.
			var enabled = m_CurrAction == UserActionType.AddNewFile;
			m_StorageSymbol.Enabled = m_LocalStorage.Enabled = m_AccountCheckBox.Enabled = m_StorageNameSpace.Enabled = enabled;
			m_SharedStorage.Enabled = enabled && m_SharedStorage.Visible;
		}

		private void SetFieldInfoToControls(UserFieldInfo efi, bool enable)
		{
			m_FieldSymbol.Text = efi.Symbol;
			// Set before the field controls are enabled or disabled, so the formatter shows the
			// field's format either way.
			FieldFormat = efi.Formatter.FormatString;
			m_FieldCaption.Text = efi.Name;
			m_FieldHeader.Text = efi.Header;

			m_FieldCaption.Enabled = m_FieldFormatter.Enabled = m_FieldHeader.Enabled = m_FieldSymbol.Enabled = enable;
		}

		#region Skin Management ...

		private void HandleCurrentSkinChanged(object sender, SkinEventArgs e)
		{
			OnSkinChanged();
		}

		/// <summary>
		/// Applies the current skin in groups: the form, the buttons, the field panel with its
		/// labels and editors, then the storage panel with its labels and editors. Called on load
		/// and on every skin change.
		/// </summary>
		private void OnSkinChanged()
		{
			// Set form skin
			var skinMngr = AceSkinManager.Instance;
			DrawStyle ds = skinMngr.CurrentSkin.GetDrawStyle(this);
			ApplyDrawStyle(this, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "Buttons");
			ApplyDrawStyle(m_CreateField, ds);
			ApplyDrawStyle(m_Cancel, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "FieldPanel");
			ApplyDrawStyle(m_FieldBox, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "FieldLabels");
			ApplyDrawStyle(m_FieldSymbolLabel, ds);
			ApplyDrawStyle(m_FieldCaptionLabel, ds);
			ApplyDrawStyle(m_FieldFormatterLabel, ds);
			ApplyDrawStyle(m_FieldHeaderLabel, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "FieldEditors");
			ApplyDrawStyle(m_FieldSymbol, ds);
			ApplyDrawStyle(m_FieldCaption, ds);
			ApplyDrawStyle(m_FieldFormatter, ds);
			ApplyDrawStyle(m_FieldHeader, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "StoragePanel");
			ApplyDrawStyle(m_StorageInfoGrp, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "StorageLabels");
			ApplyDrawStyle(m_StorageSymbolLabel, ds);
			ApplyDrawStyle(m_UserFileTypeLabel, ds);
			ApplyDrawStyle(m_SharedStoragelabel, ds);
			ApplyDrawStyle(m_LocalStoragelabel, ds);
			ApplyDrawStyle(m_StorageNSLabel, ds);
			ApplyDrawStyle(m_AccountCheckBox, ds);

			ds = skinMngr.CurrentSkin.GetDrawStyle(this, "StorageEditors");
			ApplyDrawStyle(m_StorageSymbol, ds);
			ApplyDrawStyle(m_UserFileType, ds);
			ApplyDrawStyle(m_LocalStorage, ds);
			ApplyDrawStyle(m_SharedStorage, ds);
			ApplyDrawStyle(m_IsLocalPanel, ds);
			ApplyDrawStyle(m_StorageNameSpace, ds);
		}

		private void ApplyDrawStyle(Control c, DrawStyle ds)
		{
			c.BackColor = ds.BackColor;
			c.ForeColor = ds.ForeColor;
			c.Font = ds.Font;
		}
		#endregion Skin Management ...

		/// <summary>
		/// Restores the layout captured in the constructor, whatever text box last set it.
		/// </summary>
		private void StorageForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			InputLanguage.CurrentInputLanguage = m_CurrentLanguage;
		}

		/// <summary>
		/// Each branch stops on invalid input without closing; DialogResult becomes OK only after
		/// SaveChanges succeeds.
		/// </summary>
		private void HandleCreateFieldClick(object sender, EventArgs e)
		{
			Field newField = null;

			switch (m_CurrAction)
			{
				// Add new file.
				case UserActionType.AddNewFile:

					// Set new file info.
					string res = SetNewStorageInfo();
					if (res != null)
					{
						AceMessageBox.Show("איחסון חדש", res);
						return;
					}

					// Set new file EditableField info.
					newField = CreateFieldInfo();
					if (newField == null)
						return;

					// Replaces the placeholder last entry that load showed; the cast is needed
					// because the list holds FieldInfo.
					m_FieldsInfo[m_FieldsInfo.Count - 1] = (UserFieldInfo) newField;

					break;

				// Edit file.
				case UserActionType.EditFile:
					
					// Set new file info.
					res = SetNewStorageInfo();
					if (res != null)
					{
						AceMessageBox.Show("עריכת איחסון", res);
						return;
					}

					break;

				// Add new editable field.
				case UserActionType.AddNewEditableField:

					newField = CreateFieldInfo();
					if (newField == null)
						return;

					m_FieldsInfo[m_FieldsInfo.Count - 1] = (UserFieldInfo) newField;
					break;

				// Edit existing editable field.
				case UserActionType.EditField:

					// The same full-symbol lookup that load used to show the field.
					int fieldToEditIndex = m_FieldsInfo.FindIndex(x => x.FullSymbol == m_FieldToEditSymbol);
					Trace.Assert(fieldToEditIndex != -1);

					newField = CreateFieldInfo();
					if (newField == null)
						return;

					m_FieldsInfo[fieldToEditIndex] = (UserFieldInfo) newField;
					break;
			}

			if (SaveChanges())
				DialogResult = DialogResult.OK;
		}

		private void HandleCancelClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// With this handler and the next, checking one radio button unchecks the other and
		/// unchecking one checks the other; they run only when Checked actually changes.
		/// </summary>
		private void HandleSharedStorageCheckedChanged(object sender, EventArgs e)
		{
			m_LocalStorage.Checked = !m_SharedStorage.Checked;
		}

		private void HandleLocalStorageCheckedChanged(object sender, EventArgs e)
		{
			m_SharedStorage.Checked = !m_LocalStorage.Checked;
		}

		/// <summary>
		/// Hooked to the caption's Validating event, so on leaving the caption box its text
		/// overwrites the grid header.
		/// </summary>
		private void HandleFieldCaptionChanged(object sender, CancelEventArgs e)
		{
			m_FieldHeader.Text = m_FieldCaption.Text;
		}

		private void HandleFieldSymbolValidating(object sender, CancelEventArgs e)
		{
			// Cancel is set first and cleared only when the symbol passes, which keeps focus in
			// the box on an illegal symbol.
			e.Cancel = true;

			// Illegal Symbol was entered.
			if (!IsLegalSymbol(m_FieldSymbol.Text.Trim()))
			{
				AceMessageBox.Show("שינוי סמל שדה", IllegalSymbolHebMessage);
				return;
			}

			e.Cancel = false;
		}

		private void HandleStorageSymbolValidating(object sender, CancelEventArgs e)
		{
			// Cancel stays true on an illegal symbol and also when the check throws, so focus
			// stays in the box either way.
			e.Cancel = true;

			try
			{
				// Illegal Symbol was entered.
				if (!IsLegalSymbol(m_StorageSymbol.Text.Trim()))
				{
					AceMessageBox.Show("שינוי סמל איחסון", IllegalSymbolHebMessage);
					return;
				}
				
				e.Cancel = false;
			}
			catch(Exception ex)
			{
				Logger.WriteException(ex);
				AceMessageBox.Show("שינוי סמל איחסון", ex.Message);
			}
		}

		#endregion Events handlers ....

		#region Language Environments ...

		// Change keyboard language.
		private void SetEnglish(object sender, EventArgs e)
		{
			// A layout that cannot be found or set is ignored and the current one stays.
			try
			{
				var enUs = new CultureInfo("en-US");
				InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(enUs);
			}
			catch
			{ }
		}

		// Change keyboard language.
		private void SetHebrew(object sender, EventArgs e)
		{
			try
			{
				var heIl = new CultureInfo("he-IL");
				InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(heIl);
			}
			catch
			{ }
		}
		#endregion Language Environments ...

		#region Metadata functions ...

		/// <summary>
		/// Serializes the storage and fields into a new document and sends its root to the core
		/// client under the current action. Returns false on a failed serialization, an error text
		/// from the client or any exception, after showing a message.
		/// </summary>
		private bool SaveChanges()
		{
			try
			{
				// Save metadata file.
				var doc = new XmlDocument();
				if (!StorageMetadata.SaveMetadataToXml(doc, m_StorageInfo, m_FieldsInfo, true))
				{
					Logger.WriteError("הוספת שדה נכשלה ");
					AceMessageBox.Show("הוספת שדה נכשלה ", "FIXME");
					return false;
				}

				string res = Lanralin.CoreClient.CoreClient.Instance.SetUserMetadata("storage", m_CurrAction, doc.DocumentElement.OuterXml);
				// The client reports success with a null or empty string; any other text is the
				// error shown.
				if (!String.IsNullOrEmpty(res))
				{
					Logger.WriteError(res);
					AceMessageBox.Show("הוספת שדה נכשלה ", res);
					return false;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex, "An error occured while trying to create new editable field.");
				AceMessageBox.Show("שגיאה ביצירת שדה נתין לעריכה", "אירעה שגיאה בניסיון ליצור שדה ניתן לעריכה חדש. אנא בדוק את תקינות הפרמטרים שהזנת.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null on success or an error text to show. On success m_StorageInfo is replaced,
		/// keeping the user-namespace flag of the previous info.
		/// </summary>
		private string SetNewStorageInfo()
		{
			// Storage symbol.
			var storageSymbol = m_StorageSymbol.Text.Trim();
			if (string.IsNullOrEmpty(storageSymbol))
				return "סמל איחסון לא יכול להיות ריק";

			// Local storage.
			var isLocal = m_LocalStorage.Checked;

			// Storage NameSpace.
			string storageNS = null; 
			// An empty namespace box becomes null, which is what IsValidNamspace then checks.
			if (!String.IsNullOrEmpty(m_StorageNameSpace.Text))
				storageNS = m_StorageNameSpace.Text;

			if (!Field.IsValidNamspace(storageNS))
				return "סמל קבוצה לא חוקי, לא יכול להכיל תווים בעברית";

			// Account storage?
			var isAccount = m_AccountCheckBox.Checked;

			// Storage file (extension not good, we want XML files only).
			var storageFile = "";

			m_StorageInfo = new UserFileInfo(
					m_StorageSymbol.Text.Trim()
				,	storageNS
				, m_StorageInfo.IsUserNS
				, null
				, isLocal
				, isAccount
				, UserFileType.XmlFile
				, null
				, storageFile
			);

			return null;
		}

		#endregion Metadata functions ...

		#region Help functions ...

		/// <summary>
		/// The field takes the namespace box as its namespace and "Storage" as its type. No
		/// reference is given, so the reference flag is false.
		/// </summary>
		private UserFieldInfo CreateFieldInfo()
		{
			string symbol = m_FieldSymbol.Text.Trim();
			XlsFieldReference fieldReference = null;

			return new UserFieldInfo(symbol, m_StorageNameSpace.Text.Trim(), m_FieldCaption.Text.Trim(), m_FieldHeader.Text.Trim(), "Storage", fieldReference != null, FieldFormat, fieldReference);
		}

		// No other symbol should be used, only english letters and some other chars.
		public static bool IsLegalSymbol(string symbol)
		{
			// Pattern: the first character is an English letter or '^', then any letters, digits
			// and the characters ! . _ $.
			return symbol == (rx)@"^[a-zA-Z^][A-Za-z!._\d$]*$";
		}

		/// <summary>
		/// Parses the key reference for a field column. Returns the parse error, or an error when
		/// another field on the same sheet (compared ignoring case) has a different key reference;
		/// null means it is accepted.
		/// </summary>
		private string GetRefernece(string fieldSymbol, string keyReference, string fieldCol, out XlsFieldReference efr)
		{
			// Try to parse KeyReference.
			string err = XlsFieldReference.TryParse(keyReference, fieldCol, out efr);
			if (err != null)
				return err;

			// Get sheet name.
			var sheet = efr.KeyRef.SheetName;

			// There are no editable fields in this storage.
			if (m_FieldsInfo == null || m_FieldsInfo.Count == 0)
				return null;

			// Check key referece for other fields.
			foreach (var xls in m_FieldsInfo.Cast<UserFieldInfo>())
			{
				// Ignore checking name of field being edited/added.
				if (xls.Symbol == fieldSymbol)
					continue;

				// Check everytime to validate that the same page uses the same key reference.
				XlsFieldReference fr = xls.Reference;
				if (fr != null && (string.Compare(sheet, fr.KeyRef.SheetName, true) == 0) && !efr.KeyRef.Equals(fr.KeyRef))
					return string.Format("לגליון {0} {1} {2}", efr.KeyRef.SheetName, "כבר מוגדר שדה, הסמוכין חייב להיות זהה:", fr.KeyRef);
			}

			return null;
		}
		#endregion Help functions ...

		#region Dispose ...

		//Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			// The skin manager is a shared instance, so without this unsubscribe its event would
			// keep calling into the disposed form.
			if (disposing)
				AceSkinManager.Instance.CurrentSkinChanged -= HandleCurrentSkinChanged;

			base.Dispose(disposing);
		}

		#endregion Dispose ...
	}
}
