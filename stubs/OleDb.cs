// Stand-in for the OLE DB provider: Mono's System.Data.OleDb only throws, and the Jet/Access
// provider exists only on Windows. These classes hold just the members that SelectionHandler
// calls and hand the work on to Mono.Data.Sqlite.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection connection;

		public OleDbConnection(String connectionString)
		{
			this.connection = new SqliteConnection(connectionString);
		}

		public void Open()
		{
			this.connection.Open();
		}

		public void Dispose()
		{
			this.connection.Dispose();
		}
	}

	public class OleDbCommand
	{
		private String commandText;

		public OleDbConnection Connection;

		public OleDbCommand(String commandText)
		{
			this.commandText = commandText;
		}

		public OleDbDataReader ExecuteReader()
		{
			// With no Connection set this throws NullReferenceException, unlike OleDbCommand,
			// which throws InvalidOperationException.
			SqliteCommand command = new SqliteCommand(this.commandText, this.Connection.connection);
			return new OleDbDataReader(command.ExecuteReader());
		}
	}

	public class OleDbDataReader : IDisposable
	{
		private SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public Int32 FieldCount
		{
			get { return this.reader.FieldCount; }
		}

		public String GetName(Int32 i)
		{
			return this.reader.GetName(i);
		}

		public Boolean Read()
		{
			return this.reader.Read();
		}

		public Object this[String name]
		{
			get { return this.reader[name]; }
		}

		public void Dispose()
		{
			this.reader.Dispose();
		}
	}
}
