/*
 * Waits for the AceMessagesManager singleton to become Active, then registers stub listeners for
 * source "1" with the text "bond". It polls what arrives: one matching message, a limited retry
 * rate for a listener that throws, and removal of a listener while the service client is aborted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Lanralin.Message;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class MessagesTests
	{
		/// <summary>
		/// A listener as AceMessagesControl is one: it keeps the request id and the messages it is sent.
		/// </summary>
		class Listener : IAceMessagesListener
		{
			/// <summary>
			/// Refreshes is locked on write and on read because refreshes arrive while the test
			/// thread polls the list.
			/// </summary>
			public readonly List<List<LanralinMessage>> Refreshes = new List<List<LanralinMessage>>();
			public string MessagesRequestId { get; set; }
			public bool TotalRefreshRequest { get; set; }
			/// <summary>
			/// When Fails is set, the refresh is recorded first and then throws, so each attempt is
			/// still counted.
			/// </summary>
			public bool Fails;

			public void OnMessagesRefresh(List<LanralinMessage> messages)
			{
				lock (Refreshes)
					Refreshes.Add(messages);
				if (Fails)
					throw new InvalidOperationException("refresh failed");
			}

			public void OnMessageHtmlTextReceived(LanralinMessage message, string text)
			{
			}
		}

		[Fact]
		public void ManagerSendsTheMessagesOfASourceThatPassTheFilter()
		{
			App.Start();
			AceMessagesManager manager = AceMessagesManager.Instance;
			Stopwatch watch = Stopwatch.StartNew();
			// One stopwatch covers both waits: up to 15 s for Active, then until 30 s in total for
			// the first refresh.
			while (manager.State != AceMessagesManagerState.Active && watch.ElapsedMilliseconds < 15000)
				Thread.Sleep(50);
			Assert.Equal(AceMessagesManagerState.Active, manager.State);
			AceMessageSource source = manager.GetMessageSource("1");
			Assert.Equal("news.rss", System.IO.Path.GetFileName(source.Url));

			Listener listener = new Listener { TotalRefreshRequest = true };
			manager.RegisterMessagesListener(listener, new LanralinMessageRequest(LanralinTypeServer.UserSources,
				new[] { "1" }, int.MaxValue, 10, LanralinReadState.All, null, "bond"));
			try
			{
				while (listener.Refreshes.Count == 0 && watch.ElapsedMilliseconds < 30000)
					Thread.Sleep(50);
				List<LanralinMessage> messages;
				lock (listener.Refreshes)
					messages = listener.Refreshes[0];
				// Exactly one message of source "1" passes the "bond" request.
				LanralinMessage message = Assert.Single(messages);
				Assert.Equal("הנפקת אג\"ח חדשה", message.Subject);
				Assert.Equal(1, message.SourceId);
				Assert.Equal(LanralinMessageLevel.Critical, message.Level);

				// A listener whose refresh fails is polled again only after the wait; a second source
				// may share a caption with the first.
				Listener failing = new Listener { TotalRefreshRequest = true, Fails = true };
				manager.RegisterMessagesListener(failing, new LanralinMessageRequest(LanralinTypeServer.UserSources,
					new[] { "1" }, int.MaxValue, 10, LanralinReadState.All, null, "bond"));
				Thread.Sleep(2500);
				manager.UnRegisterMessagesListener(failing);
				// Over a 2.5 s window, a listener that throws every time gets between 1 and 4
				// refreshes.
				Assert.InRange(failing.Refreshes.Count, 1, 4);
				// A second source may repeat the first one's caption and URL; it is deleted at
				// once.
				AceMessageSource twin = manager.AddSource(source.Caption, source.Url);
				Assert.NotNull(twin);
				manager.DeleteSource(twin);

				// A listener that leaves while the service is cut off is still removed.
				AlertUi.Field<MessageServiceClient>(manager, "m_ServiceClient").Abort();
				manager.UnRegisterMessagesListener(listener);
				Assert.False(AlertUi.Field<Dictionary<IAceMessagesListener, LanralinMessageRequest>>(manager, "m_MessagesListeners").ContainsKey(listener));
			}
			finally
			{
				// Unregistering here still runs if an assertion above fails.
				manager.UnRegisterMessagesListener(listener);
			}
		}
	}
}
