/*
 * Makes pastes plain text: on a paste message with text on the clipboard, the clipboard is
 * replaced by that text alone before the base control pastes.
 */
using System.Windows.Forms;
using System.Diagnostics.Contracts;

namespace Solvelin.Ace.UI
{
	public class MyRichTextBox : RichTextBox
	{
		private const int WM_PASTE = 0x0302;
		public MyRichTextBox() : base() 
		{ }

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == WM_PASTE && Clipboard.ContainsText())
			{
				string text = (string)Clipboard.GetData("Text");
				if (text != null)
				{
					Clipboard.Clear();
					Clipboard.SetText(text);
				}
			}
			base.WndProc(ref m);
		}
	}
}
