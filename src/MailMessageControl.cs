/*
 * Lets the user send one file as an e-mail attachment to an address typed into, or picked from, a
 * combo box of recently used recipients. The recent list is read from a per-user XML file when the
 * control is built, and it is appended to after each successful send. The list is capped at
 * maxEmailListItems entries, with the oldest dropped first. Pressing Send or Enter runs SendMail,
 * which takes the SMTP server, sender and credentials from the application's mail server options
 * and then closes the hosting form whatever the outcome.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Net.Mail;
using Lanralin.Core;
using Solvelin.Ace;
using System.Drawing.Drawing2D;
using Lanralin;
using System.IO;
using Lanralin.Utils;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Control for sending a file by e-mail.
	/// </summary>
	public class MailMessageControl : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Button sendButton;
        private Label label1;
        private string m_attachedFilePath;
        private string m_Subject;
        private ComboBox toComboBox;
        private string m_Body;
        private XmlDocument emailDoc;
        /// <summary>
        /// Caps both the number of visible drop-down rows and the number of Email entries kept in
        /// the saved list.
        /// </summary>
        private int maxEmailListItems = 8;
        /// <summary>
		/// Constructor for the MailMessageControl
		/// </summary>
		public MailMessageControl()
		{
			// This is required for the Win32 (R) Forms Designer.
			InitializeComponent();
            toComboBox.MaxDropDownItems = maxEmailListItems;
            // Placeholder text; it is replaced by the last saved address when
            // LoadEmailListDropDown finds any entries.
            toComboBox.SelectedText = "Someone@mail.com";
            toComboBox.TabIndex = 0;
            LoadEmailListDropDown();
		}

        public MailMessageControl(string attachedFilePath)
            : this()
        {
            // Only this constructor sets the attachment, subject and body; with the parameterless
            // one they stay null.
            m_attachedFilePath = attachedFilePath;
            FileInfo fi = new FileInfo(attachedFilePath);
            // Example: a path ending in reports\plan.xml gives the subject "Emailing: plan.xml"
            // and a body naming plan.xml.
            m_Subject = "Emailing: " + fi.Name;

            m_Body = "The following file is attached: " + fi.Name;

            // switch to English
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(new System.Globalization.CultureInfo("en-US"));

        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            SendMail();
        }

        private void LoadEmailListDropDown()
        {
            // The document is kept in emailDoc even when the read fails, so SaveEmailToFile can
            // later create the root element and write a fresh file.
            emailDoc = new XmlDocument();
            if (!AceFile.Instance.TryReadUserXmlFile(null, emailDoc, EmailListFileName))
                return;
            XmlElement root = emailDoc.DocumentElement;

            foreach (XmlNode email in root.ChildNodes)
            {
                // Each child element is expected to carry an Address attribute; entries are added
                // in file order, oldest first.
                toComboBox.Items.Add(email.Attributes["Address"].Value);
            }
            // Selecting the last entry preselects the most recently saved address.
            if (toComboBox.Items.Count > 0)
                toComboBox.SelectedIndex = toComboBox.Items.Count - 1;
        }

        private void SaveEmailToFile(string email)
        {
            // An address already in the drop-down is not saved again, so this control adds no
            // duplicates; the combo items themselves are not updated here, and a new address
            // appears only on the next load.
            if (toComboBox.Items.Contains(email))
                return;
            if (emailDoc == null)
                return;
            XmlElement root = emailDoc.DocumentElement;
            if (root == null)
                root = (XmlElement)emailDoc.AppendChild(emailDoc.CreateElement("EmailList"));
            // At the cap (8 by default) the first and oldest entry is removed before appending, so
            // nine sends to distinct addresses leave the file holding the last eight.
            if (root.ChildNodes.Count == maxEmailListItems)
                root.RemoveChild(root.ChildNodes[0]);
            XmlNode emailNode = emailDoc.CreateNode(XmlNodeType.Element, "Email", "");
            XmlAttribute addAttrib = emailDoc.CreateAttribute("Address");
            addAttrib.Value = toComboBox.Text;
            emailNode.Attributes.Append(addAttrib);
            root.AppendChild(emailNode);
            AceFile.Instance.TryWriteUserXmlFile(null, emailDoc, EmailListFileName);
        }

        private void SendMail()
        {
            var opt = ((AceApplicationOptions)(object)AceBase.Application.Options).MailServerOptions;
            string smtpServer = opt.Address;
            string emailFrom = opt.EmailAdress;
            // Both addresses are lowercased before sending, while the saved list keeps the text as
            // typed.
            emailFrom = emailFrom.ToLower();
            string emailTo = toComboBox.Text;
            emailTo = emailTo.ToLower();
            try
            {
                Mailer m = new Mailer(smtpServer, opt.UserName, opt.Password);                
                // The attachment array always has exactly one entry, m_attachedFilePath.
                m.Send(emailFrom, emailTo, m_Subject, m_Body, new string[] { m_attachedFilePath });
                AceMessageBox.Show("שליחת דואר", "הדואר נשלח בהצלחה");
                // Saving happens only after Send returns without throwing, so an address whose
                // send fails never enters the list.
                SaveEmailToFile(toComboBox.Text);
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // SMTP errors are logged and answered with a fixed message about the mail server
                // options; any other exception shows its own message text.
                Logger.WriteException(ex, "SendMail");
                AceMessageBox.Show("שליחת דואר", "שליחת דואר נכשלה- אנא בדוק הגדרות שרת הדואר בסייר האובייקטים - אפשרויות - שרת דואר");
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "SendMail");
                AceMessageBox.Show("שליחת דואר", "שליחת דואר נכשלה- " + ex.Message);
            }
            // Runs after success and after both catch blocks, so the control must sit on a form,
            // and every attempt ends the dialog.
            ParentForm.Close();


        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.topPanel = new System.Windows.Forms.Panel();
            this.toComboBox = new System.Windows.Forms.ComboBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.toComboBox);
            this.topPanel.Controls.Add(this.sendButton);
            this.topPanel.Controls.Add(this.label1);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(212, 39);
            this.topPanel.TabIndex = 13;
            // 
            // toComboBox
            // 
            this.toComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.toComboBox.FormattingEnabled = true;
            this.toComboBox.Location = new System.Drawing.Point(52, 7);
            this.toComboBox.Name = "toComboBox";
            this.toComboBox.Size = new System.Drawing.Size(127, 21);
            this.toComboBox.TabIndex = 18;
            this.toComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toComboBox_KeyDown);
            this.toComboBox.TextChanged += new System.EventHandler(this.toComboBox_TextChanged);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(5, 8);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(43, 20);
            this.sendButton.TabIndex = 17;
            this.sendButton.Text = "שלח";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))); 
            this.label1.Location = new System.Drawing.Point(186,8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(23, 20);
            this.label1.TabIndex = 15;
            this.label1.Text = "אל";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MailMessageControl
            // 
            this.Controls.Add(this.topPanel);
            this.Name = "MailMessageControl";
            this.Size = new System.Drawing.Size(212, 39);
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }


        private void toComboBox_TextChanged(object sender, EventArgs e)
        {
            // Editing the address restores the normal text colour and re-enables Send.
            toComboBox.ForeColor = Color.Black;
            sendButton.Enabled = true;
        }

        string EmailListFileName
        {
            get
            {
                return "emailList.ace";
            }
        }

        private void toComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter sends immediately, the same as clicking Send.
            if (e.KeyCode == Keys.Return)
                SendMail();
        }
	}
}
