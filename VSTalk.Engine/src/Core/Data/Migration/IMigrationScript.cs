using Community.CsharpSqlite.SQLiteClient;

namespace VSTalk.Engine.Core.Data.Migration
{
    /// <summary>
    /// One schema step; it opens and closes the connection itself.
    /// </summary>
    public interface IMigrationScript
    {
        void Apply(SqliteConnection connection);
    }
}
