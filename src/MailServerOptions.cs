/*
 * Holds the settings for a mail server account: server address, user name, password and e-mail
 * address. Attributes on each property give its display name, category, default and image, and
 * mark it for saving. The caption is always the localized name.
 */
using System.ComponentModel;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
    [AceObjectImage("Solvelin.Ace.UI.Resources.server.png;Mzi")]
    [SaveAsElement]	    
	public class MailServerOptions : MziObject
    {
        /// <summary>
        /// This sentinel is the e-mail address a new object starts with, and the getter replaces it
        /// with an address built from the user name.
        /// </summary>
        const string defaultEmailAddress = "User@mailhost.example";

        public override string ToString()
        {
            return Locale.GetString("שרת דואר");
        }

        public override string Caption
		{
			get { return ToString(); }
			// The setter ignores its value, so Caption always follows ToString.
			set { }
		}

        /// <summary>
        /// The starting value equals the DefaultValue attribute, so a new object begins at its
        /// declared default.
        /// </summary>
        string m_Address = "mailhost.example";
        [GlobalizedDisplayName("כתובת שרת")]
        [GlobalizedCategory("Properties")]
        [DefaultValue("mailhost.example")]
        [Saveable]
        [AceObjectImage("Solvelin.Ace.UI.Resources.server.png;Mzi")]
        public string Address
        {
            get { return m_Address; }
            set
            {
                // Equal assignments return early. The setter has no other side effect, so the
                // check only skips a redundant write.
                if (value == m_Address)
                    return;
                m_Address = value;
            }
        }

        string m_UserName;
        [GlobalizedDisplayName("שם משתמש")]
        [GlobalizedCategory("Properties")]
        [DefaultValue("")]
        [Saveable]
        [AceObjectImage("Solvelin.Ace.UI.Resources.server.png;Mzi")]
        public string UserName
        {
            get { return m_UserName; }
            set
            {
                if (value == m_UserName)
                    return;
                m_UserName = value;
            }
        }

        string m_Password;
        [GlobalizedDisplayName("סיסמה")]
        [GlobalizedCategory("Properties")]
        [DefaultValue("")]
        [ PasswordPropertyText(true)]
        [Saveable]
        [AceObjectImage("Solvelin.Ace.UI.Resources.server.png;Mzi")]
        public string Password
        {
            get { return m_Password; }
            set
            {
                if (value == m_Password)
                    return;
                m_Password = value;
            }
        }

        string m_EmailAdress = "User@mailhost.example";
        [GlobalizedDisplayName("כתובת דואר אלקטרוני")]
        [GlobalizedCategory("Properties")]
        [DefaultValue(defaultEmailAddress)]
        [Saveable]
        [AceObjectImage("Solvelin.Ace.UI.Resources.server.png;Mzi")]
        public string EmailAdress
        {
            get
            {
                if (defaultEmailAddress == m_EmailAdress)
                    return System.Windows.Forms.SystemInformation.UserName + "@mailhost.example";
                return m_EmailAdress;
            }
            set
            {
                if (value == m_EmailAdress)
                    return;
                m_EmailAdress = value;
            }
        }
    }
}
