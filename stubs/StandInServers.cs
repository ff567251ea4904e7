// Stand-in for the workstation's servers: starts the core's ticker, and the message service and
// broker stand-ins in this process, at the addresses the core's properties give (all on this machine).
using System;
using System.IO;
using Lanralin.CoreClient;
using Lanralin.Message;
using Toren.Client;

namespace Solvelin.Ace
{
	public static class StandInServers
	{
		static MessageServer s_Messages;
		static TorenServer s_Broker;

		/// <summary>
		/// The folder of the stand-ins' data files copied beside the program.
		/// </summary>
		public static string DataFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs"); }
		}

		/// <summary>
		/// Starts the message service and the broker where the core says they are, and the core
		/// stand-in's ticker, which moves prices every LANRALIN_CORE_TICKER milliseconds (1000 by
		/// default, 0 for none); the core itself is reached through CoreClient.Connect.
		/// </summary>
		public static void Start()
		{
			int period;
			if (!int.TryParse(Environment.GetEnvironmentVariable("LANRALIN_CORE_TICKER"), out period))
				period = 1000;
			if (period > 0)
				Lanralin.CoreServer.CoreServerHost.Open("localhost").StartTicker(period);
			if (s_Messages == null)
				s_Messages = MessageServer.Start(CoreClient.Instance.GetRssUrl(),
					Path.Combine(DataFolder, "MessageService", "MessageService.xml"),
					Path.Combine(Lanralin.AceFile.Instance.UserAppData, "messageservice.state"));
			if (s_Broker == null)
				s_Broker = TorenServer.Start(CoreClient.Instance.TorenUrl, Path.Combine(DataFolder, "Toren", "accounts.xml"));
		}
	}
}
