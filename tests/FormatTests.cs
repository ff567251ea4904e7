/*
 * Opens a CustomFormatDialog for a starting format, sample text and value type. It sets the
 * dialog's private controls, found by field name through ChooserTests.Get, and checks both the
 * built Format and the sample label.
 */
using System.Windows.Forms;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// J16: CustomFormatDialog builds a format string from its choices and previews a sample with it.
	/// </summary>
	public class FormatTests
	{
		[Fact]
		public void ChoicesBuildTheFormatAndItsPreview()
		{
			App.Start();
			using (var dialog = new CustomFormatDialog("#,##0.00", "-1234.5", typeof(double)))
			{
				dialog.Show();
				Application.DoEvents();
				Label sample = ChooserTests.Get<Label>(dialog, "m_SampleLabel");
				Assert.Equal("-1,234.50", sample.Text);

				ChooserTests.Get<NumericUpDown>(dialog, "m_NumDecimals").Value = 1;
				ChooserTests.Get<CheckBox>(dialog, "m_NumCommas").Checked = false;
				ChooserTests.Get<ListBox>(dialog, "m_NumTypeList").SelectedIndex = 1;
				ChooserTests.Get<CheckBox>(dialog, "m_ShowPlus").Checked = true;
				// Traced: one decimal gives "0.0", no commas gives "#0.0", list entry 1 wraps
				// negatives in parentheses, and the plus option prefixes the positive section.
				Assert.Equal("+#0.0;(#0.0)", dialog.Format);
				Assert.Equal("(1234.5)", sample.Text);

				// As a percentage the value is multiplied by 100.
				ChooserTests.Get<ListBox>(dialog, "m_ListBoxCellType").SelectedItem = "אחוזים";
				ChooserTests.Get<CheckBox>(dialog, "m_MultiBy100").Checked = true;
				Assert.Equal("+#0.0%;(#0.0)%", dialog.Format);
				// The "%" follows each section, and the sample -1234.5 times 100 shows as
				// "(123450.0)%".
				Assert.Equal("(123450.0)%", sample.Text);

				// General carries no pattern.
				ChooserTests.Get<ListBox>(dialog, "m_ListBoxCellType").SelectedItem = "כללי";
				// With the general type there is no pattern, so the sample shows its raw text
				// unchanged.
				Assert.Equal("", dialog.Format);
				Assert.Equal("-1234.5", sample.Text);
			}
		}

		[Fact]
		public void DateFormatIsFoundInTheDateList()
		{
			App.Start();
			using (var dialog = new CustomFormatDialog("dd/MM/yy", "2024-06-10", typeof(System.DateTime)))
			{
				dialog.Show();
				Application.DoEvents();
				Assert.Equal("תאריך", ChooserTests.Get<ListBox>(dialog, "m_ListBoxCellType").SelectedItem);
				Assert.Equal("dd/MM/yy", ChooserTests.Get<ListBox>(dialog, "m_DatesFmtList").SelectedValue);
				// The matching date entry is preselected, and the sample is rendered day first
				// with a two-digit year.
				Assert.Equal("10/06/24", ChooserTests.Get<Label>(dialog, "m_SampleLabel").Text);
			}
		}
	}
}
