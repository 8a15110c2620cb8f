// Stand-in for System.Data.OleDb, whose Jet and ACE providers only Windows has: it opens the
// SQLite file that the connection string's Data Source names, whatever its Provider, through
// Mono.Data.Sqlite, with only the calls that Helper makes.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            string file = Regex.Match(connectionString, "Data Source=([^;]*)").Groups[1].Value;
            Connection = new SqliteConnection("Data Source=" + file);
        }

        public void Open() => Connection.Open();

        public void Dispose() => Connection.Dispose();
    }

    public class OleDbCommand
    {
        private readonly SqliteCommand command;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            command = new SqliteCommand(cmdText, connection.Connection);
        }

        public int ExecuteNonQuery() => command.ExecuteNonQuery();

        public OleDbDataReader ExecuteReader(CommandBehavior behavior) => new OleDbDataReader(command.ExecuteReader(behavior));
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public object this[string name] => reader[name];

        public bool Read() => reader.Read();

        public void Close() => reader.Close();
    }
}
