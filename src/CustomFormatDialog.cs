/*
 * Lets the user pick a display format for one value and previews it. The constructor parses the
 * value text according to the given type, keeps the raw text if parsing fails, and fills the date
 * and time lists. Load then maps the incoming format onto a category and its controls. Every
 * option control's change handler calls SetSampleLabel, which builds a format string from the
 * visible controls, replaces m_Format with it and renders the value through it, so Format returns
 * whatever was built last. Numeric patterns are built as a positive section and a negative section
 * joined by a semicolon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
	public class CustomFormatDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Current format; every successful SetSampleLabel pass replaces it, and the Format
		/// property reads it.
		/// </summary>
		private Lanralin.LanralinFormat m_Format;
		private Type m_ValueType;
		private string m_Text = null;
		/// <summary>
		/// Typed value used for every sample rendering; it holds the raw text whenever parsing by
		/// m_ValueType failed.
		/// </summary>
		private object m_Value;
		/// <summary>
		/// Set once, at the end of Load, and never cleared.
		/// </summary>
		private bool m_Init;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ListBox m_ListBoxCellType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label m_SampleLabel;
		private System.Windows.Forms.Panel panelNumber;
		private System.Windows.Forms.NumericUpDown m_NumDecimals;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListBox m_NumTypeList;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox m_NumCommas;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Panel panelTime;
		private System.Windows.Forms.Panel panelDate;
		private System.Windows.Forms.Panel panelGeneral;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelCustom;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox m_FormatString;
		private System.Windows.Forms.CheckBox m_MultiBy100;
		private System.Windows.Forms.ListBox m_TimesFmtList;
		private System.Windows.Forms.CheckBox m_ShowPlus;
		private System.Windows.Forms.Panel m_PanelTab1;
		private Panel panelText;
		private Label label5;
		private ListBox m_DatesFmtList;
		private ComboBox m_CbCustomTypes;
		private CheckBox m_TruncateZeroes;
		private ComboBox m_DivideBy;
		private Label labelDivideBy;

		public CustomFormatDialog()
		{
			InitializeComponent();

		}

		/// <summary>
		/// A value text such as "12.5" with t of double is stored as the double 12.5; the same text
		/// with t of DateTime fails to parse and stays a string.
		/// </summary>
		public CustomFormatDialog(string format, string valueText, Type t)
		{
			InitializeComponent();
			m_Format = new Lanralin.LanralinFormat(format);
			m_Text = valueText;
			object value = null;
			try
			{
				if (t == typeof (double))
					value = double.Parse(valueText);
				else if (t == typeof (decimal))
					value = decimal.Parse(valueText);
				else if (t == typeof (int))
					value = int.Parse(valueText);
				else if (t == typeof (DateTime))
					value = DateTime.Parse(valueText);
				else
					value = valueText;
			}
			catch (Exception)
			{
				value = valueText;
			}
			m_Value = value;
			m_ValueType = t;
			// Fills both pattern lists here, before Load, so SetCellTypeControls can already
			// select the incoming pattern through SelectedValue.
			SetDateTimeList(m_DatesFmtList, DateTimeFormatter.GetAvailableFormatString("תאריך"));
			SetDateTimeList(m_TimesFmtList, DateTimeFormatter.GetAvailableFormatString("זמן"));
			SetDialogStyle();
		}

		void SetDialogStyle()
		{
			DrawStyle ds = MziGui.Application.GetDrawStyle(this);
			DrawStyle.ApplyDrawStyle(this, ds);
		}

		private void SetDateTimeList(ListBox lbox, string[] dtList)
		{
			List<KVPair<string, string>> vbs = new List<KVPair<string, string>>();
			for (int i = 0; i < dtList.Length; i++)
			{
				// Key is the pattern and Value is the current moment formatted with it, taken once
				// when the dialog is built.
				vbs.Add(new KVPair<string, string>(dtList[i], DateTime.Now.ToString(dtList[i])));

			}
			lbox.DataSource = vbs;
			// With Key as ValueMember, SelectedValue yields the pattern string that SetSampleLabel
			// and SetCellTypeControls use.
			lbox.ValueMember = "Key";
			lbox.DisplayMember = "Value";
		}

		private void FormatCellsDialog_Load(object sender, System.EventArgs e)
		{
			// Panels start hidden; selecting a category in SetControls raises
			// listBoxCellType_SelectedIndexChanged, which shows the matching one.
			panelGeneral.Visible =
				panelCustom.Visible =
				panelNumber.Visible =
				panelDate.Visible =
				panelTime.Visible =
				panelText.Visible=
				false;
			m_SampleLabel.Text = m_Format.ApplyTo(100, m_Value);
			m_FormatString.Text = m_Format.ToString();
			// m_Init is still false here, so the change events raised while controls are set do
			// not rebuild m_Format.
			SetControls();
			m_Init = true;
			// Passing true keeps the loaded format when the category is General or Text instead of
			// resetting it.
			SetSampleLabel(true);

		}
		private void SetControls()
		{
			SetCellTypeControls();

		}


		/// <summary>
		/// Picks the category from m_ValueType and m_Format. Only Text, Time, Date, Custom, Percent
		/// and Number are ever chosen here.
		/// </summary>
		private void SetCellTypeControls()
		{
			// default to text:
			if (m_ValueType == null || m_ValueType == typeof (string))
			{
				m_ListBoxCellType.SelectedItem = "טקסט";
				return;
			}
			if (m_ValueType == typeof (DateTime))
			{

				// A date format is sorted by its parsed mode. Time-only and date-bearing patterns
				// go to their lists, while unknown or user-defined patterns go to the custom text
				// box.
				DateTimeFormatter dtf = DateTimeFormatter.Parse(m_Format.ToString());
				switch (dtf.Mode)
				{
					case DateTimeFormatMode.OnlyTime:
						m_ListBoxCellType.SelectedItem = "זמן";
						m_TimesFmtList.SelectedValue = dtf.GetFormatString();
						break;
					case DateTimeFormatMode.OnlyDate:
					case DateTimeFormatMode.Both:
						m_ListBoxCellType.SelectedItem = "תאריך";
						m_DatesFmtList.SelectedValue = dtf.GetFormatString();
						break;
					case DateTimeFormatMode.Unknown:
					case DateTimeFormatMode.UserDefine:
						m_FormatString.Text = dtf.GetFormatString();
						m_ListBoxCellType.SelectedItem = "אישי";
						m_CbCustomTypes.SelectedItem = "תאריך וזמן";
						break;
					default:
						// Any other mode value stops loading with an exception.
						throw new Lanralin.AceException("פרומט תאריך וזמן שגוי  " + dtf.Mode);
						
				}
			}
			else if (m_Format != null && m_Format.IsPercent)
			{
				m_ListBoxCellType.SelectedItem = "אחוזים";
				m_MultiBy100.Checked = true;
				SetNumericCommon();
			}
			else
			{
				m_ListBoxCellType.SelectedItem = "מספר";
				// DivideBy 1000 becomes "1,000", matching a combo item. A DivideBy of 0 gives an
				// empty text, which GetNumericFormatString treats as 1.
				m_DivideBy.Text = string.Format("{0:#,#}", m_Format.DivideBy);
				SetNumericCommon();
			}
		}

		private void SetNumericCommon()
		{
			m_NumCommas.Checked = m_Format.GroupThousands;
			// NumericUpDown throws when the value lies outside its Minimum and Maximum, which the
			// designer leaves at 0 and 100.
			m_NumDecimals.Value = m_Format.DecimalPlaces;
			m_ShowPlus.Checked = m_Format.ShowPlus;
			m_TruncateZeroes.Checked = m_Format.TruncateZeroes;
			int sel = 0;
			// List index 0 is the minus-sign form and index 1 the parenthesis form;
			// GetNumericFormatString reads the index back the same way.
			if (m_Format.UseParenthesisForNegative)
				sel++;
			m_NumTypeList.SelectedIndex = sel;
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// All six category panels share one location and size and are stacked, so showing exactly
		/// one of them switches the view.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.m_PanelTab1 = new System.Windows.Forms.Panel();
			this.panelCustom = new System.Windows.Forms.Panel();
			this.m_CbCustomTypes = new System.Windows.Forms.ComboBox();
			this.m_FormatString = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.panelNumber = new System.Windows.Forms.Panel();
			this.m_DivideBy = new System.Windows.Forms.ComboBox();
			this.labelDivideBy = new System.Windows.Forms.Label();
			this.m_TruncateZeroes = new System.Windows.Forms.CheckBox();
			this.m_ShowPlus = new System.Windows.Forms.CheckBox();
			this.m_MultiBy100 = new System.Windows.Forms.CheckBox();
			this.m_NumTypeList = new System.Windows.Forms.ListBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_NumCommas = new System.Windows.Forms.CheckBox();
			this.m_NumDecimals = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.panelDate = new System.Windows.Forms.Panel();
			this.m_DatesFmtList = new System.Windows.Forms.ListBox();
			this.panelGeneral = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panelText = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.panelTime = new System.Windows.Forms.Panel();
			this.m_TimesFmtList = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_SampleLabel = new System.Windows.Forms.Label();
			this.m_ListBoxCellType = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.m_PanelTab1.SuspendLayout();
			this.panelCustom.SuspendLayout();
			this.panelNumber.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_NumDecimals)).BeginInit();
			this.panelDate.SuspendLayout();
			this.panelGeneral.SuspendLayout();
			this.panelText.SuspendLayout();
			this.panelTime.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Location = new System.Drawing.Point(5, 5);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.RightToLeftLayout = true;
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(383, 301);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.m_PanelTab1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(375, 275);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "מספר";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// m_PanelTab1
			// 
			this.m_PanelTab1.Controls.Add(this.panelNumber);
			this.m_PanelTab1.Controls.Add(this.panelCustom);
			this.m_PanelTab1.Controls.Add(this.panelDate);
			this.m_PanelTab1.Controls.Add(this.panelGeneral);
			this.m_PanelTab1.Controls.Add(this.panelText);
			this.m_PanelTab1.Controls.Add(this.panelTime);
			this.m_PanelTab1.Controls.Add(this.groupBox1);
			this.m_PanelTab1.Controls.Add(this.m_ListBoxCellType);
			this.m_PanelTab1.Controls.Add(this.label1);
			this.m_PanelTab1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_PanelTab1.Location = new System.Drawing.Point(3, 3);
			this.m_PanelTab1.Name = "m_PanelTab1";
			this.m_PanelTab1.Size = new System.Drawing.Size(369, 269);
			this.m_PanelTab1.TabIndex = 13;
			// 
			// panelCustom
			// 
			this.panelCustom.Controls.Add(this.m_CbCustomTypes);
			this.panelCustom.Controls.Add(this.m_FormatString);
			this.panelCustom.Controls.Add(this.label13);
			this.panelCustom.Controls.Add(this.label14);
			this.panelCustom.Location = new System.Drawing.Point(13, 47);
			this.panelCustom.Name = "panelCustom";
			this.panelCustom.Size = new System.Drawing.Size(210, 210);
			this.panelCustom.TabIndex = 12;
			// 
			// m_CbCustomTypes
			// 
			this.m_CbCustomTypes.FormattingEnabled = true;
			this.m_CbCustomTypes.Items.AddRange(new object[] {
            "מספר",
            "תאריך וזמן"});
			this.m_CbCustomTypes.Location = new System.Drawing.Point(12, 70);
			this.m_CbCustomTypes.Name = "m_CbCustomTypes";
			this.m_CbCustomTypes.Size = new System.Drawing.Size(185, 21);
			this.m_CbCustomTypes.TabIndex = 4;
			this.m_CbCustomTypes.Text = "מספר";
			this.m_CbCustomTypes.SelectedIndexChanged += new System.EventHandler(this.m_CbCustomTypes_SelectedIndexChanged);
			// 
			// m_FormatString
			// 
			this.m_FormatString.Location = new System.Drawing.Point(12, 127);
			this.m_FormatString.Name = "m_FormatString";
			this.m_FormatString.Size = new System.Drawing.Size(185, 21);
			this.m_FormatString.TabIndex = 3;
			this.m_FormatString.TextChanged += new System.EventHandler(this.m_FormatString_TextChanged);
			this.m_FormatString.Validating += new System.ComponentModel.CancelEventHandler(this.m_FormatString_Validating);
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(91, 106);
			this.label13.Name = "label13";
			this.label13.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.label13.Size = new System.Drawing.Size(109, 17);
			this.label13.TabIndex = 2;
			this.label13.Text = "מחרוזת פורמט";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(15, 6);
			this.label14.Name = "label14";
			this.label14.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.label14.Size = new System.Drawing.Size(185, 55);
			this.label14.TabIndex = 0;
			this.label14.Text = "פורמט מתואם.\r\nניתן להזין מחרוזת כדי לפרמט סוג מסויים של נתון.";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelNumber
			// 
			this.panelNumber.Controls.Add(this.m_DivideBy);
			this.panelNumber.Controls.Add(this.labelDivideBy);
			this.panelNumber.Controls.Add(this.m_TruncateZeroes);
			this.panelNumber.Controls.Add(this.m_ShowPlus);
			this.panelNumber.Controls.Add(this.m_MultiBy100);
			this.panelNumber.Controls.Add(this.m_NumTypeList);
			this.panelNumber.Controls.Add(this.label4);
			this.panelNumber.Controls.Add(this.m_NumCommas);
			this.panelNumber.Controls.Add(this.m_NumDecimals);
			this.panelNumber.Controls.Add(this.label3);
			this.panelNumber.Location = new System.Drawing.Point(13, 47);
			this.panelNumber.Name = "panelNumber";
			this.panelNumber.Size = new System.Drawing.Size(210, 210);
			this.panelNumber.TabIndex = 5;
			// 
			// m_DivideBy
			// 
			this.m_DivideBy.FormattingEnabled = true;
			this.m_DivideBy.Items.AddRange(new object[] {
            "1",
            "1,000",
            "1,000,000",
            "1,000,000,000"});
			this.m_DivideBy.Location = new System.Drawing.Point(37, 155);
			this.m_DivideBy.Name = "m_DivideBy";
			this.m_DivideBy.Size = new System.Drawing.Size(104, 21);
			this.m_DivideBy.TabIndex = 10;
			this.m_DivideBy.SelectedIndexChanged += new System.EventHandler(this.m_DivideBy_SelectedIndexChanged);
			// 
			// labelDivideBy
			// 
			this.labelDivideBy.AutoSize = true;
			this.labelDivideBy.Location = new System.Drawing.Point(147, 158);
			this.labelDivideBy.Name = "labelDivideBy";
			this.labelDivideBy.Size = new System.Drawing.Size(51, 13);
			this.labelDivideBy.TabIndex = 9;
			this.labelDivideBy.Text = "מחולק ב";
			// 
			// m_TruncateZeroes
			// 
			this.m_TruncateZeroes.AutoSize = true;
			this.m_TruncateZeroes.Location = new System.Drawing.Point(106, 75);
			this.m_TruncateZeroes.Name = "m_TruncateZeroes";
			this.m_TruncateZeroes.Size = new System.Drawing.Size(91, 17);
			this.m_TruncateZeroes.TabIndex = 7;
			this.m_TruncateZeroes.Text = "חתוך אפסים";
			this.m_TruncateZeroes.UseVisualStyleBackColor = true;
			this.m_TruncateZeroes.CheckedChanged += new System.EventHandler(this.m_TruncateZeroes_CheckedChanged);
			// 
			// m_ShowPlus
			// 
			this.m_ShowPlus.AutoSize = true;
			this.m_ShowPlus.Location = new System.Drawing.Point(84, 54);
			this.m_ShowPlus.Name = "m_ShowPlus";
			this.m_ShowPlus.Size = new System.Drawing.Size(113, 17);
			this.m_ShowPlus.TabIndex = 6;
			this.m_ShowPlus.Text = "הראה סימן פלוס";
			this.m_ShowPlus.UseVisualStyleBackColor = true;
			this.m_ShowPlus.CheckedChanged += new System.EventHandler(this.m_ShowPlus_CheckedChanged);
			// 
			// m_MultiBy100
			// 
			this.m_MultiBy100.AutoSize = true;
			this.m_MultiBy100.Checked = true;
			this.m_MultiBy100.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_MultiBy100.Location = new System.Drawing.Point(112, 157);
			this.m_MultiBy100.Name = "m_MultiBy100";
			this.m_MultiBy100.Size = new System.Drawing.Size(84, 17);
			this.m_MultiBy100.TabIndex = 5;
			this.m_MultiBy100.Text = "הכפל ב100";
			this.m_MultiBy100.UseVisualStyleBackColor = true;
			this.m_MultiBy100.CheckedChanged += new System.EventHandler(this.m_MultiBy100_CheckedChanged);
			// 
			// m_NumTypeList
			// 
			this.m_NumTypeList.FormattingEnabled = true;
			this.m_NumTypeList.Items.AddRange(new object[] {
            "-1234.10",
            "(1234.10)"});
			this.m_NumTypeList.Location = new System.Drawing.Point(37, 116);
			this.m_NumTypeList.Name = "m_NumTypeList";
			this.m_NumTypeList.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_NumTypeList.Size = new System.Drawing.Size(158, 30);
			this.m_NumTypeList.TabIndex = 4;
			this.m_NumTypeList.SelectedIndexChanged += new System.EventHandler(this.m_NumTypeList_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(102, 100);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 13);
			this.label4.TabIndex = 3;
			this.label4.Text = "מספרים שליליים:";
			// 
			// m_NumCommas
			// 
			this.m_NumCommas.AutoSize = true;
			this.m_NumCommas.Location = new System.Drawing.Point(42, 33);
			this.m_NumCommas.Name = "m_NumCommas";
			this.m_NumCommas.Size = new System.Drawing.Size(155, 17);
			this.m_NumCommas.TabIndex = 2;
			this.m_NumCommas.Text = "השתמש במפריד 1000 (,)";
			this.m_NumCommas.UseVisualStyleBackColor = true;
			this.m_NumCommas.CheckedChanged += new System.EventHandler(this.m_NumCommas_CheckedChanged);
			// 
			// m_NumDecimals
			// 
			this.m_NumDecimals.Location = new System.Drawing.Point(21, 6);
			this.m_NumDecimals.Name = "m_NumDecimals";
			this.m_NumDecimals.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_NumDecimals.Size = new System.Drawing.Size(74, 21);
			this.m_NumDecimals.TabIndex = 1;
			this.m_NumDecimals.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.m_NumDecimals.ValueChanged += new System.EventHandler(this.m_NumDecimals_ValueChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(102, 10);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "מקומות עשרוניים:";
			// 
			// panelDate
			// 
			this.panelDate.Controls.Add(this.m_DatesFmtList);
			this.panelDate.Location = new System.Drawing.Point(13, 47);
			this.panelDate.Name = "panelDate";
			this.panelDate.Size = new System.Drawing.Size(210, 210);
			this.panelDate.TabIndex = 6;
			// 
			// m_DatesFmtList
			// 
			this.m_DatesFmtList.FormattingEnabled = true;
			this.m_DatesFmtList.Location = new System.Drawing.Point(10, 12);
			this.m_DatesFmtList.Name = "m_DatesFmtList";
			this.m_DatesFmtList.Size = new System.Drawing.Size(190, 186);
			this.m_DatesFmtList.TabIndex = 10;
			this.m_DatesFmtList.SelectedIndexChanged += new System.EventHandler(this.m_DatesFmtList_SelectedIndexChanged);
			// 
			// panelGeneral
			// 
			this.panelGeneral.Controls.Add(this.label2);
			this.panelGeneral.Location = new System.Drawing.Point(13, 47);
			this.panelGeneral.Name = "panelGeneral";
			this.panelGeneral.Size = new System.Drawing.Size(210, 210);
			this.panelGeneral.TabIndex = 10;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(11, 11);
			this.label2.Name = "label2";
			this.label2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.label2.Size = new System.Drawing.Size(188, 188);
			this.label2.TabIndex = 0;
			this.label2.Text = "פורמט כללי.\r\nאין פרמוט מיוחד למספר או תאריך.";
			// 
			// panelText
			// 
			this.panelText.Controls.Add(this.label5);
			this.panelText.Location = new System.Drawing.Point(13, 47);
			this.panelText.Name = "panelText";
			this.panelText.Size = new System.Drawing.Size(210, 210);
			this.panelText.TabIndex = 13;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(11, 11);
			this.label5.Name = "label5";
			this.label5.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.label5.Size = new System.Drawing.Size(188, 188);
			this.label5.TabIndex = 1;
			this.label5.Text = "טקסט פורמט - מתיחס לכל סוגי הנתונים כטקסט, כולל מספרים המוצגים כפי שהוזנו.\r\n";
			// 
			// panelTime
			// 
			this.panelTime.Controls.Add(this.m_TimesFmtList);
			this.panelTime.Location = new System.Drawing.Point(13, 47);
			this.panelTime.Name = "panelTime";
			this.panelTime.Size = new System.Drawing.Size(210, 210);
			this.panelTime.TabIndex = 8;
			// 
			// m_TimesFmtList
			// 
			this.m_TimesFmtList.FormattingEnabled = true;
			this.m_TimesFmtList.Location = new System.Drawing.Point(10, 12);
			this.m_TimesFmtList.Name = "m_TimesFmtList";
			this.m_TimesFmtList.Size = new System.Drawing.Size(190, 186);
			this.m_TimesFmtList.TabIndex = 1;
			this.m_TimesFmtList.SelectedIndexChanged += new System.EventHandler(this.m_TimesFmtList_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_SampleLabel);
			this.groupBox1.Location = new System.Drawing.Point(21, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(194, 36);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "דוגמא";
			// 
			// m_SampleLabel
			// 
			this.m_SampleLabel.Location = new System.Drawing.Point(6, 16);
			this.m_SampleLabel.Name = "m_SampleLabel";
			this.m_SampleLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_SampleLabel.Size = new System.Drawing.Size(182, 16);
			this.m_SampleLabel.TabIndex = 0;
			// 
			// m_ListBoxCellType
			// 
			this.m_ListBoxCellType.FormattingEnabled = true;
			this.m_ListBoxCellType.Items.AddRange(new object[] {
            "כללי",
            "מספר",
            "תאריך",
            "זמן",
            "אחוזים",
            "טקסט",
            "אישי"});
			this.m_ListBoxCellType.Location = new System.Drawing.Point(241, 32);
			this.m_ListBoxCellType.Name = "m_ListBoxCellType";
			this.m_ListBoxCellType.Size = new System.Drawing.Size(113, 225);
			this.m_ListBoxCellType.TabIndex = 2;
			this.m_ListBoxCellType.SelectedIndexChanged += new System.EventHandler(this.listBoxCellType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(304, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "קטגוריה:";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(306, 313);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "אשר";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(220, 313);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "בטל";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// CustomFormatDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(393, 341);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomFormatDialog";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "עריכת תאים";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FormatCellsDialog_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.m_PanelTab1.ResumeLayout(false);
			this.m_PanelTab1.PerformLayout();
			this.panelCustom.ResumeLayout(false);
			this.panelCustom.PerformLayout();
			this.panelNumber.ResumeLayout(false);
			this.panelNumber.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_NumDecimals)).EndInit();
			this.panelDate.ResumeLayout(false);
			this.panelGeneral.ResumeLayout(false);
			this.panelText.ResumeLayout(false);
			this.panelTime.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private void listBoxCellType_SelectedIndexChanged(object sender, EventArgs e)
		{
			panelGeneral.Visible =
				panelCustom.Visible =
				panelNumber.Visible =
				panelDate.Visible =
				panelTime.Visible =
				panelText.Visible =
				false;
			string s = m_ListBoxCellType.SelectedItem.ToString();
			switch (s)
			{
				case "כללי":
					panelGeneral.Visible = true;
					break;
				case "אישי":
					panelCustom.Visible = true;
					break;
				case "זמן":
					panelTime.Visible = true;
					break;
				case "תאריך":
					panelDate.Visible = true;
					break;
				case "אחוזים":
				case "מספר":
					// Number and Percent share panelNumber. Percent shows only the multiply-by-100
					// box, and Number shows only the divide-by combo.
					m_MultiBy100.Visible = s == "אחוזים";
					labelDivideBy.Visible = m_DivideBy.Visible = s == "מספר";
					panelNumber.Visible = true;
					break;
				case "טקסט":
					panelText.Visible = true;
					break;
			}
			// False means picking General or Text here empties m_Format.
			SetSampleLabel(false);
		}



		private void buttonOK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Does nothing until Load has finished, because designer setup and SetControls raise
		/// change events first. General or Text picked by the user empties m_Format and its sample;
		/// an empty date pattern or a blank custom string returns early and keeps the previous m_Format.
		/// </summary>
		private void SetSampleLabel(bool afterLoad)
		{
			if (!m_Init)
				return;
			if (m_ListBoxCellType.SelectedItem == null)
				return;
			string fmt = "";
			string s = m_ListBoxCellType.SelectedItem.ToString();
			switch (s)
			{
				case "מספר":
				case "אחוזים":
					// Percent starts from the numeric pattern and then adds or escapes the percent
					// sign.
					fmt = GetNumericFormatString();
					if (s == "אחוזים")
						fmt = GetPercentageFormatString(fmt, m_MultiBy100.Checked);
					break;
				case "תאריך":
				case "זמן":
					string dateFmt = null;
					if (s == "תאריך")
						dateFmt = m_DatesFmtList.SelectedValue.ToString();
					else
						dateFmt = m_TimesFmtList.SelectedValue.ToString();
					if (string.IsNullOrEmpty(dateFmt))
						return;
					fmt = dateFmt;
					break;
				case "אישי":
					string xfmt = m_FormatString.Text.Trim();
					if (xfmt == string.Empty)
						xfmt = null;
					fmt = xfmt;
					break;
				default:
					if (!afterLoad)
					{
						m_Format = new Lanralin.LanralinFormat(null);
						m_SampleLabel.Text = m_Format.ApplyTo(100, m_Value);
					}
					fmt = null;
					break;
			}
			if (string.IsNullOrEmpty(fmt))
				return;
			// Any '9' in the pattern becomes the '#' digit placeholder before the format is built.
			fmt = fmt.Replace('9', '#');
			m_Format = new Lanralin.LanralinFormat(fmt);
			m_SampleLabel.Text = m_Format.ApplyTo(100, m_Value);
			// Writing the text box raises m_FormatString_TextChanged, which calls this method
			// again.
			m_FormatString.Text = fmt;


		}

		private void m_NumDecimals_ValueChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_NumCommas_CheckedChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}


		private void m_PercentDecimals_ValueChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_FormatString_Validating(object sender, CancelEventArgs e)
		{
		}

		private void m_CbCustomTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_FormatString_TextChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_DatesFmtList_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_MultiBy100_CheckedChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_NumTypeList_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_ShowPlus_CheckedChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_TruncateZeroes_CheckedChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_TimesFmtList_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		private void m_DivideBy_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSampleLabel(false);
		}

		#region Properties

		public string Format
		{
			// m_Format is null only when the parameterless constructor was used and no format was
			// built; that case returns an empty string.
			get { return m_Format == null ? "" : m_Format.ToString(); }
		}

		#endregion

		#region private methods

		/// <summary>
		/// Example: commas on, zeros kept, divide by 1000, two decimals, minus form and no plus
		/// gives "#,##0,.00;-#,##0,.00". Each trailing comma marks one division by a thousand.
		/// </summary>
		private string GetNumericFormatString()
		{
			string prefix = m_NumCommas.Checked ? "#,##0" : "#0";
			char zeroChar = m_TruncateZeroes.Checked ? '#' : '0';
			string powerOfThousand = "";
			int dividieBy = 1;
			double db;
			// If the text does not parse, the divisor stays 1 and no scaling comma is added.
			if (double.TryParse(m_DivideBy.Text, out db))
				dividieBy = Convert.ToInt32(Math.Floor(db));
			// Each pass divides by 1000 with integer division, so 1,000,000 gives two commas. A
			// divisor between 2 and 999 still adds one comma.
			while (dividieBy > 1)
			{
				powerOfThousand += ',';
				dividieBy /= 1000;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(prefix);
			sb.Append(powerOfThousand);
			int decimals = Convert.ToInt32(m_NumDecimals.Value);
			if (decimals > 0)
			{
				sb.Append('.');
				sb.Append(new string(zeroChar, decimals));
			}
			bool bp = m_NumTypeList.SelectedIndex == 1;
			bool sp = m_ShowPlus.Checked;
			string s = sb.ToString();
			sb.Length = 0;
			AppendWithSign(sb, s, '+', sp, bp, false);
			// The parenthesis form gives "0.00;(0.00)"; with show plus it becomes "+0.00;(0.00)".
			if (bp)
			{
				sb.Append(";(");
				sb.Append(s);
				sb.Append(")");
			}
			else
			{
				sb.Append(";");
				AppendWithSign(sb, s, '-', sp, bp, false);
			}

			return sb.ToString();
		}

		/// <summary>
		/// With multiply on, each non-empty section lacking '%' gains one, so "0.00;-0.00" becomes
		/// "0.00%;-0.00%". With it off, any '%' is escaped so it prints literally.
		/// </summary>
		private string GetPercentageFormatString(string fmt, bool multBy100)
		{
			if (string.IsNullOrEmpty(fmt))
				return null;
			if (!multBy100)
				fmt = fmt.Replace("%", "\\%");
			else
			{
				string[] fmts = fmt.Split(";".ToCharArray());
				if (fmts.Length > 0)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < fmts.Length; i++)
					{
						if (i != 0)
							sb.Append(";");
						string s = fmts[i];
						if (s != "" && s.IndexOf("%") == -1)
							s += "%";
						sb.Append(s);
					}
					fmt = sb.ToString();
				}
			}
			return fmt;
		}

		private void AppendWithSign(StringBuilder fs, string s, char sign, bool showPlus, bool useParenthesis, bool reverseSignLocation)
		{
			// The sign is written when show plus is set, or for '-' when parentheses are off. A
			// '+' is never written without show plus.
			bool addSign = showPlus || (!useParenthesis && sign == '-');
			// reverseSignLocation moves the sign after the pattern, so "0.00" with '-' becomes
			// "0.00-".
			if (addSign && !reverseSignLocation)
				fs.Append(sign);
			fs.Append(s);
			if (addSign)
			{
				if (reverseSignLocation)
					fs.Append(sign);
			}
		}

		#endregion
	}
}
