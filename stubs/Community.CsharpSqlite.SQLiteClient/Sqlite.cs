// Stand-in for Community.CsharpSqlite.SQLiteClient (not served by NuGet): hands on to
// Microsoft.Data.Sqlite, without connection pooling, so that closing a connection really closes it.
namespace Community.CsharpSqlite.SQLiteClient
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(connectionString + ";Pooling=False")
        {
        }
    }

    public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
    {
        public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection)
        {
        }
    }

    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        public SqliteParameter(string name, object value) : base(name, value)
        {
        }
    }
}
