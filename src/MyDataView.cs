/*
 * Wraps a DataView so that its int indexer reads rows in reverse. For example, with Count 5, index
 * 1 maps to row 3, and an index at or past Count yields null (or -1 from GridDisplayIndex).
 */
using System.Data;

namespace Solvelin.Ace.UI
{
	public class MyDataView : DataView
	{
		public MyDataView(DataTable dt) : base(dt)
		{ }

		//hack for data grid view display eccentricities
		public DataRowView this[int recIndex]
		{
			get
			{
				if (Count > recIndex)
				{
					return base[GridDisplayIndex(recIndex)];
				}
				else
				{
					return null;
				}
			}
		}


		public int GridDisplayIndex(int index)
		{

			if (Count > index)
			{
				return Count - index - 1;

			}
			else
			{
				return -1;

			}
		}
	}
}
