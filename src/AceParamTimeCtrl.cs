using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Summary description for AceParamTimeCtrl.
	/// </summary>
	class AceParamTimeCtrl : AceParamDateTime
	{
		public AceParamTimeCtrl()
		{
		}

		/// <summary>
		/// Forwards to AceParamDateTime with its flag set to true.
		/// </summary>
		public AceParamTimeCtrl(Lanralin.Core.AlertParameter param)
			: base(param, true )
		{
		}
	}
}
