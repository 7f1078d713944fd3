/*
 * Wraps a single OLE DB connection. Open must be called with a connection string before Query or
 * Execute, each of which runs raw SQL text on it. Query hands back the open data reader for the
 * caller to consume, and Dispose releases the connection.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace renlatra.DB
{
    class DbConnection : IDisposable
    {
        OleDbConnection Connection;

        /// <summary>
        /// True only in the Open, Executing or Fetching states; Closed, Connecting, Broken or no
        /// connection at all give false.
        /// </summary>
        public bool Connected { get { return ( Connection != null && Connection.State != ConnectionState.Closed && Connection.State != ConnectionState.Connecting && Connection.State != ConnectionState.Broken ); } }

        public void Open(string conString)
        {
            Connection = new OleDbConnection(conString);
            Connection.Open();
        }

        public OleDbDataReader Query(string sql)
        {
            OleDbCommand cmd = new OleDbCommand(sql, Connection);
            return cmd.ExecuteReader();
        }

        public int Execute(string sql)
        {
            OleDbCommand cmd = new OleDbCommand(sql, Connection);
            return cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            this.Connection.Dispose();
        }
    }
}
