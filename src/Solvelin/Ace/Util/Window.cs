using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.Util
{
	public static class Window
	{
		/// <summary>
		/// The index in Screen.AllScreens of the screen holding the point (the nearest screen when
		/// none holds it).
		/// </summary>
		public static int GetScreenId(Point point)
		{
			Screen screen = Screen.FromPoint(point);
			Screen[] screens = Screen.AllScreens;
			for (int i = 0; i < screens.Length; i++)
			{
				if (screens[i].DeviceName == screen.DeviceName)
					return i;
			}
			return 0;
		}

		/// <summary>
		/// The nearest container of the control of type T, or null.
		/// </summary>
		public static T GetParent<T>(Control control) where T : class
		{
			for (Control c = control == null ? null : control.Parent; c != null; c = c.Parent)
			{
				T t = c as T;
				if (t != null)
					return t;
			}
			return null;
		}
	}
}
