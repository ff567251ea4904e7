using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Lanralin.CoreClient;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	public class CommonDragArgs
	{
		public static DataObject MakeData(ItemList items, Context context = null)
		{
			DataObject dataObj = new DataObject();

			dataObj.SetData(typeof(ItemList), items);

			StringBuilder sb = new StringBuilder();
			// Caps the URL text and also sizes the byte buffer below.
			int totalUrlLength = 2000;
			string trunctedWarning = "trunctedWarning;";

			sb.Append("ace://url/");
			if (context != null)
			{
				sb.Append("context=");
				sb.Append("{");
				sb.Append(context.ToString());
				sb.Append("}");
				sb.Append("&");
			}
			sb.Append("itemlist=");
			foreach (Item item in items)
			{
				// Example: length 1980, symbol 10, marker 16 gives 2006 ≥ 2000, so the marker is
				// appended and the loop stops.
				if (sb.Length + item.FullSymbol.Length +
					trunctedWarning.Length >= totalUrlLength)
				{
					// URL is too long
					sb.Append(trunctedWarning);
					break;
				}

				sb.Append(item.FullSymbol);
				sb.Append(";");
			}

			string itemsUrlString = sb.ToString();
			itemsUrlString = itemsUrlString.TrimEnd(';'); // remove the last ";"

			byte[] urlAsciiBytes = Encoding.ASCII.GetBytes(itemsUrlString);
			// Bytes past the URL stay zero, so the stream is always zero-padded to 2000 bytes.
			byte[] tmpBytes = new byte[totalUrlLength];
			MemoryStream tmpMemoryStream = new MemoryStream(tmpBytes);
			tmpMemoryStream.Write(urlAsciiBytes, 0, urlAsciiBytes.Length);
			dataObj.SetData("UniformResourceLocator", tmpMemoryStream);

			Item itm = null;
			// For an empty list the Item format holds null and no text format is set.
			if (items.Count > 0)
			{
				itm = items[0];
			}
			dataObj.SetData(typeof(Item), itm);

			if (itm != null)
			{
				dataObj.SetData(DataFormats.Text, itm.Symbol);
			}

			if (context != null)
			{
				dataObj.SetData(typeof(Context), context);
			}

			return dataObj;

		}

		public static DataObject MakeData(Item item, Context context = null)
		{
			ItemList il = new ItemList();
			il.Add(item);
			return MakeData(il, context);
		}
	}
}
