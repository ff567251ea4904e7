/*
 * Shows a modal, right-to-left message box and returns the button the user pressed. Every Show
 * overload passes its missing arguments to the full Show. That method formats the text, builds a
 * MessageForm and reads its Result after ShowDialog returns. MessageForm creates one button per
 * result from GetResults and captions it with GetText or with caller-supplied texts. Clicking a
 * button stores its result and closes the dialog. ShowAnnoying takes the same path but plays a
 * sound, keeps the dialog topmost and passes no owner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Solvelin.Ace
{
	public enum AceMessageBoxButtons
	{
		OK,
		OKCancel,
		YesNo,
		AbortRetryIgnore,
	}

	public enum AceMessageBoxResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No,
		Abort,
		Retry,
		Ignore,
	}

	/// <summary>
	/// The application's message box: a right-to-left dialog with a caption, a text (formatted
	/// with the arguments, when there are any) and a set of buttons, returning the button pressed.
	/// </summary>
	public static class AceMessageBox
	{
		public static AceMessageBoxResult Show(string caption, string text, params object[] args)
		{
			return Show(null, AceMessageBoxButtons.OK, null, AceMessageBoxResult.OK, caption, text, args);
		}

		public static AceMessageBoxResult Show(IWin32Window owner, string caption, string text, params object[] args)
		{
			return Show(owner, AceMessageBoxButtons.OK, null, AceMessageBoxResult.OK, caption, text, args);
		}

		public static AceMessageBoxResult Show(AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult,
			string caption, string text, params object[] args)
		{
			return Show(null, buttons, null, defaultResult, caption, text, args);
		}

		public static AceMessageBoxResult Show(IWin32Window owner, AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult,
			string caption, string text, params object[] args)
		{
			return Show(owner, buttons, null, defaultResult, caption, text, args);
		}

		/// <summary>
		/// buttonTexts, when given, names the buttons from the last one backwards (the first text is
		/// the last button, e.g. Ignore of AbortRetryIgnore); buttons left without a text are not shown.
		/// </summary>
		public static AceMessageBoxResult Show(IWin32Window owner, AceMessageBoxButtons buttons, string[] buttonTexts,
			AceMessageBoxResult defaultResult, string caption, string text, params object[] args)
		{
			// Result is a plain field, so it can still be read after the dialog closes and before
			// the using block disposes the form.
			using (MessageForm form = new MessageForm(buttons, buttonTexts, defaultResult, caption, Format(text, args)))
			{
				form.ShowDialog(owner);
				return form.Result;
			}
		}

		/// <summary>
		/// Like Show, with a warning sound and the dialog kept above all other windows.
		/// </summary>
		public static AceMessageBoxResult ShowAnnoying(AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult,
			string caption, string text, params object[] args)
		{
			using (MessageForm form = new MessageForm(buttons, null, defaultResult, caption, Format(text, args)))
			{
				form.TopMost = true;
				SystemSounds.Exclamation.Play();
				form.ShowDialog();
				return form.Result;
			}
		}

		static string Format(string text, object[] args)
		{
			// With no arguments the text is not formatted, so braces in it are shown as written
			// and cannot make string.Format throw.
			if (text == null || args == null || args.Length == 0)
				return text;
			return string.Format(text, args);
		}

		/// <summary>
		/// The default case covers OK and any value outside the enum, which gives a single OK
		/// button.
		/// </summary>
		static AceMessageBoxResult[] GetResults(AceMessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case AceMessageBoxButtons.OKCancel:
					return new AceMessageBoxResult[] { AceMessageBoxResult.OK, AceMessageBoxResult.Cancel };
				case AceMessageBoxButtons.YesNo:
					return new AceMessageBoxResult[] { AceMessageBoxResult.Yes, AceMessageBoxResult.No };
				case AceMessageBoxButtons.AbortRetryIgnore:
					return new AceMessageBoxResult[] { AceMessageBoxResult.Abort, AceMessageBoxResult.Retry, AceMessageBoxResult.Ignore };
				default:
					return new AceMessageBoxResult[] { AceMessageBoxResult.OK };
			}
		}

		/// <summary>
		/// Any result without a caption of its own, such as None, falls back to its enum name.
		/// </summary>
		static string GetText(AceMessageBoxResult result)
		{
			switch (result)
			{
				case AceMessageBoxResult.OK: return "אישור";
				case AceMessageBoxResult.Cancel: return "ביטול";
				case AceMessageBoxResult.Yes: return "כן";
				case AceMessageBoxResult.No: return "לא";
				case AceMessageBoxResult.Abort: return "בטל";
				case AceMessageBoxResult.Retry: return "נסה שוב";
				case AceMessageBoxResult.Ignore: return "התעלם";
				default: return result.ToString();
			}
		}

		class MessageForm : Form
		{
			/// <summary>
			/// This stays None when the dialog is closed without any button being clicked, for
			/// example through the window's close box.
			/// </summary>
			public AceMessageBoxResult Result = AceMessageBoxResult.None;

			public MessageForm(AceMessageBoxButtons buttons, string[] buttonTexts, AceMessageBoxResult defaultResult,
				string caption, string text)
			{
				Text = caption ?? string.Empty;
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = true;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				MinimizeBox = false;
				MaximizeBox = false;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.CenterParent;
				AutoSize = true;
				AutoSizeMode = AutoSizeMode.GrowAndShrink;
				Padding = new Padding(12);

				TableLayoutPanel table = new TableLayoutPanel();
				table.AutoSize = true;
				table.ColumnCount = 1;
				table.RowCount = 2;
				table.Dock = DockStyle.Fill;

				Label label = new Label();
				label.AutoSize = true;
				// A height of 0 leaves the height unlimited, so long text wraps at 480 pixels and
				// grows downward.
				label.MaximumSize = new Size(480, 0);
				label.Text = text ?? string.Empty;
				label.Margin = new Padding(0, 0, 0, 12);
				table.Controls.Add(label, 0, 0);

				FlowLayoutPanel panel = new FlowLayoutPanel();
				panel.AutoSize = true;
				panel.Anchor = AnchorStyles.None;
				panel.FlowDirection = FlowDirection.LeftToRight;
				table.Controls.Add(panel, 0, 1);
				Controls.Add(table);

				AceMessageBoxResult[] results = GetResults(buttons);
				List<Button> shown = new List<Button>();
				for (int i = 0; i < results.Length; i++)
				{
					string buttonText = GetText(results[i]);
					if (buttonTexts != null)
					{
						// For AbortRetryIgnore with texts {"A","B"}: Abort gets t=2, which is
						// beyond the array, so it is skipped. Retry gets t=1 and shows "B", and
						// Ignore gets t=0 and shows "A".
						int t = results.Length - 1 - i;
						if (t >= buttonTexts.Length)
							continue;
						buttonText = buttonTexts[t];
					}
					Button button = new Button();
					button.AutoSize = true;
					button.Text = buttonText;
					// Copying the result into a variable local to the iteration gives each click
					// handler its own value, not the last one in the loop.
					AceMessageBoxResult result = results[i];
					button.Click += delegate { Result = result; Close(); };
					panel.Controls.Add(button);
					shown.Add(button);
					if (result == defaultResult)
						AcceptButton = button;
					// Escape presses Cancel or No, or the only button of an OK box.
					// AbortRetryIgnore has no cancel button.
					if (result == AceMessageBoxResult.Cancel || result == AceMessageBoxResult.No
						|| (results.Length == 1))
						CancelButton = button;
				}
				// When defaultResult matches no shown button, for example None or a button left
				// without a text, the first shown button becomes the default.
				if (AcceptButton == null && shown.Count > 0)
					AcceptButton = shown[0];
				// Giving the default button focus means Enter presses it as soon as the dialog
				// opens.
				if (AcceptButton is Button)
					ActiveControl = (Button)AcceptButton;
			}
		}
	}
}
