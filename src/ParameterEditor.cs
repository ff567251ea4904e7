/*
 * Modal dialog that defines a new user parameter or edits an existing one (symbol, name and value)
 * through a ParamTreeHelper. The static Create and Edit methods build the form, centre it on the
 * screen under the mouse, show it modally and then dispose it. A non-empty parameter id puts the
 * form in edit mode. On Load, SetDefaults fills the fields from the helper. OK validates the
 * trimmed input and then creates or edits the parameter, keeping the dialog open on any failure.
 * The form follows skin changes until it is disposed, and switches the keyboard input language per
 * field, restoring the user's language when it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Parameter editor.
    /// </summary>
    public partial class ParameterEditor : Form
    {
        bool m_Editing;
        /// <summary>
        /// Symbol of the parameter being edited. A null or empty value means create mode, as tested
        /// by InEditMode.
        /// </summary>
        string m_ParamToEdit;
        /// <summary>
        /// Input language in effect before the Enter handlers switch it; FormClosed restores it.
        /// </summary>
        InputLanguage m_CurrentLanguage;

        ParamTreeHelper m_ParamTreeHelper;

        #region construct
        ParameterEditor(ParamTreeHelper helper) : this(helper, null)
        {
        }

        ParameterEditor(ParamTreeHelper helper, string paramId)
        {
            InitializeComponent();

            m_ParamTreeHelper = helper;
            m_ParamToEdit = paramId;

            // The skin is applied once before subscribing. Dispose removes the subscription so the
            // skin manager stops calling this form.
            OnSkinChanged();
            AceSkinManager.Instance.CurrentSkinChanged += HandleCurrentSkinChanged;

            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.RightToLeft = RightToLeft.Yes;
            ToolStripMenuItem styleMI = new ToolStripMenuItem("סגנון", Util.ImageLoader.Load("Solvelin.Ace.UI.Resources.skin.png;Mzi;Mzi"));
            ContextMenuStrip.Items.Add(styleMI);
            styleMI.Click += HandleStyleMIClick;

            // Captured in the constructor, before any field gets focus and changes the language.
            m_CurrentLanguage = InputLanguage.CurrentInputLanguage;
            this.FormClosed += new FormClosedEventHandler(ParameterEditor_FormClosed);

            // The symbol and value fields switch to English input and the name field to Hebrew,
            // matching their labels.
            m_ParameterSymbol.Enter += new EventHandler(SetEnglish);
            m_ParameterName.Enter += new EventHandler(SetHebrew);
            m_ParameterValue.Enter += new EventHandler(SetEnglish);
        }

        private void SetEnglish(object sender, EventArgs e)
        {
            // Any error is swallowed, so moving into a field never fails when the layout can't be
            // set.
            try
            {
                CultureInfo ci = new CultureInfo("en-US");
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(ci);
            }
            catch
            {

            }
        }


        private void SetHebrew(object sender, EventArgs e)
        {
            try
            {
                CultureInfo ci = new CultureInfo("he-IL");
                InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(ci);
            }
            catch
            {

            }
        }

        private void ParameterEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            InputLanguage.CurrentInputLanguage = m_CurrentLanguage;
        }
        #endregion

        #region public methods
        /// <summary>
        /// ShowDialog blocks until the dialog closes. Dispose then runs, which unsubscribes from
        /// skin events.
        /// </summary>
        public static void Create(ParamTreeHelper helper)
        {
            ParameterEditor editor = new ParameterEditor(helper);
            editor.SetPosition();
            editor.ShowDialog();
            editor.Dispose();
        }

        public static void Edit(ParamTreeHelper helper, string paramId)
        {
            ParameterEditor editor = new ParameterEditor(helper, paramId);
            editor.SetPosition();
            editor.ShowDialog();
            editor.Dispose();
        }
        #endregion

        #region private methods

        DrawStyle GetDrawStyle(string elem)
        {
            // Looks up the style by this form's type and an element name; "" stands for the form
            // itself.
            return AceSkinManager.Instance.CurrentSkin.TypeGetDrawStyle(this.GetType(), elem);
        }

        void OnSkinChanged()
        {
            DrawStyle ds = GetDrawStyle("");
            ApplyDrawStyle(this, ds);

            DrawStyle dsButtons = GetDrawStyle("Buttons");
            ApplyDrawStyle(m_OK, dsButtons);
            ApplyDrawStyle(m_Cancel, dsButtons);

            DrawStyle dsLabels = GetDrawStyle("Labels");
            ApplyDrawStyle(m_ParameterNameLabel, dsLabels);
            ApplyDrawStyle(m_ParameterSymbolLabel, dsLabels);
            ApplyDrawStyle(m_ParameterValueLabel, dsLabels);

            DrawStyle dsEditors = GetDrawStyle("Editors");
            ApplyDrawStyle(m_ParameterName, dsEditors);
            ApplyDrawStyle(m_ParameterSymbol, dsEditors);
            ApplyDrawStyle(m_ParameterValue, dsEditors);
        }

        void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        /// <summary>
        /// Checks run in order: legal symbol, non-empty name, then the symbol must be unused. The
        /// first failure shows a message and returns false.
        /// </summary>
        bool Valid(string paramSymbol, string paramName)
        {
            if (!ParamTreeHelper.IsLegalSymbol(paramSymbol))
            {
                string message = string.Format("סמל פרמטר לא תקין\n{0}", ParamTreeHelper.IllegalSymbolHebMessage);
                AceMessageBox.Show(Text, message);
                return false;
            }

            if (string.IsNullOrEmpty(paramName))
            {
                string message = string.Format("שם פרמטר לא תקין\n{0}", "שם פרמטר לא יכול להיות ריק");
                AceMessageBox.Show(Text, message);
                return false;
            }

            // The duplicate-symbol check is skipped in edit mode, since the symbol there is the
            // edited parameter's own.
            if (!InEditMode() && m_ParamTreeHelper.ContainsParamWithSymbol(paramSymbol))
            {
                string message = string.Format("סמל פרמטר לא תקין\n{0} '{1}' {2}", "הסמל שבחרת", paramSymbol, "תפוס");
                AceMessageBox.Show(Text, message);
                return false;
            }

            return true;
        }

        void SetPosition()
        {
            // Center on the screen under the cursor.
            int screenId = Util.Window.GetScreenId(Control.MousePosition);
            // WorkingArea excludes the taskbar. For a 1920x1040 working area at the origin and a
            // 397x159 dialog, the location is ((1920-397)/2, (1040-159)/2) = (761, 440), using
            // integer division.
            Rectangle screenArea = Screen.AllScreens[screenId].WorkingArea;
            Point location = new System.Drawing.Point(screenArea.Left + (screenArea.Width - this.Width) / 2,
                                                       screenArea.Top + (screenArea.Height - this.Height) / 2);
            Location = location;
        }

        void SetDefaults()
        {
            string paramSymbol, paramName, value;

            // If the helper cannot supply the parameter's values, the form falls back to the
            // new-parameter defaults below.
            if (InEditMode() && m_ParamTreeHelper.GetUserParamValues(m_ParamToEdit, out paramName, out value))
            {
                paramSymbol = m_ParamToEdit;
                Text = "עריכת פרמטר";
                // The symbol is locked so that it still names the parameter being edited when OK
                // is pressed.
                m_ParameterSymbol.Enabled = false;
                m_OK.Text = "ערוך";
            }
            else
            {
                m_ParamTreeHelper.GetNewParamDefaults(out paramSymbol, out paramName);
                // A new parameter starts with the value "0".
                value = "0";
                Text = "הגדרת פרמטר";
                m_ParameterSymbol.Enabled = true;
                m_OK.Text = "הגדר";
            }
            m_ParameterSymbol.Text = paramSymbol;
            m_ParameterName.Text = paramName;
            m_ParameterValue.Text = value;
        }

        bool InEditMode()
        {
            return !string.IsNullOrEmpty(m_ParamToEdit);
        }

        #region handle events
        void HandleOKClick(object sender, EventArgs e)
        {
            string paramSymbol = m_ParameterSymbol.Text.Trim();
            string paramName = m_ParameterName.Text.Trim();
            string value = m_ParameterValue.Text.Trim();
            if (!Valid(paramSymbol, paramName))
            {
                // DialogResult None keeps the modal dialog open so the user can correct the input.
                // The OK button has no DialogResult of its own, so only the assignment at the end
                // closes the dialog.
                DialogResult = DialogResult.None;
                return;
            }
            if (!InEditMode())
            {
                try
                {
                    m_ParamTreeHelper.CreateUserParam(paramSymbol, paramName, value);
                }
                catch (Exception)
                {
                    // A helper exception is reported by symbol only, and the dialog stays open.
                    AceMessageBox.Show(Text, "Failed to create user parameter '{0}'.", paramSymbol);
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            else
            {
                try
                {
                    m_ParamTreeHelper.EditUserParam(paramSymbol, paramName, value);
                }
                catch (Exception)
                {
                    AceMessageBox.Show(Text, "Failed to edit user parameter '{0}'.", paramSymbol);
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }

        void HandleCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region event handlers
        void HandleParameterEditorLoad(object sender, EventArgs e)
        {
            // Runs on Load, after construction and SetPosition, so the title and button text show
            // the right mode when the dialog first appears.
            SetDefaults();
        }

        void HandleCurrentSkinChanged(object sender, SkinEventArgs e)
        {
            OnSkinChanged();
        }

        void HandleStyleMIClick(object sender, EventArgs e)
        {
            ICommand command = new ShowStyleEditorCommand(this);
            command.Execute();
        }
        #endregion
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            if (disposing)
            {
                // Detaches from the skin manager's event, which holds a delegate to this form.
                AceSkinManager.Instance.CurrentSkinChanged -= HandleCurrentSkinChanged;
            }

            base.Dispose(disposing);
        }
    }
}
