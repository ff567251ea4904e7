/*
 * Three dialogs built in code, each with OK and Cancel buttons set as the form's accept and cancel
 * buttons. ClusterInputForm edits a long text in a multi-line box and can reformat a cluster
 * string with doBeautify, which scans the text once, tracking quotes, and asks StartsClause
 * whether a clause keyword begins at each position. AlertActionsPanel turns an alert's action list
 * into two check boxes and a message box, keeps the kinds it does not show, and rebuilds the list
 * in GetActionsList. InflationSetDialog hosts an InfSetControl and switches it on while the window
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// A dialog for editing a long text, such as a cluster string. Text is the edited text (the
    /// window caption is Header); OK and Cancel close it.
    /// </summary>
    public class ClusterInputForm : Form
    {
        /// <summary>
        /// A keyword is matched case-insensitively, and only as a whole word that follows
        /// whitespace outside quotes.
        /// </summary>
        static readonly string[] ClauseKeywords = { "from", "where", "top", "bottom", "sort", "bounds", "headers", "context" };

        readonly TextBox m_TextBox = new TextBox();

        public ClusterInputForm()
        {
            Button ok = new Button { Text = "אישור", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            m_TextBox.Multiline = true;
            m_TextBox.AcceptsReturn = true;
            m_TextBox.WordWrap = true;
            m_TextBox.Dock = DockStyle.Fill;

            // The fill box is added before the bottom-docked buttons so the buttons take their
            // strip first and the box fills the rest.
            Controls.Add(m_TextBox);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Hebrew = true;
        }

        /// <summary>
        /// The caption of the dialog.
        /// </summary>
        public string Header
        {
            // base.Text is the form caption; Text is hidden with new below, so code holding this
            // object as a Form still reads the caption through Text.
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// The edited text (not the caption).
        /// </summary>
        public new string Text
        {
            get { return m_TextBox.Text; }
            set { m_TextBox.Text = value; }
        }

        /// <summary>
        /// A right-to-left (Hebrew) layout of the dialog.
        /// </summary>
        public bool Hebrew
        {
            get { return RightToLeft == RightToLeft.Yes; }
            set
            {
                RightToLeft = value ? RightToLeft.Yes : RightToLeft.No;
                RightToLeftLayout = value;
            }
        }

        public bool VerticalScrollBar
        {
            get { return m_TextBox.ScrollBars == ScrollBars.Vertical; }
            set { m_TextBox.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None; }
        }

        public RightToLeft TextRightToLeft
        {
            get { return m_TextBox.RightToLeft; }
            set { m_TextBox.RightToLeft = value; }
        }

        /// <summary>
        /// With beautify, starts each clause of a cluster string (from, where, top, ...) on a line
        /// of its own; without, joins the lines back into one. Quoted text is left as it is.
        /// </summary>
        public string doBeautify(bool beautify, string text)
        {
            // Null gives an empty string, so callers always get a non-null result.
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            StringBuilder sb = new StringBuilder(text.Length + 16);
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // The quote itself is always copied; inside a quoted span, line breaks and
                // keywords are left as they are, and an unclosed quote protects the rest of the
                // text.
                if (c == '"')
                    inQuote = !inQuote;

                // A line break outside quotes becomes at most one space: the second character of a
                // CR LF pair finds the space already there.
                if (!inQuote && (c == '\r' || c == '\n'))
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                        sb.Append(' ');
                    continue;
                }

                // With beautify, "a from b\r\nwhere c" becomes "a", "from b" and "where c" on
                // three lines; the single whitespace before each keyword is replaced by the line
                // break. A keyword at the very start stays put, since nothing precedes it.
                if (beautify && !inQuote && sb.Length > 0 && char.IsWhiteSpace(sb[sb.Length - 1]) && StartsClause(text, i))
                {
                    sb.Length--;
                    sb.Append(Environment.NewLine);
                }
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        static bool StartsClause(string text, int i)
        {
            foreach (string k in ClauseKeywords)
            {
                // Near the end of the text fewer than k.Length characters remain, so the
                // comparison is unequal rather than failing.
                if (string.Compare(text, i, k, 0, k.Length, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                int end = i + k.Length;
                // The next character must end the text or be no letter or digit, so "fromage" is
                // not taken for "from" but "where(" is.
                if (end == text.Length || !char.IsLetterOrDigit(text[end]))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Chooses what happens when an alert fires: shown in the alerts window ("Default"), and/or
    /// shown as a message ("Message") with its text. Other kinds already on the alert are kept.
    /// </summary>
    public class AlertActionsPanel : Form
    {
        const string DefaultKind = "Default";
        const string MessageKind = "Message";

        /// <summary>
        /// Actions of kinds other than Default and Message, kept in their order and returned after
        /// the chosen ones.
        /// </summary>
        readonly List<AlertActionInfo> m_Others = new List<AlertActionInfo>();
        readonly CheckBox m_Default = new CheckBox { Text = "הצג בחלון ההתראות", AutoSize = true };
        readonly CheckBox m_Message = new CheckBox { Text = "הצג הודעה", AutoSize = true };
        readonly TextBox m_MessageText = new TextBox { Width = 320 };

        public AlertActionsPanel(string message, List<AlertActionInfo> actions)
        {
            Text = "פעולות התראה";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            string messageText = message;
            if (actions != null)
            {
                foreach (AlertActionInfo a in actions)
                {
                    // Duplicates collapse: several Default actions check one box, and with several
                    // Message actions the last non-empty parameter gives the text. A list holding
                    // only other kinds leaves Default unchecked.
                    if (a.KindName == DefaultKind)
                        m_Default.Checked = true;
                    else if (a.KindName == MessageKind)
                    {
                        m_Message.Checked = true;
                        if (!string.IsNullOrEmpty(a.Parameter))
                            messageText = a.Parameter;
                    }
                    else
                        m_Others.Add(a);
                }
            }
            // An alert with no actions is shown in the alerts window.
            if (actions == null || actions.Count == 0)
                m_Default.Checked = true;

            m_MessageText.Text = messageText ?? string.Empty;
            m_MessageText.Enabled = m_Message.Checked;
            // While Message is unchecked the box keeps its text, but GetActionsList leaves it out.
            m_Message.CheckedChanged += (s, e) => m_MessageText.Enabled = m_Message.Checked;

            Button ok = new Button { Text = "אישור", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);

            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                Padding = new Padding(8),
                Dock = DockStyle.Fill,
            };
            panel.Controls.Add(m_Default);
            panel.Controls.Add(m_Message);
            panel.Controls.Add(m_MessageText);
            panel.Controls.Add(buttons);
            Controls.Add(panel);

            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The chosen actions, followed by the other kinds the alert had.
        /// </summary>
        public List<AlertActionInfo> GetActionsList()
        {
            List<AlertActionInfo> list = new List<AlertActionInfo>();
            // Default comes first and Message second, whatever their order on the alert; a checked
            // Message is written with its text even when empty.
            if (m_Default.Checked)
                list.Add(new AlertActionInfo(DefaultKind, null));
            if (m_Message.Checked)
                list.Add(new AlertActionInfo(MessageKind, m_MessageText.Text));
            list.AddRange(m_Others);
            return list;
        }
    }

    /// <summary>
    /// A window showing the inflation sets control (InfSetControl) for editing the sets.
    /// </summary>
    public class InflationSetDialog : Form
    {
        readonly InfSetControl m_Control;

        public InflationSetDialog()
        {
            Text = "סטים של אינפלציה";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);

            m_Control = new InfSetControl();
            m_Control.Dock = DockStyle.Fill;
            Controls.Add(m_Control);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The control is switched on before it starts navigating, and OnFormClosed switches it
            // off, so it is active only while the dialog is open.
            m_Control.ActiveStatus = true;
            m_Control.StartNavigate();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_Control.ActiveStatus = false;
            base.OnFormClosed(e);
        }
    }
}
