/*
 * Prepares a SQLite database file and hands its single connection to data-access objects.
 * Construction brings the schema up to date: it reads the stored version, applies the migration
 * keyed by it, and repeats until no migration matches the version read.
 */
using System;
using System.Collections.Generic;
using Community.CsharpSqlite.SQLiteClient;
using VSTalk.Engine.Core.Data.Migration;

namespace VSTalk.Engine.Core.Data
{
    public interface IDataAccess
    {
        void Init(SqliteConnection connection);
    }

    public interface IDatabaseManager
    {
        void RegisterDA(IDataAccess dataAccess);
    }

    /// <summary>
    /// Opens the SQLite file, creates version 1 when it is new, applies the migration script of each
    /// version in turn and hands its connection, closed, to every registered data access.
    /// </summary>
    public class DatabaseManager : IDatabaseManager
    {
        private readonly SqliteConnection _connection;

        private readonly IDictionary<int, IMigrationScript> _migrations = new Dictionary<int, IMigrationScript>
            {
                {1, new Migration1()},
                {2, new Migration2()}
            };

        public DatabaseManager(string path)
        {
            _connection = new SqliteConnection("Data Source=" + path);
            IMigrationScript script;
            // Each script must change the stored version, or the same script is found again. For
            // example, a new file reads 1 and Migration1 runs; if it stores 2, Migration2 runs; a
            // version with no entry, such as 3, ends the loop.
            while (_migrations.TryGetValue(ReadVersion(), out script))
            {
                script.Apply(_connection);
            }
        }

        private int ReadVersion()
        {
            _connection.Open();
            try
            {
                new SqliteCommand(@"
CREATE TABLE IF NOT EXISTS version (num int NOT NULL);
INSERT INTO version (num) SELECT 1 WHERE NOT EXISTS (SELECT 1 FROM version)", _connection).ExecuteNonQuery();
                // The insert only fills an empty table, so a new file starts at version 1. The
                // connection is closed in finally, so scripts and data accesses receive it closed.
                return Convert.ToInt32(new SqliteCommand("select num from version", _connection).ExecuteScalar());
            }
            finally
            {
                _connection.Close();
            }
        }

        public void RegisterDA(IDataAccess dataAccess)
        {
            dataAccess.Init(_connection);
        }
    }
}
