// Stand-in for the OleDb classes that SyveVia calls, where the Jet OLE DB provider does not exist
// (Mono's own System.Data.OleDb throws NotImplementedException). It keeps their names and hands
// the SQL as it is on to SQLite through Mono.Data.Sqlite; the database file is the one named by
// the connection string's "data source", and the provider part is ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private readonly string fileName;
        internal readonly SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            string dataSource = connectionString.Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .First(pair => pair[0].Trim().Equals("data source", StringComparison.OrdinalIgnoreCase))[1].Trim();
            fileName = dataSource.Replace('\\', Path.DirectorySeparatorChar);
            Connection = new SqliteConnection("Data Source=" + fileName);
        }

        /// <summary>Opening a file that does not exist fails, as it does with Jet.</summary>
        public void Open()
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Could not find file '" + fileName + "'.", fileName);
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>The name is not used: values are bound to the "?" marks in the order added, as OLE DB does.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>The first column of the first row, or null when there is no row.</summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand command = Prepare())
                return command.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
                return command.ExecuteNonQuery();
        }

        private SqliteCommand Prepare()
        {
            var command = new SqliteCommand(commandText, connection.Connection);
            foreach (object value in Parameters.Values)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }
    }
}
