using System;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Marks an improved UI which separates between advanced parameters and common.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
	public class MultiTabAttribute :Attribute
	{
		/// <summary>
		/// Carries no data; its presence on a class is the whole marker.
		/// </summary>
		public MultiTabAttribute()
		{
		}
	}
}
