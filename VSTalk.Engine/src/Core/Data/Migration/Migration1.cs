/*
 * Creates the three tables that cache service-discovery capabilities (caps_info, feature, and
 * caps_to_feature linking them), then sets the version row to 2. Apply stores the connection,
 * opens it, runs both steps in order, logs and rethrows any failure, and closes the connection
 * whether or not a step failed. Because SetupVersion runs only after CreateDiscoCache returns, a
 * failed table creation leaves the version number as it was.
 */
using System;
using Community.CsharpSqlite.SQLiteClient;
using log4net;
using VSTalk.Logger;

namespace VSTalk.Engine.Core.Data.Migration
{
    public class Migration1 : IMigrationScript
    {
        static readonly ILog _log = LoggerFactory.Create(typeof (Migration1));

        /// <summary>
        /// Set at the start of Apply so both private steps run on the connection Apply opened.
        /// </summary>
        private SqliteConnection _connection;
        
        public void Apply(SqliteConnection connection)
        {
            _connection = connection;
            _log.Info("Start updating db");

            _connection.Open();
            try
            {
                CreateDiscoCache();
                SetupVersion();
            }
            catch(Exception ex)
            {
                _log.Fatal("Unexpected error", ex);
                throw;
            }
            finally
            {
                _connection.Close();
            }
        }

        private void SetupVersion()
        {
            // No where clause, so every row in the version table gets num = 2.
            string sqlCreate = @"update version set num = 2";
            var sqlCmd = new SqliteCommand(sqlCreate, _connection);
            sqlCmd.ExecuteNonQuery();
        }

        private void CreateDiscoCache()
        {
            // All three statements run as one command; feature.uri is UNIQUE, so each feature URI
            // is stored once and shared by caps sets through caps_to_feature rows.
            string sqlCreate = @"
CREATE TABLE caps_info (
id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
node varchar(2048) NULL,
version varchar(2048) NULL,
hash varchar(2048) NULL
);
CREATE TABLE feature (
id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
uri varchar(2048) UNIQUE NOT NULL
);
CREATE TABLE caps_to_feature (
id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
caps_info_id int NOT NULL,
feature_id int NOT NULL,
FOREIGN KEY (caps_info_id) REFERENCES caps_info(id),
FOREIGN KEY (feature_id) REFERENCES feature(id)
)";
            var sqlCmd = new SqliteCommand(sqlCreate, _connection);
            sqlCmd.ExecuteNonQuery();
        }
    }
}
