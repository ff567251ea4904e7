using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lanralin.CoreClient;
using Solvelin.AIEBrowser;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class ParameterTests
	{
		/// <summary>The symbol, name and value the editor showed when it opened.</summary>
		static string[] s_Shown;

		/// <summary>
		/// Runs show (a modal editor); each tick closes a message box, counting it, or fills the
		/// editor with the next step's symbol (null: the one shown), name and value and presses OK.
		/// </summary>
		static int Drive(Action show, params string[][] steps)
		{
			int step = 0, boxes = 0, idle = 0;
			using (Timer t = new Timer { Interval = 50 })
			{
				t.Tick += (s, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !(f is ParameterEditor));
					ParameterEditor editor = Application.OpenForms.OfType<ParameterEditor>().FirstOrDefault();
					if (box != null)
					{
						boxes++;
						box.Close();
					}
					else if (editor != null && step < steps.Length)
					{
						string[] v = steps[step++];
						Control[] boxes = { editor.Controls.Find("m_ParameterSymbol", true)[0], editor.Controls.Find("m_ParameterName", true)[0],
							editor.Controls.Find("m_ParameterValue", true)[0] };
						if (step == 1)
							s_Shown = boxes.Select(b => b.Text).ToArray();
						boxes[0].Text = v[0] ?? s_Shown[0];
						boxes[1].Text = v[1];
						boxes[2].Text = v[2];
						// Clicked after the tick returns, so the timer ticks on inside the message box.
						editor.BeginInvoke(new Action(((Button)editor.Controls.Find("m_OK", true)[0]).PerformClick));
					}
					else if (editor != null && ++idle > 40)
						editor.Close();
				};
				t.Start();
				show();
			}
			return boxes;
		}

		[Fact]
		public void ParameterEditorCreatesAndEditsAUserParameterAndRefusesBadSymbols()
		{
			App.Start();
			// A helper first used after the start connected, as ParamChooser's menu opens the editor.
			ParamTreeHelper helper = new ParamTreeHelper();
			int refused = Drive(() => ParameterEditor.Create(helper),
				new[] { "taxrate", "Taken", "1" },
				new[] { "bad symbol", "Spaced", "1" },
				new[] { null, "Spread", "1.5" });
			Assert.Equal(2, refused);
			// A new parameter's defaults: the next free user symbol, its name and 0.
			string symbol = s_Shown[0];
			Assert.Matches("^uparam[0-9]+$", symbol);
			Assert.Equal(new[] { "פרמטר משתמש " + symbol.Substring(6), "0" }, s_Shown.Skip(1));
			Assert.Equal("1.5", CoreClient.Instance.GetParamValue("", "userparams/" + symbol));
			Assert.Equal(0, Drive(() => ParameterEditor.Edit(helper, symbol), new[] { null, "Spread bp", "2.25" }));
			string header, value;
			Assert.True(helper.GetUserParamValues(symbol, out header, out value));
			Assert.Equal("Spread bp", header);
			Assert.Equal("2.25", CoreClient.Instance.GetParamValue("", "userparams/" + symbol));
		}

		[Fact]
		public void InfSetControlAddsAndActivatesAnInflationSet()
		{
			App.Start();
			InfSetControl control = (InfSetControl)MziControlHelper.OpenFloating(typeof(InfSetControl));
			using (Form host = control.FindForm())
			{
				Application.DoEvents();
				aiebrowser browser = (aiebrowser)typeof(WebBrowserControl)
					.GetField("browser_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
				Assert.Contains("/web/html/app.ace.infset.htm?", browser.Url);
				browser.RaiseHTMLNotify("ready");
				browser.RaiseHTMLNotify("{\"type\":\"infsetcmd\",\"data\":{\"id\":\"stress\",\"name\":\"Stress\",\"info\":\"add\"}}");
				Assert.Contains(CoreClient.Instance.GetInflationSets(), s => s == "stress,Stress");
				Assert.Contains(browser.EvaluatedScripts, s => s.Contains("oninfsetcmd") && s.Contains("add|"));

				browser.RaiseHTMLNotify("{\"type\":\"paramsset\",\"data\":[{\"name\":\"yearlyinf\",\"value\":\"4.5\",\"selkind\":\"\",\"infset\":\"stress\"}," +
					"{\"name\":\"inflation/infsetname\",\"value\":\"stress\",\"selkind\":\"\",\"infset\":\"\"}]}");
				Assert.Equal("stress", CoreClient.Instance.GetParamValue("", "inflation/infsetname"));
				Assert.Equal("4.5", CoreClient.Instance.GetParamValue("", "stress/yearlyinf"));
				browser.RaiseHTMLNotify("getinfsets");
				string list = browser.EvaluatedScripts.Last();
				Assert.Contains("ongetinfsets", list);
				Assert.Matches("\"id\":\"stress\",[^}]*\"selected\":true", list.Replace("\\\"", "\""));
				// infsetname amid the others is set under its full name, and each value comes back
				// with its own name.
				browser.RaiseHTMLNotify("{\"type\":\"paramsset\",\"data\":[{\"name\":\"nextmonthinf\",\"value\":\"0.9\",\"selkind\":\"\",\"infset\":\"stress\"}," +
					"{\"name\":\"infsetname\",\"value\":\"bursa\",\"selkind\":\"\",\"infset\":\"\"},{\"name\":\"yearlyinf\",\"value\":\"5.1\",\"selkind\":\"\",\"infset\":\"stress\"}]}");
				Assert.Equal("bursa", CoreClient.Instance.GetParamValue("", "inflation/infsetname"));
				Assert.Equal("0.9", CoreClient.Instance.GetParamValue("", "inflation/stress/nextmonthinf"));
				Assert.Contains("\"name\":\"yearlyinf\",\"value\":\"5.1\"", browser.EvaluatedScripts.Last().Replace("\\\"", "\""));

				browser.RaiseHTMLNotify("{\"type\":\"infsetcmd\",\"data\":{\"id\":\"stress\",\"name\":\"Stress\",\"info\":\"remove\"}}");
				Assert.DoesNotContain(CoreClient.Instance.GetInflationSets(), s => s.StartsWith("stress,"));
				browser.RaiseHTMLNotify("getinfsets");
				Assert.DoesNotContain("\"id\":\"stress\"", browser.EvaluatedScripts.Last().Replace("\\\"", "\""));
			}
		}
	}
}
