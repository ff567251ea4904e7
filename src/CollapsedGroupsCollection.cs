/*
 * An AceCollection of strings, marked to be saved as an element.
 */
namespace Solvelin.Ace.UI
{
	[SaveAsElement()]
	public class CollapsedGroupsCollection: AceCollection<string>
	{
		public CollapsedGroupsCollection()
		{
		}
	}
}
