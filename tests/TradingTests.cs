/*
 * Exercises the TorenHelper singleton against a broker account. It places, changes and cancels an
 * order, whose calls answer "ok:<id>" or "err:<text>". It polls account record fields until the
 * broker's changes show up, and checks that a cleared URL leads to a reconnect.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class TradingTests
	{
		/// <summary>
		/// Reads once, then every 50 ms for up to 10 s, and returns the last value even when done
		/// never held, so the assertion shows what was read.
		/// </summary>
		static object WaitFor(Func<object> read, Func<object, bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			object value = read();
			while (!done(value) && watch.ElapsedMilliseconds < 10000)
			{
				Thread.Sleep(50);
				value = read();
			}
			return value;
		}

		[Fact]
		public void OrderIsAddedUpdatedAndCancelledOnTheBroker()
		{
			App.Start();
			TorenHelper toren = TorenHelper.Instance;
			Assert.True((bool)WaitFor(() => toren.Connected, c => (bool)c));
			Assert.Equal("חשבון ראשי", toren.GetAccount("1001").AccountName);
			// A fresh source name per run keeps records from earlier runs on account 1001 from
			// matching.
			string source = "tests-" + Guid.NewGuid().ToString("N");

			string added = toren.SubmitOrder(1001, "buy", "", "1135912", 100, 97.5m, source);
			Assert.StartsWith("ok:", added);
			// Skips the three-character "ok:" prefix, e.g. "ok:57" gives 57.
			int id = int.Parse(added.Substring(3));
			// The record appears only after a delay; its amount comes back as a double.
			Assert.Equal(100d, WaitFor(() => toren.GetAccountRecordFieldValue("1001", source, "orderamount"), v => v is double));
			Assert.Equal(id, toren.GetAccountRecordFieldValue("1001", source, "orderid"));
			// Both spellings of the field name resolve to the same order id.
			Assert.Equal(id, toren.GetAccountRecordFieldValue("1001", source, "OrderId"));

			Assert.Equal("ok:" + id, toren.UpdateOrder(1001, id, "buy", "", "1135912", 250, 97.6m, source));
			Assert.Equal(250d, WaitFor(() => toren.GetAccountRecordFieldValue("1001", source, "orderamount"), v => 250d.Equals(v)));

			Assert.Equal("ok:" + id, toren.CancelOrder(1001, id, "1135912"));
			Assert.Equal(false, WaitFor(() => toren.GetAccountRecordFieldValue("1001", source, "orderisactive"), v => false.Equals(v)));
			// Cancelling an order that is no longer active answers with "err:".
			Assert.StartsWith("err:", toren.CancelOrder(1001, id, "1135912"));
		}

		[Fact]
		public void RefusedOrderReturnsTheBrokersError()
		{
			App.Start();
			TorenHelper toren = TorenHelper.Instance;
			Assert.True((bool)WaitFor(() => toren.Connected, c => (bool)c));

			// The broker's refusal text is passed back after "err:".
			Assert.Equal("err:amount must be positive", toren.SubmitOrder(1001, "buy", "", "1135912", 0, 97.5m, "tests"));
			Assert.Equal("err:account 999 not found", toren.SubmitOrder(999, "buy", "", "1135912", 10, 97.5m, "tests"));

			// A connection that failed (no url kept) is made again by the periodic url check.
			typeof(TorenHelper).GetField("m_Url", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(toren, null);
			Assert.True(AlertUi.Until(() => toren.Available, 15000));
			Assert.True((bool)WaitFor(() => toren.Connected, c => (bool)c));
		}
	}
}
