namespace Solvelin.Ace.Util
{
	/// <summary>
	/// Texts of the user interface, given in the program's own language. No translation tables
	/// exist, so a text is shown as it is given.
	/// </summary>
	public static class Locale
	{
		public static string GetString(string text)
		{
			return text;
		}
	}
}
