/*
 * Defines and edits an Excel-backed storage and its fields in a dialog. SetProperties receives the
 * action and the metadata XML before the form loads. On load, the XML is parsed into m_StorageInfo
 * and m_FieldsInfo, which fill the controls. On the create button, the sheet, symbol column, start
 * row and account column are built into a key-reference string and checked against other fields on
 * the same sheet. That input becomes new storage or field info, written into m_FieldsInfo and sent
 * back to the core as XML. Some text boxes switch the keyboard input language on focus, and
 * closing restores the language saved at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Lanralin;
using Lanralin.Core;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Lanralin.CoreClient;


namespace Solvelin.Ace.UI
{

    /// <summary>
    /// Modal dialog whose outcome is reported through DialogResult; the edited metadata leaves the
    /// form only through SaveChanges.
    /// </summary>
    public class XlsStorageForm : MziDialog
    {
        /// <summary>
        /// Built once when the type initializes, as "text: list.", and shown by both symbol
        /// validators whenever IsLegalSymbol rejects the trimmed text.
        /// </summary>
        public static readonly string IllegalSymbolHebMessage = string.Format("{0}: {1}.", "סמל לא יכול להיות ריק להכיל אותיות בעברית ואת התווים הבאים", "'.', ',', ':', ' ', '/', '', '-'");

        /// <summary>
        /// Stays Add until SetProperties overrides it. It picks the branch in load and in the
        /// create click, and it is passed to the core in SaveChanges.
        /// </summary>
        private UserActionType m_CurrAction = UserActionType.Add;

        /// <summary>
        /// Set only when SetProperties receives a third non-null element; in EditField mode it is
        /// matched against FieldInfo.FullSymbol both when loading and when replacing the field.
        /// </summary>
        private string m_FieldToEditSymbol;

        /// <summary>
        /// The caller's XML. TryFixMetaData edits it in place before HandleStorageFormLoad parses
        /// it.
        /// </summary>
        private XElement m_Metadata;
        /// <summary>
        /// Loaded from the metadata on form load, then replaced by a new instance in
        /// SetNewStorageInfo for the Add and Edit actions.
        /// </summary>
        private UserFileInfo m_StorageInfo;
        /// <summary>
        /// In Add, Edit and AddField the last entry is the field shown, and in Add and AddField
        /// that entry is overwritten on save; the whole list is serialized by SaveChanges.
        /// </summary>
        private List<FieldInfo> m_FieldsInfo;
        /// <summary>
        /// The input language is process-wide, so SetEnglish and SetHebrew change it for the user;
        /// this captured value is put back when the form closes.
        /// </summary>
        private InputLanguage m_CurrentLanguage;

        #region designer fields

        private System.ComponentModel.IContainer components;
        private AceGroupBox m_FieldBox;
        private AceGroupBox m_StorageInfoGrp;
        private System.Windows.Forms.Label m_FieldFormatterLabel;
        private System.Windows.Forms.TextBox m_FieldHeader;
        private System.Windows.Forms.Label m_FieldHeaderLabel;
        private System.Windows.Forms.TextBox m_FieldCaption;
        private System.Windows.Forms.Label m_FieldCaptionLabel;
        private System.Windows.Forms.ComboBox m_FieldFormatter;
        private System.Windows.Forms.Label m_UserFileType;
        private System.Windows.Forms.Label m_UserFileTypeLabel;
        private System.Windows.Forms.Label m_SharedStoragelabel;
        private System.Windows.Forms.Label m_LocalStoragelabel;
        private AceGroupBox m_IsLocalPanel;
        private System.Windows.Forms.RadioButton m_LocalStorage;
        private System.Windows.Forms.RadioButton m_SharedStorage;
        private System.Windows.Forms.Button m_CreateField;
        private System.Windows.Forms.Button m_Cancel;
        private System.Windows.Forms.Label m_StorageSymbolLabel;
        private System.Windows.Forms.TextBox m_FieldSymbol;
        private System.Windows.Forms.Label m_FieldSymbolLabel;
        private System.Windows.Forms.CheckBox m_AccountCheckBox;
        private System.Windows.Forms.Label m_AccountLabel;
        private System.Windows.Forms.TextBox m_StorageNameSpace;
        private System.Windows.Forms.Label m_StorageNSLabel;
        private System.Windows.Forms.SaveFileDialog m_SaveFileDialog;
        private System.Windows.Forms.FolderBrowserDialog m_FolderBrowserDialog;
        private System.Windows.Forms.ToolTip m_ToolTip;
        private System.Windows.Forms.GroupBox m_GrpBoxXlsxRef;
        private System.Windows.Forms.Label m_FieldColLabel;
        private System.Windows.Forms.Label m_FieldKeyRefLable;
        private System.Windows.Forms.TextBox m_SheetName;
        private System.Windows.Forms.TextBox m_SymbolCol;
        private System.Windows.Forms.Button m_OpneDataFileBtn;
        private System.Windows.Forms.OpenFileDialog m_OpneDataFileDialog;
        private System.Windows.Forms.TextBox m_StorageSymbol;
        private System.Windows.Forms.Label m_OpneDataFileLabel;
        private System.Windows.Forms.TextBox m_OpneDataFileTextBox;
        private System.Windows.Forms.TextBox m_ValueCol;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_RowStart;
        private System.Windows.Forms.TextBox m_AccountCol;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;

        #endregion

        /// <summary>
        /// Symbol and namespace boxes switch to English on focus; caption, header and the symbol
        /// column switch to Hebrew. The current language is captured after the controls exist and
        /// before any focus handler can change it.
        /// </summary>
        public XlsStorageForm()
        {         
            InitializeComponent();
            m_StorageSymbol.Enter += new EventHandler(SetEnglish);
            m_FieldSymbol.Enter += new EventHandler(SetEnglish);
            m_StorageNameSpace.Enter += new EventHandler(SetEnglish);
            m_FieldCaption.Enter += new EventHandler(SetHebrew);
            m_FieldHeader.Enter += new EventHandler(SetHebrew);
            m_SymbolCol.Enter += new EventHandler(SetHebrew);
            m_CurrentLanguage = InputLanguage.CurrentInputLanguage;
            FormClosed += StorageForm_FormClosed;
        }

        #region private properties

        /// <summary>
        /// Maps between the combo box and a format string. With no item selected, the typed text is
        /// returned as is. A selected FormatItem yields its Format and any other item its
        /// ToString(), and the "טקסט" entry maps to an empty string; for example, selecting
        /// "dd/MM/yyyy" returns "dd/MM/yyyy". The setter goes the other way: empty shows "טקסט", a
        /// FormatItem with an equal Format shows its Caption, and anything else is shown verbatim.
        /// </summary>
        private string FieldFormat
        {
            get
            {
                if (m_FieldFormatter.SelectedIndex == -1)
                {
                    return m_FieldFormatter.Text; 
                }
                string format = "";
                FormatItem formatItem = m_FieldFormatter.SelectedItem as FormatItem;
                if (formatItem != null)
                {
                    format = formatItem.Format;
                }
                else
                {
                    format = m_FieldFormatter.SelectedItem.ToString();
                }
                if (format == "טקסט") format = String.Empty;
                return format;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    m_FieldFormatter.Text = "טקסט";
                    return;
                }
                
                FormatItem formatItem;
                foreach (var item in m_FieldFormatter.Items)
                {
                    formatItem = item as FormatItem;
                    if (formatItem != null && formatItem.Format == value)
                    {
                        m_FieldFormatter.Text = formatItem.Caption;
                        return; 
                    }
                    else if (formatItem == null && item.ToString() == value)
                    {
                        m_FieldFormatter.Text = value;
                        return; 
                    }
                }
                m_FieldFormatter.Text = value;
            }
        }

        #endregion

        #region public and overridden methods

        /// <summary>
        /// Must run before the form loads, because load reads m_Metadata and m_CurrAction. Expected
        /// layout: [0] the UserActionType, [1] the XElement metadata, and an optional [2] the full
        /// symbol of the field to edit. Null or fewer than two elements leaves every field
        /// unchanged.
        /// </summary>
        public override void SetProperties(params object[] props)
        {
            if (props == null || props.Length < 2)
                return;

            m_CurrAction = (UserActionType)props[0];
            m_Metadata = props[1] as XElement;
            if (props.Length > 2 && props[2] != null)
            {
                m_FieldToEditSymbol = props[2].ToString();
            }

            TryFixMetaData();
        }

        /// <summary>
        /// Acts only in Add mode. It sets the first DataFileKind attribute under a Metadata element
        /// to "Xls" when present. Every Field element missing FieldKeyRef gets "Sheet1:A1" and
        /// every one missing FieldColumn gets "B", while existing attributes are left alone.
        /// Returns true if any attribute was added; SetProperties ignores the result.
        /// </summary>
        private bool TryFixMetaData()
        {
            bool ret = false;
            if (m_CurrAction == UserActionType.Add )
            {
                var da = m_Metadata.Descendants("Metadata").Attributes("DataFileKind").FirstOrDefault();
                
                if (da != null) da.SetValue("Xls");
                //fix only fileds that doesn't have reference -fake for until client fixed
                var newFileds = m_Metadata.Descendants("Field");
                XAttribute fieldKefRef;
                XAttribute fieldColumn;

                foreach (var f in newFileds)
                {
                    fieldKefRef = f.Attributes("FieldKeyRef").FirstOrDefault();
                    if (fieldKefRef == null)
                    {
                        //1 key Ref
                        f.Add( new XAttribute("FieldKeyRef","Sheet1:A1"));
                        ret = true;
                    }
                    //2 Column
                    fieldColumn = f.Attributes("FieldColumn").FirstOrDefault();
                    if (fieldColumn == null)
                    {
                        f.Add(new XAttribute("FieldColumn", "B"));
                        ret = true;
                    }  
                }
            }
            return ret;
        }

    
        /// <summary>
        /// Returns nothing; callers learn the outcome from DialogResult, and the metadata is pushed
        /// to the core in SaveChanges.
        /// </summary>
        public override object[] GetProperties()
        {
            return null;
        }
              
        
        #endregion

        #region Event Handlers

        /// <summary>
        /// Fills the format list, parses the metadata and closes with a message if parsing fails.
        /// It then sets the button caption and title per action and loads the storage plus one
        /// field into the controls. Edit loads the field with its editors disabled, and EditField
        /// locks the symbol box. If no field was found, including for an action outside the four
        /// cases, the form shows an error and closes. The skin is applied last.
        /// </summary>
        private void HandleStorageFormLoad(object sender, EventArgs e)
        {
            AceSkinManager.Instance.CurrentSkinChanged += new SkinEventHandler(HandleCurrentSkinChanged);            

            //Open/Edit Action
            m_FieldFormatter.Items.Add("טקסט");
            // The combo order is fixed: the text entry, numeric formats, the date and time
            // patterns, then general formats; the FieldFormat setter searches this list in that
            // order.
            foreach (FormatItem available in FormatsManager.GetAvailableFormats(typeof(double)))
            {
                m_FieldFormatter.Items.Add(available);
            }
            m_FieldFormatter.Items.Add("dd/MM/yyyy");
            m_FieldFormatter.Items.Add("HH:mm:ss");
            foreach (FormatItem available in FormatsManager.GetAvailableFormats(null))
            {
                m_FieldFormatter.Items.Add(available);
            }

            // Must precede the switch, because every branch reads m_StorageInfo and m_FieldsInfo.
            if (!SetStorageInfoFromCore())
            {
                AceMessageBox.Show("איחסון פגום", "לא ניתן לטעון פרטי איחסון");
                Close();
                return;
            }

            UserFieldInfo efi = null;
            switch (m_CurrAction)
            {
                case UserActionType.Add:
                    m_CreateField.Text = "צור איחסון";
                    Text = "איחסון חדש";
                    SetStorageInfoToControls(m_StorageInfo);
                    // The field being created is expected as the last list entry, the same slot
                    // HandleCreateFieldClick later overwrites.
                    efi = m_FieldsInfo.Last() as UserFieldInfo;
                    if (efi != null)
                        SetFieldInfoToControls(efi, true);
                    break;
                case UserActionType.Edit:
                    m_CreateField.Text = "ערוך איחסון";
                    Text = "עריכת איחסון";
                    SetStorageInfoToControls(m_StorageInfo);
                    efi = m_FieldsInfo.Last() as UserFieldInfo;
                    if (efi != null)
                        SetFieldInfoToControls(efi, false);
                    break;
                case UserActionType.AddField:
                    m_CreateField.Text = "הוסף שדה";
                    Text = "הוספת שדה ניתן לעריכה";
                    SetStorageInfoToControls(m_StorageInfo);
                    efi = m_FieldsInfo.Last() as UserFieldInfo;
                    if (efi != null)
                        SetFieldInfoToControls(efi, true);
                    break;
                case UserActionType.EditField:
                    m_CreateField.Text = "ערוך שדה";
                    Text = "עריכת פרטי שדה ניתן לעריכה";
                    SetStorageInfoToControls(m_StorageInfo);
                    // The symbol box is disabled so the symbol cannot drift from
                    // m_FieldToEditSymbol, which HandleCreateFieldClick uses to find the index to
                    // replace.
                    efi = m_FieldsInfo.Find(x => x.FullSymbol == m_FieldToEditSymbol) as UserFieldInfo;
                    if (efi != null)
                    {
                        SetFieldInfoToControls(efi, true);
                        m_FieldSymbol.Enabled = false;
                    }
                    break;
            }          

            if (efi == null)
            {
                AceMessageBox.Show("איחסון פגום", "לא ניתן לטעון פרטי איחסון");
                Close();
            }

            OnSkinChanged();
        }

        /// <summary>
        /// The XElement is reparsed into an XmlDocument because StorageMetadata works on
        /// XmlElement. Storage info comes from the root and fields from the root's first child
        /// element. Returns false when either loader returns null, so the caller can abort loading.
        /// </summary>
        private bool SetStorageInfoFromCore()
        {
            var doc = new XmlDocument();
            doc.LoadXml(m_Metadata.ToString());
            XmlElement metadata = doc.DocumentElement;

            m_StorageInfo = StorageMetadata.LoadInfoFromXml(metadata);
            if (m_StorageInfo == null)
            {
                return false;
            }
            m_FieldsInfo = StorageMetadata.LoadFieldsFromXml(m_StorageInfo, metadata.FirstChild as XmlElement);
            if (m_FieldsInfo == null)
            {
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Shows storage-level settings. The shared option is hidden under internet core, and it is
        /// checked only when visible and the storage is not local, so neither radio may end up
        /// checked there. An empty namespace sets info.IsUserNS to true on the passed object. A
        /// user namespace shows an editable "group" label, and otherwise the box is read-only.
        /// Storage settings are editable only in Add mode.
        /// </summary>
        private void SetStorageInfoToControls(UserFileInfo info)
        {
            //Shared storage is hidden at internet core
            m_SharedStoragelabel.Visible = m_SharedStorage.Visible = !AceBase.ApplicationOptions.IsInternetCore;

            m_StorageSymbol.Text = info.Symbol;

            m_LocalStorage.Checked = info.IsLocal;
            // Each assignment fires the CheckedChanged handlers below, which set the other radio
            // to the opposite value.
            m_SharedStorage.Checked = m_SharedStorage.Visible && !info.IsLocal;

            m_AccountCheckBox.Checked = info.IsAccount;
            
            if (!string.IsNullOrEmpty(m_StorageInfo.DataFileName)) m_OpneDataFileTextBox.Text = m_StorageInfo.DataFileName;
            m_ToolTip.SetToolTip(m_OpneDataFileBtn, "בחירת קןבץ אקסל עם נותנים");
            
            if (! String.IsNullOrEmpty(info.NameSpace))
            {
                m_StorageNameSpace.Text = info.NameSpace;
            }
            else
            {
                info.IsUserNS = true;                
            }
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

            bool isAdd = m_CurrAction == UserActionType.Add;
            // In any mode other than Add, the data file, locality, account flag and namespace of
            // an existing storage stay fixed.
            m_LocalStorage.Enabled = m_AccountCheckBox.Enabled =  m_OpneDataFileBtn.Enabled = m_StorageNameSpace.Enabled = m_OpneDataFileTextBox.Enabled = isAdd;
            m_SharedStorage.Enabled = isAdd && m_SharedStorage.Visible;
            // The account column is usable only while the account flag is on, matching
            // m_AccountCheckBox_CheckedChanged.
            m_AccountCol.Enabled = isAdd && m_AccountCheckBox.Checked;
        }

        /// <summary>
        /// Fills the field controls from the field info and sets their enabled state.
        /// </summary>
        private void SetFieldInfoToControls(UserFieldInfo efi, bool enable)
        {
            m_FieldSymbol.Text = efi.Symbol;
            FieldFormat = efi.Formatter.FormatString;
            m_FieldCaption.Text = efi.Name;
            m_FieldHeader.Text = efi.Header;
            
            // A field without a reference leaves the reference boxes with whatever text they
            // already hold.
            if (efi.Reference != null)
            {
                m_ValueCol.Text = efi.Reference.FieldColumn;
                m_SheetName.Text = efi.Reference.KeyRef.SheetName;
                m_SymbolCol.Text = efi.Reference.KeyRef.ItemColumn;
                m_RowStart.Text = efi.Reference.KeyRef.FirstRow.ToString();
                m_AccountCol.Text = efi.Reference.KeyRef.ContextColumn;
            }
            // Only the symbol, caption, format, header and symbol column follow enable; the sheet,
            // value column and start row stay editable even when Edit loads the field disabled.
            m_FieldCaption.Enabled = m_FieldFormatter.Enabled = m_FieldHeader.Enabled = m_FieldSymbol.Enabled = m_SymbolCol.Enabled = enable;
        }

        private void HandleCurrentSkinChanged(object sender, SkinEventArgs e)
        {
            OnSkinChanged();
        }       

        /// <summary>
        /// Applies the form style first, then named style groups to the buttons, field panel, field
        /// labels, field editors, storage panel, storage labels and storage editors. A new control
        /// must be added to one of these lists to follow skin changes. Runs on load and on every
        /// CurrentSkinChanged event.
        /// </summary>
        private void OnSkinChanged()
        {
            DrawStyle dsColors = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            ApplyDrawStyle(this, dsColors);

            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "Buttons");
            ApplyDrawStyle(m_CreateField, ds);
            ApplyDrawStyle(m_Cancel, ds);
            ApplyDrawStyle(m_OpneDataFileBtn, ds);

            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "FieldPanel");
            ApplyDrawStyle(m_FieldBox, ds);
            
            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "FieldLabels");
            ApplyDrawStyle(m_FieldSymbolLabel, ds);
            ApplyDrawStyle(m_FieldCaptionLabel, ds);
            ApplyDrawStyle(m_FieldFormatterLabel, ds);
            ApplyDrawStyle(m_FieldHeaderLabel, ds);
            ApplyDrawStyle(m_FieldColLabel, ds);
            ApplyDrawStyle(m_FieldKeyRefLable, ds);
            ApplyDrawStyle(m_GrpBoxXlsxRef, ds);

            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "FieldEditors");
            ApplyDrawStyle(m_FieldSymbol, ds);
            ApplyDrawStyle(m_FieldCaption, ds);
            ApplyDrawStyle(m_FieldFormatter, ds);
            ApplyDrawStyle(m_FieldHeader, ds);
            ApplyDrawStyle(m_SheetName, ds);
            ApplyDrawStyle(m_SymbolCol, ds);
            ApplyDrawStyle(m_ValueCol, ds);
            ApplyDrawStyle(m_RowStart, ds);
            ApplyDrawStyle(m_AccountCol, ds);

            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "StoragePanel");
            ApplyDrawStyle(m_StorageInfoGrp, ds);

            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "StorageLabels");
            ApplyDrawStyle(m_StorageSymbolLabel, ds);
            ApplyDrawStyle(m_UserFileTypeLabel, ds);
            ApplyDrawStyle(m_SharedStoragelabel, ds);
            ApplyDrawStyle(m_LocalStoragelabel, ds);
            ApplyDrawStyle(m_StorageNSLabel, ds);
            ApplyDrawStyle(m_OpneDataFileLabel, ds);
            ApplyDrawStyle(m_AccountCheckBox, ds);

            ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "StorageEditors");
            ApplyDrawStyle(m_StorageSymbol, ds);
            ApplyDrawStyle(m_UserFileType, ds);
            ApplyDrawStyle(m_LocalStorage, ds);
            ApplyDrawStyle(m_SharedStorage, ds);
            ApplyDrawStyle(m_IsLocalPanel, ds);
            ApplyDrawStyle(m_StorageNameSpace, ds);
            ApplyDrawStyle(m_OpneDataFileTextBox, ds);
        }

        /// <summary>
        /// Copies only the back color, fore color and font; other visual properties keep their
        /// designer values.
        /// </summary>
        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;

            c.Font = ds.Font;
        }

        /// <summary>
        /// Undoes any switch made by SetEnglish or SetHebrew while the form was open.
        /// </summary>
        private void StorageForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            InputLanguage.CurrentInputLanguage = m_CurrentLanguage;
        }

        /// <summary>
        /// Works only in Add mode. Local storage starts in a userstorage folder under the user
        /// app-data path, falling back to AceFile's UserAppData when the core value is not rooted.
        /// A failure to create that folder is logged and the dialog still opens. Shared storage
        /// starts at the core's SharedStoragePath. Text already in the box is used as the file
        /// name, so InitialDirectory applies only when the box is empty.
        /// </summary>
        private void OpenDataFileBtnClick(object sender, EventArgs e)
        {
            if (m_CurrAction != UserActionType.Add) 
                    return;
            bool local = m_LocalStorage.Checked;
            var init = "";
            if (local)
            {
                init = CoreClient.Instance.GetCoreUserProperty("userappdatafolder");
                if (! Path.IsPathRooted(init))
                {
                    init = AceFile.Instance.UserAppData;   
                }
                init = Path.Combine(init, "userstorage");
                if (!Directory.Exists(init))
                {
                    try
                    {
                        Directory.CreateDirectory(init);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteException(ex, "Fail to create userstorage folder " + init);
                    }
                }
            }
            else
            {
                init = CoreClient.Instance.GetCoreProperty("SharedStoragePath");
            }
            if (!String.IsNullOrEmpty(m_OpneDataFileTextBox.Text.Trim()))
            {
                m_OpneDataFileDialog.FileName = m_OpneDataFileTextBox.Text;
            }
            else
            {
                m_OpneDataFileDialog.InitialDirectory = init;
            }
            m_OpneDataFileDialog.DefaultExt = "xlsx";
            // The dialog accepts only an existing .xlsx or .xlsm file.
            m_OpneDataFileDialog.CheckPathExists = m_OpneDataFileDialog.CheckFileExists = true;
	        m_OpneDataFileDialog.Filter = "Microsoft Excel (*.xlsx;*.xlsm)|*.xlsx;*.xlsm";
            DialogResult result = m_OpneDataFileDialog.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }
            var fileName = m_OpneDataFileDialog.FileName.Trim();
            // Setting the text fires m_OpneDataFileTextBox_TextChanged, which locks the
            // local/shared choice once a file is chosen.
            m_OpneDataFileTextBox.Text = fileName;
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }
            //If Symbol empty or link to user files -update it now 
            if (m_StorageInfo.Symbol.Equals(m_StorageSymbol.Text))
            {
                m_StorageSymbol.Text = Path.GetFileNameWithoutExtension(fileName);
            }
        }

        /// <summary>
        /// Locality can be changed only while no data file is set; clearing the box re-enables it,
        /// with the shared option only when visible.
        /// </summary>
        private void m_OpneDataFileTextBox_TextChanged(object sender, EventArgs e)
        {
            var noFile = String.IsNullOrEmpty(m_OpneDataFileTextBox.Text);
            m_LocalStorage.Enabled = noFile;
            m_SharedStorage.Enabled = noFile && m_SharedStorage.Visible;
        }

        /// <summary>
        /// The key reference is validated first for every action. Add rebuilds the storage and then
        /// the field, which replaces the last entry. Edit rebuilds only the storage. AddField
        /// replaces the last entry. EditField replaces the entry whose FullSymbol matches. Any
        /// error returns with the dialog still open; DialogResult becomes OK only after SaveChanges
        /// succeeds.
        /// </summary>
        private void HandleCreateFieldClick(object sender, EventArgs e)
        {
            if (!ValidateKeyRef())
            {
                return;
            }
            FieldInfo fi = null;
            switch (m_CurrAction)
            {
                case UserActionType.Add:                    
                    {
                        // Must run before CreateFieldInfo, which reads m_StorageInfo.IsAccount;
                        // the account-column check then uses the flag the user just set.
                        var errMessage = SetNewStorageInfo();
                        if (errMessage != null)
                        {
                            AceMessageBox.Show("איחסון חדש", errMessage);
                            return;
                        }
                        fi = CreateFieldInfo();
                        if (fi == null)
                        {                            
                            return;
                        }
                        m_FieldsInfo[m_FieldsInfo.Count - 1] = fi;
                    }
                    break;
                case UserActionType.Edit:
                    {
                        var errMessage = SetNewStorageInfo();
                        if (errMessage != null)
                        {
                            AceMessageBox.Show("עריכת איחסון", errMessage);
                            return;
                        }
                    }
                    break;
                case UserActionType.AddField:
                    {
                        fi = CreateFieldInfo();
                        if (fi == null)
                        {
                            return;
                        }
                        m_FieldsInfo[m_FieldsInfo.Count - 1] = fi;
                    }
                    break;
                case UserActionType.EditField:
                    {
                        // Found by the same FullSymbol match load used; the symbol box was
                        // disabled, so the match still holds.
                        int efi = m_FieldsInfo.FindIndex(x => x.FullSymbol == m_FieldToEditSymbol);
                        Trace.Assert(efi != -1);
                        fi = CreateFieldInfo();
                        if (fi == null)
                        {
                            return;
                        }
                        m_FieldsInfo[efi] = fi;
                    }
                    break;
            }

            //Xml of metadata - changes field, or entire metadat
            if (SaveChanges())
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void HandleCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The two radios are kept as opposites. The nested CheckedChanged writes a value the other
        /// radio already has, so the chain stops after one round.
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
        /// Wired to the caption's Validating event, so leaving the caption box overwrites the
        /// header with the caption text, replacing any header typed earlier.
        /// </summary>
        private void HandleFieldCaptionChanged(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_FieldHeader.Text = m_FieldCaption.Text;
        }

        private void HandleFieldSymbolValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel starts true so the early return keeps focus in the box; only a legal trimmed
            // symbol clears it.
            e.Cancel = true;
            if (!IsLegalSymbol(m_FieldSymbol.Text.Trim()))
            {
                AceMessageBox.Show("שינוי סמל שדה", IllegalSymbolHebMessage);
                return;
            }
            e.Cancel = false;
        }

        private void HandleStorageSymbolValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same pattern as the field symbol: focus stays unless the check passes, and an
            // exception from the check is logged and shown instead of escaping the event.
            e.Cancel = true;
            try
            {
                if (!IsLegalSymbol(m_StorageSymbol.Text.Trim()))
                {
                    AceMessageBox.Show("שינוי סמל איחסון", IllegalSymbolHebMessage);
                }
                else
                {
                    e.Cancel = false;	
                }
            }
            catch (Exception exc)
            {
                Logger.WriteException(exc);
                AceMessageBox.Show("שינוי סמל איחסון", exc.Message);
            }
        }

        /// <summary>
        /// Safey warpper since JUST UI
        /// </summary>
        void m_FieldRef_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty value passes. Otherwise it must be one or two letters in either case: "B"
            // and "aa" pass, while "B1" and "AAA" show the message and keep focus.
            string txt = m_ValueCol.Text;
            if (String.IsNullOrEmpty(txt))
                return;
            if (! Regex.IsMatch(txt, "^[a-zA-Z]{1,2}$"))
            {
                AceMessageBox.Show("שגיאה בהגדרת שדה ", "הערך חייב להיות עמודה באקסל, לדוגמא A");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Parses the key reference with the fixed value column "A", so only the key reference and
        /// its agreement with other fields on the same sheet are tested here; the real value column
        /// is checked later in CreateFieldInfo.
        /// </summary>
        private bool ValidateKeyRef()
        {
            var keyRef = GetKeyRefString();
            if (String.IsNullOrEmpty(keyRef))
            {
                return false;
            }
            XlsFieldReference efr;
            var tpmErrMsg = GetRefernece(m_FieldSymbol.Text, keyRef, "A", out efr);
            if (tpmErrMsg != null)
            {
                AceMessageBox.Show("סימוכין שגוי", tpmErrMsg);
                return false;
            }
            Trace.Assert(efr != null);
            return true;
        }

        /// <summary>
        /// Set proper to key reference member
        /// </summary>
        private string GetKeyRefString()
        {
            var symbolCol = m_SymbolCol.Text;
            //backward compitible - alow user only input A1
            if (symbolCol != (rx)(rx_i)"^[a-z]+$")
            {
                symbolCol += " "; //Fix case just colum on tt by adding plc
            }
            // For sheet Sheet1, column text C, start row 2 and account column D, the result is
            // "Sheet1:C2.D", with a space after C when the check above appends one; the ".D" part
            // is added only when an account column is entered.
            var keyReference = String.Format("{0}:{1}{2}", m_SheetName.Text, symbolCol, m_RowStart.Text);
            if (! String.IsNullOrEmpty(m_AccountCol.Text))
            {
                keyReference += "." + m_AccountCol.Text;
            }
            return keyReference;
        }

        /// <summary>
        /// Any exception while resolving or setting the layout is swallowed, so a focus change
        /// never fails.
        /// </summary>
        private void SetEnglish(object sender, EventArgs e)
        {
            try
            {
                var ci = new System.Globalization.CultureInfo("en-US");
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(ci);
            }
            catch { }
        }

        /// <summary>
        /// Same as SetEnglish, for Hebrew; failures are ignored.
        /// </summary>
        private void SetHebrew(object sender, EventArgs e)
        {
            try
            {
                var ci = new System.Globalization.CultureInfo("he-IL");
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(ci);
            }
            catch { }
        }
        
        /// <summary>
        /// Sends the storage metadata to the core.
        /// </summary>
        private bool SaveChanges()
        {
            // Serializes m_StorageInfo and every entry of m_FieldsInfo into a new document and
            // sends the root's outer XML with the "storage" kind and the current action. A
            // non-empty string from the core is treated as failure. Each failure and any exception
            // is logged and shown, and returns false, so the dialog stays open.
            try
            {
                var doc = new System.Xml.XmlDocument();
                if (!StorageMetadata.SaveMetadataToXml(doc, m_StorageInfo, m_FieldsInfo, true))
                {
                    Logger.WriteError("הוספת שדה נכשלה ");
                    AceMessageBox.Show("הוספת שדה נכשלה ", "FIXME");
                    return false;
                }
                
                //Send To core - we just build XML
                var err = CoreClient.Instance.SetUserMetadata("storage", m_CurrAction, doc.DocumentElement.OuterXml);
                if (!String.IsNullOrEmpty(err))
                {
                    Logger.WriteError(err);
                    AceMessageBox.Show("הוספת שדה נכשלה ", err);
                    return false;
                }
            }
            catch (Exception exc)
            {
                Logger.WriteException(exc, "An error occured while trying to create new editable field.");
                AceMessageBox.Show("שגיאה ביצירת שדה נתין לעריכה", "אירעה שגיאה בניסיון ליצור שדה ניתן לעריכה חדש. אנא בדוק את תקינות הפרמטרים שהזנת.");
                return false;
            }
                    
            return true;
        }

        /// <summary>
        /// Returns null on success or a message to show. It requires a non-empty trimmed symbol, a
        /// namespace accepted by Field.IsValidNamspace (null when the box is empty) and a non-empty
        /// sheet name. Only then is m_StorageInfo replaced, keeping IsUserNS from the previous
        /// instance and fixing the type to Xls. An empty data file path is accepted.
        /// </summary>
        private string SetNewStorageInfo()
        { 
            string sym = m_StorageSymbol.Text.Trim();
            if (String.IsNullOrEmpty(sym))
            {
                return "סמל איחסון לא יכול להיות ריק";
            }
            bool local = m_LocalStorage.Checked;
            string nameSpace = null;
            if (!String.IsNullOrEmpty(m_StorageNameSpace.Text))
            {
                nameSpace = m_StorageNameSpace.Text;                
            }
            
            if (! Field.IsValidNamspace(nameSpace)) 
            {
                return "סמל קבוצה לא חוקי, לא יכול להכיל תווים בעברית";
            }
            bool isAccount = m_AccountCheckBox.Checked;
            string dataFile = m_OpneDataFileTextBox.Text.Trim();
            var sheetName = m_SheetName.Text.Trim();
            if (String.IsNullOrEmpty(sheetName))
            {
                return "'חייב להזין 'תא קוד נייר באקסל";
            }
            //6 other default , 7 elipsed 8 - metadata is att with inner params
            m_StorageInfo = new UserFileInfo(m_StorageSymbol.Text.Trim(), nameSpace, m_StorageInfo.IsUserNS, null, local, isAccount, UserFileType.Xls, null, dataFile);
            return null;
        }

        /// <summary>
        /// Parses the key reference together with the value column text. When the storage is an
        /// account storage and the parsed key reference has no context column, an error is raised
        /// instead. Errors are shown and null returned, so the caller keeps the dialog open. The
        /// new field takes its namespace from the storage namespace box and its format from
        /// FieldFormat.
        /// </summary>
        private UserFieldInfo CreateFieldInfo()
        { 
            var symbol = m_FieldSymbol.Text.Trim();
            XlsFieldReference efr = null;
            var errTmp = GetRefernece(symbol, GetKeyRefString(), m_ValueCol.Text, out efr);
            if (errTmp == null && m_StorageInfo != null && m_StorageInfo.IsAccount && efr.KeyRef.ContextColumn == null)
            {
                errTmp = String.Format("לא הוגדר עמודת חשבון ב תא נ'ע");
            }
            if ( errTmp != null)
            {
                AceMessageBox.Show("סימוכין שגוי", errTmp);
                return null;
            }
            return new UserFieldInfo(symbol, m_StorageNameSpace.Text.Trim(), m_FieldCaption.Text.Trim(), m_FieldHeader.Text.Trim(), "Storage", efr != null, FieldFormat, efr);
        }

        /// <summary>
        /// Both symbol validators call this with trimmed text; a false result shows
        /// IllegalSymbolHebMessage.
        /// </summary>
        public static bool IsLegalSymbol(string symbol)
        {
            return symbol == (rx)"^[a-zA-Z^][A-Za-z!._\\d$]*$";
        }

        private string GetRefernece(string fieldSymbol, string keyReference, string  fieldCol, out XlsFieldReference efr)
        { 
            // TryParse returns null on success with efr set; any other value is its error text,
            // passed up unchanged.
            string retStr = XlsFieldReference.TryParse(keyReference, fieldCol, out efr);
            if ( retStr != null)
            {
                return retStr;
            }

            //limit case none sheensitive A1 -VS - a1
            string sheet = efr.KeyRef.SheetName;

            //validate sheet and key Ref are compatit with ececution around all the file
            if (m_FieldsInfo == null || m_FieldsInfo.Count == 0)
            {
                return null; 
            }
            XlsFieldReference efr2;//Compare with them vs - case A B 
            // All fields that read the same sheet must share one key reference. Sheet names are
            // compared ignoring case, so "Sheet1" and "sheet1" count as the same sheet. The field
            // being edited is skipped by symbol, and a new field's placeholder, which has no
            // symbol yet, is skipped too, so it is never compared with its own old reference.
            foreach (UserFieldInfo fi in m_FieldsInfo)
            {
                if (fi.Symbol != fieldSymbol && !String.IsNullOrEmpty(fi.Symbol))
                {
                    efr2 = fi.Reference;
                    // Example: another field reads "Sheet1" with key reference Sheet1:A2, and the
                    // new one is sheet1:A3. The sheets match ignoring case, and the key references
                    // differ, so the new reference is rejected.
                    if (efr2 != null && String.Compare(sheet, efr2.KeyRef.SheetName, true) == 0 && (! efr.KeyRef.Equals(efr2.KeyRef)))
                    {
                        // The message includes the key reference already in use on that sheet, so
                        // the user can enter the same one.
                        return String.Format("לגליון {0} {1} {2}", efr.KeyRef.SheetName, "כבר מוגדר שדה, הסמוכין חייב להיות זהה:", efr2.KeyRef);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The checkbox itself is enabled only in Add mode, so the account column can be toggled
        /// only while creating a storage.
        /// </summary>
        private void m_AccountCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_AccountCol.Enabled = m_AccountCheckBox.Checked;
        }    
        #endregion

        #region Designer

        /// <summary>
        /// The skin manager's event holds a reference to this form, so the handler is removed on
        /// dispose. A new delegate with the same target and method removes the one added in load.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                AceSkinManager.Instance.CurrentSkinChanged -= new SkinEventHandler(HandleCurrentSkinChanged);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events. Load runs HandleStorageFormLoad, and the symbol
        /// and value-column boxes validate on leave. The storage symbol box starts disabled and the
        /// account column starts disabled until the account flag is set. m_Cancel is both a
        /// Cancel-result button and the form's CancelButton, so Esc closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_CreateField = new System.Windows.Forms.Button();
            this.m_Cancel = new System.Windows.Forms.Button();
            this.m_SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.m_FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_OpneDataFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.m_StorageInfoGrp = new AceGroupBox();
            this.m_OpneDataFileLabel = new System.Windows.Forms.Label();
            this.m_OpneDataFileTextBox = new System.Windows.Forms.TextBox();
            this.m_StorageNameSpace = new System.Windows.Forms.TextBox();
            this.m_StorageNSLabel = new System.Windows.Forms.Label();
            this.m_AccountLabel = new System.Windows.Forms.Label();
            this.m_AccountCheckBox = new System.Windows.Forms.CheckBox();
            this.m_StorageSymbolLabel = new System.Windows.Forms.Label();
            this.m_IsLocalPanel = new AceGroupBox();
            this.m_SharedStoragelabel = new System.Windows.Forms.Label();
            this.m_LocalStoragelabel = new System.Windows.Forms.Label();
            this.m_LocalStorage = new System.Windows.Forms.RadioButton();
            this.m_SharedStorage = new System.Windows.Forms.RadioButton();
            this.m_UserFileType = new System.Windows.Forms.Label();
            this.m_UserFileTypeLabel = new System.Windows.Forms.Label();
            this.m_OpneDataFileBtn = new System.Windows.Forms.Button();
            this.m_StorageSymbol = new System.Windows.Forms.TextBox();
            this.m_FieldBox = new AceGroupBox();
            this.m_GrpBoxXlsxRef = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_AccountCol = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_ValueCol = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_RowStart = new System.Windows.Forms.TextBox();
            this.m_FieldColLabel = new System.Windows.Forms.Label();
            this.m_FieldKeyRefLable = new System.Windows.Forms.Label();
            this.m_SheetName = new System.Windows.Forms.TextBox();
            this.m_SymbolCol = new System.Windows.Forms.TextBox();
            this.m_FieldSymbol = new System.Windows.Forms.TextBox();
            this.m_FieldSymbolLabel = new System.Windows.Forms.Label();
            this.m_FieldFormatter = new System.Windows.Forms.ComboBox();
            this.m_FieldFormatterLabel = new System.Windows.Forms.Label();
            this.m_FieldHeader = new System.Windows.Forms.TextBox();
            this.m_FieldHeaderLabel = new System.Windows.Forms.Label();
            this.m_FieldCaption = new System.Windows.Forms.TextBox();
            this.m_FieldCaptionLabel = new System.Windows.Forms.Label();
            this.m_StorageInfoGrp.SuspendLayout();
            this.m_IsLocalPanel.SuspendLayout();
            this.m_FieldBox.SuspendLayout();
            this.m_GrpBoxXlsxRef.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_CreateField
            // 
            this.m_CreateField.Location = new System.Drawing.Point(322, 342);
            this.m_CreateField.Name = "m_CreateField";
            this.m_CreateField.Size = new System.Drawing.Size(135, 23);
            this.m_CreateField.TabIndex = 0;
            this.m_CreateField.Text = "צור שדה";
            this.m_CreateField.UseVisualStyleBackColor = true;
            this.m_CreateField.Click += new System.EventHandler(this.HandleCreateFieldClick);
            // 
            // m_Cancel
            // 
            this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel.Location = new System.Drawing.Point(6, 342);
            this.m_Cancel.Name = "m_Cancel";
            this.m_Cancel.Size = new System.Drawing.Size(75, 23);
            this.m_Cancel.TabIndex = 1;
            this.m_Cancel.Text = "בטל";
            this.m_Cancel.UseVisualStyleBackColor = true;
            this.m_Cancel.Click += new System.EventHandler(this.HandleCancelClick);
            // 
            // m_StorageInfoGrp
            // 
            this.m_StorageInfoGrp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_StorageInfoGrp.Controls.Add(this.m_OpneDataFileLabel);
            this.m_StorageInfoGrp.Controls.Add(this.m_OpneDataFileTextBox);
            this.m_StorageInfoGrp.Controls.Add(this.m_StorageNameSpace);
            this.m_StorageInfoGrp.Controls.Add(this.m_StorageNSLabel);
            this.m_StorageInfoGrp.Controls.Add(this.m_AccountLabel);
            this.m_StorageInfoGrp.Controls.Add(this.m_AccountCheckBox);
            this.m_StorageInfoGrp.Controls.Add(this.m_StorageSymbolLabel);
            this.m_StorageInfoGrp.Controls.Add(this.m_IsLocalPanel);
            this.m_StorageInfoGrp.Controls.Add(this.m_UserFileType);
            this.m_StorageInfoGrp.Controls.Add(this.m_UserFileTypeLabel);
            this.m_StorageInfoGrp.Controls.Add(this.m_OpneDataFileBtn);
            this.m_StorageInfoGrp.Controls.Add(this.m_StorageSymbol);
            this.m_StorageInfoGrp.Location = new System.Drawing.Point(6, 7);
            this.m_StorageInfoGrp.Name = "m_StorageInfoGrp";
            this.m_StorageInfoGrp.Size = new System.Drawing.Size(451, 130);
            this.m_StorageInfoGrp.TabIndex = 3;
            this.m_StorageInfoGrp.Text = null;
            // 
            // m_OpneDataFileLabel
            // 
            this.m_OpneDataFileLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_OpneDataFileLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_OpneDataFileLabel.Location = new System.Drawing.Point(331, 100);
            this.m_OpneDataFileLabel.Name = "m_OpneDataFileLabel";
            this.m_OpneDataFileLabel.Size = new System.Drawing.Size(102, 14);
            this.m_OpneDataFileLabel.TabIndex = 26;
            this.m_OpneDataFileLabel.Text = "קובץ נתונים";
            // 
            // m_OpneDataFileTextBox
            // 
            this.m_OpneDataFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_OpneDataFileTextBox.Location = new System.Drawing.Point(14, 97);
            this.m_OpneDataFileTextBox.Name = "m_OpneDataFileTextBox";
            this.m_OpneDataFileTextBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_OpneDataFileTextBox.Size = new System.Drawing.Size(282, 20);
            this.m_OpneDataFileTextBox.TabIndex = 25;
            this.m_OpneDataFileTextBox.TextChanged += new System.EventHandler(this.m_OpneDataFileTextBox_TextChanged);
            // 
            // m_StorageNameSpace
            // 
            this.m_StorageNameSpace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_StorageNameSpace.Location = new System.Drawing.Point(14, 67);
            this.m_StorageNameSpace.Name = "m_StorageNameSpace";
            this.m_StorageNameSpace.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_StorageNameSpace.Size = new System.Drawing.Size(127, 20);
            this.m_StorageNameSpace.TabIndex = 19;
            // 
            // m_StorageNSLabel
            // 
            this.m_StorageNSLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_StorageNSLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_StorageNSLabel.Location = new System.Drawing.Point(147, 69);
            this.m_StorageNSLabel.Name = "m_StorageNSLabel";
            this.m_StorageNSLabel.Size = new System.Drawing.Size(40, 15);
            this.m_StorageNSLabel.TabIndex = 20;
            this.m_StorageNSLabel.Text = "קבוצה";
            this.m_StorageNSLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_AccountLabel
            // 
            this.m_AccountLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_AccountLabel.Location = new System.Drawing.Point(14, 36);
            this.m_AccountLabel.Name = "m_AccountLabel";
            this.m_AccountLabel.Size = new System.Drawing.Size(111, 13);
            this.m_AccountLabel.TabIndex = 18;
            this.m_AccountLabel.Text = "שדות תלויי חשבון";
            this.m_AccountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_AccountCheckBox
            // 
            this.m_AccountCheckBox.Location = new System.Drawing.Point(126, 36);
            this.m_AccountCheckBox.Name = "m_AccountCheckBox";
            this.m_AccountCheckBox.Size = new System.Drawing.Size(15, 14);
            this.m_AccountCheckBox.TabIndex = 17;
            this.m_AccountCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_AccountCheckBox.UseVisualStyleBackColor = true;
            this.m_AccountCheckBox.CheckedChanged += new System.EventHandler(this.m_AccountCheckBox_CheckedChanged);
            // 
            // m_StorageSymbolLabel
            // 
            this.m_StorageSymbolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_StorageSymbolLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_StorageSymbolLabel.Location = new System.Drawing.Point(331, 70);
            this.m_StorageSymbolLabel.Name = "m_StorageSymbolLabel";
            this.m_StorageSymbolLabel.Size = new System.Drawing.Size(102, 18);
            this.m_StorageSymbolLabel.TabIndex = 11;
            this.m_StorageSymbolLabel.Text = "שם קובץ";
            // 
            // m_IsLocalPanel
            // 
            this.m_IsLocalPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_IsLocalPanel.Controls.Add(this.m_SharedStoragelabel);
            this.m_IsLocalPanel.Controls.Add(this.m_LocalStoragelabel);
            this.m_IsLocalPanel.Controls.Add(this.m_LocalStorage);
            this.m_IsLocalPanel.Controls.Add(this.m_SharedStorage);
            this.m_IsLocalPanel.Location = new System.Drawing.Point(202, 10);
            this.m_IsLocalPanel.Name = "m_IsLocalPanel";
            this.m_IsLocalPanel.Size = new System.Drawing.Size(123, 47);
            this.m_IsLocalPanel.TabIndex = 1;
            this.m_IsLocalPanel.Text = null;
            // 
            // m_SharedStoragelabel
            // 
            this.m_SharedStoragelabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_SharedStoragelabel.Location = new System.Drawing.Point(16, 25);
            this.m_SharedStoragelabel.Name = "m_SharedStoragelabel";
            this.m_SharedStoragelabel.Size = new System.Drawing.Size(70, 13);
            this.m_SharedStoragelabel.TabIndex = 4;
            this.m_SharedStoragelabel.Text = "משותף";
            this.m_SharedStoragelabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_LocalStoragelabel
            // 
            this.m_LocalStoragelabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_LocalStoragelabel.Location = new System.Drawing.Point(16, 7);
            this.m_LocalStoragelabel.Name = "m_LocalStoragelabel";
            this.m_LocalStoragelabel.Size = new System.Drawing.Size(70, 13);
            this.m_LocalStoragelabel.TabIndex = 2;
            this.m_LocalStoragelabel.Text = "מקומי";
            this.m_LocalStoragelabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_LocalStorage
            // 
            this.m_LocalStorage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_LocalStorage.Location = new System.Drawing.Point(92, 7);
            this.m_LocalStorage.Name = "m_LocalStorage";
            this.m_LocalStorage.Size = new System.Drawing.Size(14, 13);
            this.m_LocalStorage.TabIndex = 0;
            this.m_LocalStorage.TabStop = true;
            this.m_LocalStorage.UseVisualStyleBackColor = false;
            this.m_LocalStorage.CheckedChanged += new System.EventHandler(this.HandleLocalStorageCheckedChanged);
            // 
            // m_SharedStorage
            // 
            this.m_SharedStorage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_SharedStorage.Location = new System.Drawing.Point(92, 23);
            this.m_SharedStorage.Name = "m_SharedStorage";
            this.m_SharedStorage.Size = new System.Drawing.Size(14, 16);
            this.m_SharedStorage.TabIndex = 1;
            this.m_SharedStorage.TabStop = true;
            this.m_SharedStorage.UseVisualStyleBackColor = false;
            this.m_SharedStorage.CheckedChanged += new System.EventHandler(this.HandleSharedStorageCheckedChanged);
            // 
            // m_UserFileType
            // 
            this.m_UserFileType.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.m_UserFileType.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_UserFileType.Location = new System.Drawing.Point(14, 10);
            this.m_UserFileType.Name = "m_UserFileType";
            this.m_UserFileType.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_UserFileType.Size = new System.Drawing.Size(111, 21);
            this.m_UserFileType.TabIndex = 0;
            this.m_UserFileType.Text = "מסמך אקסל XLSX";
            this.m_UserFileType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_UserFileTypeLabel
            // 
            this.m_UserFileTypeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_UserFileTypeLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_UserFileTypeLabel.Location = new System.Drawing.Point(331, 13);
            this.m_UserFileTypeLabel.Name = "m_UserFileTypeLabel";
            this.m_UserFileTypeLabel.Size = new System.Drawing.Size(102, 18);
            this.m_UserFileTypeLabel.TabIndex = 8;
            this.m_UserFileTypeLabel.Text = "סוג איחסון";
            // 
            // m_OpneDataFileBtn
            // 
            this.m_OpneDataFileBtn.Location = new System.Drawing.Point(299, 96);
            this.m_OpneDataFileBtn.Name = "m_OpneDataFileBtn";
            this.m_OpneDataFileBtn.Size = new System.Drawing.Size(26, 22);
            this.m_OpneDataFileBtn.TabIndex = 24;
            this.m_OpneDataFileBtn.Text = "...";
            this.m_OpneDataFileBtn.UseVisualStyleBackColor = true;
            this.m_OpneDataFileBtn.Click += new System.EventHandler(this.OpenDataFileBtnClick);
            // 
            // m_StorageSymbol
            // 
            this.m_StorageSymbol.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_StorageSymbol.Enabled = false;
            this.m_StorageSymbol.Location = new System.Drawing.Point(202, 67);
            this.m_StorageSymbol.Name = "m_StorageSymbol";
            this.m_StorageSymbol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_StorageSymbol.Size = new System.Drawing.Size(122, 20);
            this.m_StorageSymbol.TabIndex = 2;
            this.m_StorageSymbol.Validating += new System.ComponentModel.CancelEventHandler(this.HandleStorageSymbolValidating);
            // 
            // m_FieldBox
            // 
            this.m_FieldBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_FieldBox.Controls.Add(this.m_GrpBoxXlsxRef);
            this.m_FieldBox.Controls.Add(this.m_FieldSymbol);
            this.m_FieldBox.Controls.Add(this.m_FieldSymbolLabel);
            this.m_FieldBox.Controls.Add(this.m_FieldFormatter);
            this.m_FieldBox.Controls.Add(this.m_FieldFormatterLabel);
            this.m_FieldBox.Controls.Add(this.m_FieldHeader);
            this.m_FieldBox.Controls.Add(this.m_FieldHeaderLabel);
            this.m_FieldBox.Controls.Add(this.m_FieldCaption);
            this.m_FieldBox.Controls.Add(this.m_FieldCaptionLabel);
            this.m_FieldBox.Location = new System.Drawing.Point(6, 145);
            this.m_FieldBox.Name = "m_FieldBox";
            this.m_FieldBox.Size = new System.Drawing.Size(451, 191);
            this.m_FieldBox.TabIndex = 2;
            this.m_FieldBox.Text = null;
            // 
            // m_GrpBoxXlsxRef
            // 
            this.m_GrpBoxXlsxRef.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_GrpBoxXlsxRef.Controls.Add(this.label4);
            this.m_GrpBoxXlsxRef.Controls.Add(this.label3);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_AccountCol);
            this.m_GrpBoxXlsxRef.Controls.Add(this.label2);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_ValueCol);
            this.m_GrpBoxXlsxRef.Controls.Add(this.label1);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_RowStart);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_FieldColLabel);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_FieldKeyRefLable);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_SheetName);
            this.m_GrpBoxXlsxRef.Controls.Add(this.m_SymbolCol);
            this.m_GrpBoxXlsxRef.Location = new System.Drawing.Point(7, 114);
            this.m_GrpBoxXlsxRef.Name = "m_GrpBoxXlsxRef";
            this.m_GrpBoxXlsxRef.Size = new System.Drawing.Size(435, 70);
            this.m_GrpBoxXlsxRef.TabIndex = 27;
            this.m_GrpBoxXlsxRef.TabStop = false;
            this.m_GrpBoxXlsxRef.Text = "xlsx";
            // 
            // label4
            // 
            this.label4.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label4.Location = new System.Drawing.Point(324, 40);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(102, 18);
            this.label4.TabIndex = 38;
            this.label4.Text = "עמודות";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Location = new System.Drawing.Point(50, 40);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 18);
            this.label3.TabIndex = 37;
            this.label3.Text = "חשבון";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_AccountCol
            // 
            this.m_AccountCol.Enabled = false;
            this.m_AccountCol.Location = new System.Drawing.Point(7, 40);
            this.m_AccountCol.Name = "m_AccountCol";
            this.m_AccountCol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_AccountCol.Size = new System.Drawing.Size(40, 20);
            this.m_AccountCol.TabIndex = 36;
            // 
            // label2
            // 
            this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Location = new System.Drawing.Point(176, 40);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 18);
            this.label2.TabIndex = 35;
            this.label2.Text = "ערכים";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_ValueCol
            // 
            this.m_ValueCol.Location = new System.Drawing.Point(133, 40);
            this.m_ValueCol.Name = "m_ValueCol";
            this.m_ValueCol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_ValueCol.Size = new System.Drawing.Size(40, 20);
            this.m_ValueCol.TabIndex = 34;
            this.m_ValueCol.Validating += new System.ComponentModel.CancelEventHandler(this.m_FieldRef_Validating);
            // 
            // label1
            // 
            this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Location = new System.Drawing.Point(50, 14);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 18);
            this.label1.TabIndex = 33;
            this.label1.Text = "שורת התחלה";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_RowStart
            // 
            this.m_RowStart.Location = new System.Drawing.Point(7, 14);
            this.m_RowStart.Name = "m_RowStart";
            this.m_RowStart.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_RowStart.Size = new System.Drawing.Size(40, 20);
            this.m_RowStart.TabIndex = 32;
            // 
            // m_FieldColLabel
            // 
            this.m_FieldColLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldColLabel.Location = new System.Drawing.Point(270, 40);
            this.m_FieldColLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_FieldColLabel.Name = "m_FieldColLabel";
            this.m_FieldColLabel.Size = new System.Drawing.Size(50, 18);
            this.m_FieldColLabel.TabIndex = 31;
            this.m_FieldColLabel.Text = "קוד נייר";
            this.m_FieldColLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_FieldKeyRefLable
            // 
            this.m_FieldKeyRefLable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldKeyRefLable.Location = new System.Drawing.Point(324, 14);
            this.m_FieldKeyRefLable.Name = "m_FieldKeyRefLable";
            this.m_FieldKeyRefLable.Size = new System.Drawing.Size(102, 18);
            this.m_FieldKeyRefLable.TabIndex = 30;
            this.m_FieldKeyRefLable.Text = "שם גיליון";
            this.m_FieldKeyRefLable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_SheetName
            // 
            this.m_SheetName.Location = new System.Drawing.Point(133, 14);
            this.m_SheetName.Name = "m_SheetName";
            this.m_SheetName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_SheetName.Size = new System.Drawing.Size(185, 20);
            this.m_SheetName.TabIndex = 29;
            // 
            // m_SymbolCol
            // 
            this.m_SymbolCol.Location = new System.Drawing.Point(227, 40);
            this.m_SymbolCol.Name = "m_SymbolCol";
            this.m_SymbolCol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_SymbolCol.Size = new System.Drawing.Size(40, 20);
            this.m_SymbolCol.TabIndex = 28;
            // 
            // m_FieldSymbol
            // 
            this.m_FieldSymbol.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldSymbol.Location = new System.Drawing.Point(14, 10);
            this.m_FieldSymbol.Name = "m_FieldSymbol";
            this.m_FieldSymbol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_FieldSymbol.Size = new System.Drawing.Size(311, 20);
            this.m_FieldSymbol.TabIndex = 0;
            this.m_FieldSymbol.Validating += new System.ComponentModel.CancelEventHandler(this.HandleFieldSymbolValidating);
            // 
            // m_FieldSymbolLabel
            // 
            this.m_FieldSymbolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldSymbolLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldSymbolLabel.Location = new System.Drawing.Point(331, 12);
            this.m_FieldSymbolLabel.Name = "m_FieldSymbolLabel";
            this.m_FieldSymbolLabel.Size = new System.Drawing.Size(103, 18);
            this.m_FieldSymbolLabel.TabIndex = 8;
            this.m_FieldSymbolLabel.Text = "סמל (באנגלית)";
            // 
            // m_FieldFormatter
            // 
            this.m_FieldFormatter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldFormatter.FormattingEnabled = true;
            this.m_FieldFormatter.Location = new System.Drawing.Point(140, 87);
            this.m_FieldFormatter.Name = "m_FieldFormatter";
            this.m_FieldFormatter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_FieldFormatter.Size = new System.Drawing.Size(185, 21);
            this.m_FieldFormatter.TabIndex = 3;
            // 
            // m_FieldFormatterLabel
            // 
            this.m_FieldFormatterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldFormatterLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldFormatterLabel.Location = new System.Drawing.Point(331, 90);
            this.m_FieldFormatterLabel.Name = "m_FieldFormatterLabel";
            this.m_FieldFormatterLabel.Size = new System.Drawing.Size(103, 18);
            this.m_FieldFormatterLabel.TabIndex = 6;
            this.m_FieldFormatterLabel.Text = "פורמט";
            // 
            // m_FieldHeader
            // 
            this.m_FieldHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldHeader.Location = new System.Drawing.Point(14, 62);
            this.m_FieldHeader.Name = "m_FieldHeader";
            this.m_FieldHeader.Size = new System.Drawing.Size(311, 20);
            this.m_FieldHeader.TabIndex = 2;
            // 
            // m_FieldHeaderLabel
            // 
            this.m_FieldHeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldHeaderLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldHeaderLabel.Location = new System.Drawing.Point(331, 64);
            this.m_FieldHeaderLabel.Name = "m_FieldHeaderLabel";
            this.m_FieldHeaderLabel.Size = new System.Drawing.Size(103, 18);
            this.m_FieldHeaderLabel.TabIndex = 4;
            this.m_FieldHeaderLabel.Text = "כותרת בגריד";
            // 
            // m_FieldCaption
            // 
            this.m_FieldCaption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldCaption.Location = new System.Drawing.Point(14, 36);
            this.m_FieldCaption.Name = "m_FieldCaption";
            this.m_FieldCaption.Size = new System.Drawing.Size(311, 20);
            this.m_FieldCaption.TabIndex = 1;
            this.m_FieldCaption.Validating += new System.ComponentModel.CancelEventHandler(this.HandleFieldCaptionChanged);
            // 
            // m_FieldCaptionLabel
            // 
            this.m_FieldCaptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_FieldCaptionLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_FieldCaptionLabel.Location = new System.Drawing.Point(331, 38);
            this.m_FieldCaptionLabel.Name = "m_FieldCaptionLabel";
            this.m_FieldCaptionLabel.Size = new System.Drawing.Size(103, 18);
            this.m_FieldCaptionLabel.TabIndex = 2;
            this.m_FieldCaptionLabel.Text = "שם ( בחלון שדות)";
            // 
            // XlsStorageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_Cancel;
            this.ClientSize = new System.Drawing.Size(464, 370);
            this.Controls.Add(this.m_CreateField);
            this.Controls.Add(this.m_Cancel);
            this.Controls.Add(this.m_StorageInfoGrp);
            this.Controls.Add(this.m_FieldBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "XlsStorageForm";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "הגדרת שדה מקובץ אקסל";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.HandleStorageFormLoad);
            this.m_StorageInfoGrp.ResumeLayout(false);
            this.m_StorageInfoGrp.PerformLayout();
            this.m_IsLocalPanel.ResumeLayout(false);
            this.m_FieldBox.ResumeLayout(false);
            this.m_FieldBox.PerformLayout();
            this.m_GrpBoxXlsxRef.ResumeLayout(false);
            this.m_GrpBoxXlsxRef.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
