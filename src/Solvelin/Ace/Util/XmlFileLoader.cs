using System.Xml;

namespace Solvelin.Ace.Util
{
	public static class XmlFileLoader
	{
		/// <summary>
		/// Reads an XML file; throws when it is missing or not well formed.
		/// </summary>
		public static XmlDocument Load(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			return doc;
		}

		/// <summary>
		/// Reads an XML file and loads the object from its document element.
		/// </summary>
		public static XmlDocument Load(string fileName, ISaveable target)
		{
			XmlDocument doc = Load(fileName);
			target.LoadFromElement(doc.DocumentElement);
			return doc;
		}
	}
}
