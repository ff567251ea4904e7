/*
 * Reports problems to the user in a modal message box with an exclamation icon, writing each one
 * to Logger first. The text comes from string.Format rules applied to textfmt and args. A null or
 * empty textfmt leaves the text null in the error and warning variants.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Lanralin;

namespace Solvelin.Ace.UI
{
    public class SystemMessage
    {
        /// <summary>
        /// Logs the exception, then shows the formatted text, if any, on its own line followed by
        /// ex.Message. ex must not be null, because ex.Message is read.
        /// </summary>
        public static void PublishException(string caption, Exception ex, string textfmt, params object[] args)
        {
            string errorMessage = null;
            Logger.WriteException(ex, errorMessage);
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(textfmt))
            {
                // AppendFormat throws FormatException when textfmt refers past the given args, for
                // example "{1}" with one argument, and then no box is shown.
                builder.AppendFormat(textfmt, args);
                builder.AppendLine();
            }
            builder.Append(ex.Message);
            MessageBox.Show(builder.ToString(), caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Formats once, then logs the text as an error and shows the same text in the box.
        /// </summary>
        public static void PublishError(string caption, string textfmt, params object[] args)
        {
            string errorMessage = null;
            if (!string.IsNullOrEmpty(textfmt))
            {
                errorMessage = string.Format(textfmt, args);
            }
            Logger.WriteError(errorMessage);
            MessageBox.Show(errorMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Same as PublishError but logged as a warning; the box still uses the exclamation icon.
        /// </summary>
        public static void PublishWarring(string caption, string textfmt, params object[] args)
        {
            string errorMessage = null;
            if (!string.IsNullOrEmpty(textfmt))
            {
                errorMessage = string.Format(textfmt, args);
            }
            Logger.WriteWarning(errorMessage);
            MessageBox.Show(errorMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
