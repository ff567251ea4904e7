/*
 * Saves two items' name and last columns to a CSV file and checks the header and both rows.
 */
using System.IO;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class ExportTests
	{
		[Fact]
		public void ClusterValuesAreSavedAsCsv()
		{
			App.Start();
			Cluster cluster = new Cluster(CoreClient.Instance);
			cluster.Parse("select name,last from 629014+662577");
			string file = Path.GetTempFileName();
			Assert.True(AceBase.SaveToCSVFile(file, cluster));
			string csv = File.ReadAllText(file);
			File.Delete(file);
			string[] lines = csv.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);
			Assert.Equal("שם,שער", lines[0]);
			// A value containing a comma is written in quotes, so "5,650.00" stays one field.
			Assert.Equal("טבע,\"5,650.00\"", lines[1]);
			Assert.Equal("בנק הפועלים,\"3,520.00\"", lines[2]);
			// Mono's registry holds no uninstall entry of the add-in.
			Assert.False(ExcelAddInUtil.IsAddinInstalled());
		}
	}
}
