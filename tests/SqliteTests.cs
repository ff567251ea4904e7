/*
 * Checks that SQLiteConnectionProperties becomes complete once a Data Source is set, and that Test
 * succeeds on a real SQLite file. Test must throw SQLiteException for a plain text file and for a
 * path inside a missing folder. All files live in a fresh temporary folder named with a GUID.
 */
using System.Data.SQLite;
using System.IO;
using Lanralin.Data.ConnectionUI;
using Xunit;

namespace Workstation.Tests
{
	public class SqliteTests
	{
		[Fact]
		public void ConnectionTestOpensASqliteFileAndFailsOnABadOne()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sqlite-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string db = Path.Combine(dir, "good.db");
			using (SQLiteConnection c = new SQLiteConnection("Data Source=" + db))
			{
				c.Open();
				using (var cmd = c.CreateCommand())
				{
					// Creating a table gives the file real database content instead of leaving it
					// empty.
					cmd.CommandText = "create table t (x int)";
					cmd.ExecuteNonQuery();
				}
			}
			SQLiteConnectionProperties props = new SQLiteConnectionProperties();
			Assert.False(props.IsComplete);
			props["Data Source"] = db;
			Assert.True(props.IsComplete);
			props.Test();

			string bad = Path.Combine(dir, "bad.db");
			File.WriteAllText(bad, "this is not a database file, only text that is long enough to fill a header");
			props["Data Source"] = bad;
			Assert.Throws<SQLiteException>(() => props.Test());
			props["Data Source"] = Path.Combine(dir, "no-such-folder", "x.db");
			Assert.Throws<SQLiteException>(() => props.Test());
			// The folder is removed only when every assert above has passed.
			Directory.Delete(dir, true);
		}
	}
}
