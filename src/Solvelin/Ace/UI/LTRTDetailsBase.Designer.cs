namespace Solvelin.Ace.UI
{
	public partial class LTRTDetailsBase
	{
		/// <summary>
		/// Collects the real-time labels placed in the panel and binds those that have no item
		/// yet to the control's item, before the cluster columns are built from their fields.
		/// </summary>
		private void InitializeRTLables()
		{
			GetLTRTLabels();

			if (m_Item == null)
				return;

			foreach (LTRTLabel label in m_LTRTLabels)
			{
				if (label.Item == null)
					label.Item = m_Item;
			}
		}
	}
}
