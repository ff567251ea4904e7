/*
 * Reads curve group definitions through the CurveDataManager singleton and checks HistCurveMath
 * formulas per group, period and yield kind. It checks the live parameters that
 * AceCurveMathManager fits, and that a changed user curve file causes a reread.
 */
using System;
using System.IO;
using Lanralin.Core.Curve;
using Lanralin.CoreClient;
using Xunit;

namespace Workstation.Tests
{
	public class CurveTests
	{
		[Fact]
		public void GroupsAreReadFromTheCurveFilesFittedLiveAndReadAgainWhenChanged()
		{
			App.Start();
			CurveDataManager data = CurveDataManager.Instance;
			data.CoreClient = CoreClient.Instance;
			Assert.True(data.ReadHistCurveFile());
			// Only 600000101 and 600000103 are arranged, yet 600000102 still maps to a cluster
			// string.
			Assert.Equal(new long[] { 600000101, 600000103 }, data.CurveGroupArrange.ToArray());
			Assert.Equal("גליל", data.GetCurveGroup(600000101).Caption);
			Assert.Equal("shahar+makam", data.GroupCodeToClusterString(600000102));

			HistCurveMath hist = new HistCurveMath(600000101, CurveYieldKind.Net, "week");
			// Period "week" gives a = 0.66, b = 0.33; clearing Period switches to the parameters
			// with a = 0.61.
			Assert.Equal(0.66, hist.CurveFormula.aCurv);
			Assert.Equal(0.33, hist.CurveFormula.bCurv);
			hist.Period = "";
			Assert.Equal(0.61, hist.CurveFormula.aCurv);
			int changes = 0;
			hist.DataChanged += (s, e) => changes++;
			// One GroupCode change raises DataChanged exactly once.
			hist.GroupCode = 600000103;
			Assert.Equal(1, changes);

			CurveFormulaInfo gross = AceCurveMathManager.Instance.GetGroupParams("600000101", CurveYieldKind.Gross);
			CurveFormulaInfo net = AceCurveMathManager.Instance.GetGroupParams("600000101", CurveYieldKind.Net);
			Assert.False(double.IsNaN(gross.aCurv) || double.IsNaN(gross.bCurv) || double.IsNaN(net.aCurv));
			Assert.NotEqual(0, gross.bCurv);
			Assert.NotEqual(gross.aCurv, net.aCurv);
			// An unknown group code yields null instead of NaN parameters.
			Assert.Null(AceCurveMathManager.Instance.GetGroupParams("999", CurveYieldKind.Gross));

			// An unchanged file is not read again; one changed on disk is.
			int updates = 0;
			// The handler is held in a variable so the finally block can detach it from the shared
			// manager.
			EventHandler counter = (s, e) => updates++;
			data.DataUpdated += counter;
			string user = Path.Combine(Environment.GetEnvironmentVariable("ACE_USERDATA"), "Curve");
			try
			{
				Assert.True(data.ReadHistCurveFile());
				Assert.Equal(0, updates);
				Directory.CreateDirectory(user);
				File.WriteAllText(Path.Combine(user, "m2kbndyc.sec"),
					"<xsecs_file><xsec code=\"600000103\" name=\"Shahar\"><prop name=\"yc_a_bruto\" value=\"4.125\"/>" +
					"<prop name=\"yc_b_bruto\" value=\"0.5\"/></xsec></xsecs_file>");
				// Rereading the unchanged files raised no DataUpdated; after the user file is
				// written, one reread raises exactly one.
				Assert.True(data.ReadHistCurveFile());
				Assert.Equal(1, updates);
				// Group 600000101 disappears because the user file defines only 600000103, and its
				// curve string is "a + ln(x) * b" with 4.125 and 0.5.
				Assert.Null(data.GetCurveGroup(600000101));
				Assert.Equal("4.125 + ln(x) * 0.5", new HistCurveMath(600000103, CurveYieldKind.Gross, null).GetCurveString());
			}
			finally
			{
				data.DataUpdated -= counter;
				// The user folder is removed and the files are read again so the singleton returns
				// to its first groups.
				if (Directory.Exists(user))
					Directory.Delete(user, true);
				data.ReadHistCurveFile();
			}
		}
	}
}
