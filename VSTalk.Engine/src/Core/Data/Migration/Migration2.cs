/*
 * Adds the contact_details table, which holds a JID, a hash, name, URL, birthday, free-text
 * details and a photo with its type, plus an index on (jid, hash), then sets the version row to 3.
 * It uses the same open, try, log-and-rethrow, close pattern as Migration1, and the version is
 * updated only after the table and index are created.
 */
using System;
using Community.CsharpSqlite.SQLiteClient;
using log4net;
using VSTalk.Logger;

namespace VSTalk.Engine.Core.Data.Migration
{
    public class Migration2 : IMigrationScript
    {
        static readonly ILog _log = LoggerFactory.Create(typeof (Migration2));

        private SqliteConnection _connection;

        public void Apply(SqliteConnection connection)
        {
            _connection = connection;
            _log.Info("Start updating db");

            _connection.Open();
            try
            {
                CreateVcard();
                SetupVersion();
            }
            catch (Exception ex)
            {
                _log.Fatal("Unexpected error", ex);
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }

        private void CreateVcard()
        {
            // The index covers jid and hash together, matching lookups by both; birthday is an
            // INTEGER column, not a date type.
            string sqlCreate = @"
CREATE TABLE contact_details (
id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
jid varchar(2048) NOT NULL,
hash varchar(2048) NOT NULL,
fullname varchar(2048) NULL,
url varchar(2048) NULL,
birthday INTEGER NULL,
details TEXT NULL,
photoType varchar(2048) NULL,
photoBin BLOB NULL
);
CREATE INDEX IX_contact_details ON contact_details(jid, hash)
";
            var sqlCmd = new SqliteCommand(sqlCreate, _connection);
            sqlCmd.ExecuteNonQuery();
        }

        private void SetupVersion()
        {
            // Sets every row of version to 3, the number after the 2 written by Migration1.
            string sqlCreate = @"update version set num = 3";
            var sqlCmd = new SqliteCommand(sqlCreate, _connection);
            sqlCmd.ExecuteNonQuery();
        }
    }
}
