/*
 * Connection-dialog properties for SQLite. A connection counts as complete once a Data Source is
 * set, and Test opens and then disposes a real SQLiteConnection built from the full connection
 * string.
 */
using Microsoft.Data.ConnectionUI;
using System.Data.SQLite;
using Microsoft.Data.ConnectionUI.Dialog;

namespace Lanralin.Data.ConnectionUI
{
	public class SQLiteConnectionProperties : AdoDotNetConnectionProperties
	{
		public SQLiteConnectionProperties() : base("System.Data.SqlClient")
		{}

		#region Overriding 
			
		public override void Reset()
		{
			base.Reset();
		}

		public override bool IsComplete
		{
		    get
		    {
				string dataSource = this["Data Source"] as string;
				// A null or empty Data Source is the only thing that makes the properties
				// incomplete.
				if (string.IsNullOrEmpty(dataSource)) { return false; }

			    return true;
		    }
		}

		protected override string ToTestString()
		{
			return base.ConnectionStringBuilder.ConnectionString;
		}

		public override void Test()
		{
			string connectionString = this.ToTestString();
			SQLiteConnection conn = new SQLiteConnection();
			try
			{
				conn.ConnectionString = this.ToFullString();
				conn.Open();
			}
			catch (SQLiteException)
			{
				// Open failures reach the caller unchanged, and the finally block still disposes
				// the connection.
				throw;
			}
			finally
			{
				conn.Dispose();
			}
		}
		#endregion
	}
}
