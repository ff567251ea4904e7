/*
 * Checks core-backed work against the local core server. A user parameter is created and then
 * found in the core's parameter XML and through a second helper. A trade curve is fitted and
 * checked with the least-squares conditions. A cluster query string is built from two items,
 * parsed and printed back unchanged.
 */
using System;
using System.Xml;
using Lanralin.Core;
using Lanralin.Core.Curve;
using Lanralin.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class CoreTests
	{
		[Fact]
		public void UserParameterCreatedIsReturnedByTheCore()
		{
			App.Start();
			ParamTreeHelper helper = ParamTreeHelper.Instance;
			helper.UpdateParametersTreeXml();
			string id = "utest" + Guid.NewGuid().ToString("N").Substring(0, 6);

			Assert.True(helper.CreateUserParam(id.ToUpper(), "Test rate", "3.25"));
			// The id was created in upper case, and the same id in lower case is refused. The
			// XPath below then finds the lower-case id.
			Assert.False(helper.CreateUserParam(id, "Again", "1"));

			XmlDocument core = new XmlDocument();
			core.LoadXml(CoreClient.Instance.GetParams());
			Assert.NotNull(core.SelectSingleNode("/tree/calc[@id='userparams']/param[@id='" + id + "']"));

			// A new helper reads the tree afresh, so the values must come from the core and not
			// from the first helper.
			ParamTreeHelper other = new ParamTreeHelper();
			other.UpdateParametersTreeXml();
			string name, value;
			Assert.True(other.GetUserParamValues(id, out name, out value));
			Assert.Equal("Test rate", name);
			Assert.Equal("3.25", value);
		}

		[Fact]
		public void TradeCurveIsFittedOverTheGalilBonds()
		{
			App.Start();
			CurveDataManager.Instance.CoreClient = CoreClient.Instance;
			TradeCurveMath curve = new TradeCurveMath(600000101,
				CurveDataManager.Instance.GroupCodeToClusterString(600000101), CoreClient.Instance);

			Assert.True(curve.CalculateCurv());
			Assert.Equal(4, curve.TradePoints.Count);
			double a = curve.CurveFormula.aCurv, b = curve.CurveFormula.bCurv;
			Assert.NotEqual(0, b);
			// Least squares of yield on ln(duration): the residuals sum to 0 and do not lean with ln(x).
			double sum = 0, lean = 0;
			foreach (CurveTradeItemInfo p in curve.TradePoints)
			{
				double r = p.Yield - a - b * Math.Log(p.XValue);
				sum += r;
				lean += r * Math.Log(p.XValue);
			}
			Assert.InRange(sum, -1e-6, 1e-6);
			Assert.InRange(lean, -1e-6, 1e-6);
			// Each coefficient is printed with up to four decimals, so 1.23456 prints as 1.2346
			// and 2.5 as 2.5.
			Assert.Equal(string.Format("{0:0.####} + ln(x) * {1:0.####}", a, b), curve.GetCurveString());
			curve.UnRegisterCluster();
		}

		[Fact]
		public void RatesClusterStringIsParsedAndPrintedBack()
		{
			App.Start();
			ItemInfoList items = new ItemInfoList();
			items.Add(CoreClient.Instance.GetItemInfo("1135912", ""));
			items.Add(CoreClient.Instance.GetItemInfo("1140847", ""));
			// RatesCluster is internal: ItemChooser makes one for its search results.
			Type type = typeof(ItemChooser).Assembly.GetType("Solvelin.Ace.UI.RatesCluster");
			object all = Enum.Parse(type.GetNestedType("RatesType"), "All");
			string built;
			using (ItemChooser chooser = new ItemChooser())
			{
				object rates = Activator.CreateInstance(type, CoreClient.Instance, chooser, all);
				type.GetMethod("Set").Invoke(rates, new object[] { items, all });
				ClientCluster cluster = (ClientCluster)type.GetProperty("Cluster").GetValue(rates, null);
				built = cluster.ToString();
				CoreClient.Instance.UnRegisterCluster(cluster);
			}
			Assert.Equal("select last_known,percentchange from 1135912+1140847 headers none,nototal", built);

			Cluster parsed = new Cluster(CoreClient.Instance);
			parsed.Parse(built);
			Assert.Equal(2, parsed.Columns.Count);
			Assert.Equal(3, parsed.Elements.Count);
			// With Query cleared, ToString has to rebuild the text from the parsed columns and
			// elements, and it must match the original.
			parsed.Query = null;
			Assert.Equal(built, parsed.ToString());
		}
	}
}
