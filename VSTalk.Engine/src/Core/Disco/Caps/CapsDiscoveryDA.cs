/*
 * Stores and queries the capability cache in SQLite: whether a (node, hash, version) triple is
 * known, whether it has a given feature URI, and recording a triple with its features. Each public
 * method opens the connection itself, runs one command and closes it, so Init must have supplied
 * the connection first. RecordFeatures builds a temporary table str_arr from the feature list,
 * then inserts missing features, the caps row and the links in one command. Each insert is guarded
 * by NOT EXISTS, so repeating a call with the same data adds no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Community.CsharpSqlite.SQLiteClient;
using VSTalk.Engine.Core.Data;

namespace VSTalk.Engine.Core.Disco.Caps
{
    public class CapsDiscoveryDA : ICapsDiscoveryDA, IDataAccess
    {
        /// <summary>
        /// Set by Init; every query method opens and closes this same connection.
        /// </summary>
        private SqliteConnection _connection;

        public void Init(SqliteConnection connection)
        {
            _connection = connection;
        }

        public bool HasCaps(string node, string hash, string version)
        {
            _connection.Open();
            DbCommand command = _connection.CreateCommand();
            // exists(...) yields one row with 0 or 1, which GetBoolean reads as false or true.
            command.CommandText = @"
select exists(select 1 from caps_info where node=@p1 and hash=@p2 and version=@p3 limit 1)
";
            command.CommandType = CommandType.Text;
            command.Parameters.Add(new SqliteParameter("@p1", node));
            command.Parameters.Add(new SqliteParameter("@p2", hash));
            command.Parameters.Add(new SqliteParameter("@p3", version));
            var reader = command.ExecuteReader();
            reader.Read();
            bool has = reader.GetBoolean(0);
            _connection.Close();
            return has;
        }

        public void RecordFeatures(string node, string hash, string version, IList<string> features)
        {
            _connection.Open();
            DbCommand command = _connection.CreateCommand();
            // Here @p2 is version and @p3 is hash, the reverse of HasCaps; the SQL below uses that
            // order. The caps_info row is inserted even when features is empty, so HasCaps returns
            // true afterwards. The JOIN has no ON clause and works as a cross join filtered by the
            // where clause, linking the triple to each listed feature not yet linked.
            command.CommandText = Array(features) + @"
insert into feature (uri)
select * FROM str_arr 
where NOT exists( SELECT 1 FROM feature f where f.uri = str_arr.item);

INSERT INTO caps_info(node, version, hash) 
select @p1, @p2, @p3
where not exists(SELECT 1 FROM caps_info WHERE node = @p1 and version = @p2 and hash= @p3);

insert INTO caps_to_feature(caps_info_id, feature_id) 
SELECT c.Id, f.Id FROM feature f JOIN caps_info c 
where f.uri in (select * FROM str_arr) and node = @p1 and version = @p2 and hash= @p3
and NOT exists(SELECT 1 FROM caps_to_feature cf WHERE cf.caps_info_id = c.id and cf.feature_id = f.id);
";
            command.Parameters.Add(new SqliteParameter("@p1", node));
            command.Parameters.Add(new SqliteParameter("@p2", version));
            command.Parameters.Add(new SqliteParameter("@p3", hash));
            // Named @i0, @i1, ... in list order, matching the names Array writes into the SQL.
            for(int i=0;i<features.Count; i++)
            {
                command.Parameters.Add(new SqliteParameter("@i" + i , features[i]));
            }
            command.ExecuteNonQuery();
            _connection.Close();
        }

        private string Array(IList<string> param)
        {
            if(param.Count == 0)
            {
                return "CREATE TEMP TABLE str_arr (item varchar(2048));";
            }
            return string.Format("CREATE TEMP TABLE str_arr AS select * from ({0});", string.Join("UNION ALL", param.Select((s, i) => i == 0 ? string.Format(" SELECT @i{0} as item ", i) : string.Format(" SELECT @i{0} ", i))));
        }

        public bool HasFeature(string node, string hash, string version, string uri)
        {
            _connection.Open();
            DbCommand command = _connection.CreateCommand();
            command.CommandText = @"
select exists(select 1 
from caps_info i
join caps_to_feature cf on i.id = cf.caps_info_id
join feature f on f.id = cf.feature_id
where i.node=@p1 and i.hash=@p2 and i.version=@p3 and f.uri=@p4 limit 1)
";
            command.CommandType = CommandType.Text;
            command.Parameters.Add(new SqliteParameter("@p1", node));
            command.Parameters.Add(new SqliteParameter("@p2", hash));
            command.Parameters.Add(new SqliteParameter("@p3", version));
            command.Parameters.Add(new SqliteParameter("@p4", uri));
            var reader = command.ExecuteReader();
            // The exists query always returns exactly one row, so Read moves onto it.
            reader.Read();
            bool has = reader.GetBoolean(0);
            _connection.Close();
            return has;
        }
    }
}
