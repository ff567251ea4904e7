/*
 * Lazily builds, once per process, the SQLite data source and data provider used by the connection
 * dialog. The two static getters refer to each other: the source adds the provider to its list,
 * and the provider lists the source's name as a supported object and maps the default form key to
 * SQLiteConnectionUIControl.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.ConnectionUI;
using System.Data.SQLite;


namespace Lanralin.Data.ConnectionUI
{
	public class SqLite
	{
		#region Fields
		private static DataSource m_sqliteDataSource = null;
		private static DataProvider m_SqLiteDataProvider = null;
		#endregion

		#region Constructors
		public SqLite()
		{
		}
		#endregion

		public static DataSource SqLiteDataSource
		{
			get
			{
				if (m_sqliteDataSource == null)
				{
					// The field is set before the provider getter runs, because that getter reads
					// SqLiteDataSource back. Assigning first lets that read return instead of
					// building another source.
					m_sqliteDataSource = new DataSource("SQLite", "SqLite Database");
					m_sqliteDataSource.Providers.Add(SqLiteDataProvider);
				}
				return m_sqliteDataSource;
			}
		}

		public static DataProvider SqLiteDataProvider
		{ 
			get
			{
				if (m_SqLiteDataProvider == null)
				{
					var supportedObjectsByType = new Dictionary<string, string>();
					supportedObjectsByType.Add(SqLite.SqLiteDataSource.Name, SqLite.SqLiteDataSource.DisplayName);
					var forms =new Dictionary<string, Type>();
					forms.Add(string.Empty, typeof(SQLiteConnectionUIControl));
					m_SqLiteDataProvider = new DataProvider("System.Data.SQLight",
						".NET Framework Data Provider for SQLite", "SqLiteClient",
						".NET Framework Data Provider for SQLite", typeof(SQLiteConnection), 
						supportedObjectsByType, forms, typeof(SQLiteConnectionProperties));
				}

				return m_SqLiteDataProvider;

			}
		}
	}
}
