// Stands in for System.Data.OleDb.OleDbCommand and OleDbParameterCollection (not implemented on
// Mono): runs the Access SQL the callers emit on MariaDB through MySqlConnector, translated by
// AccessSql; positional ? parameters are bound in the order they were added.
using System.Collections.Generic;
using MySqlConnector;

namespace System.Data.OleDb
{
    public class OleDbCommand : IDisposable
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (var cmd = CreateCommand())
                return cmd.ExecuteNonQuery();
        }

        /// <summary>The rows are read at once, so the connection is free for other commands while
        /// the reader is open, as OLE DB allows.</summary>
        public OleDbDataReader ExecuteReader()
        {
            using (var cmd = CreateCommand())
            using (var reader = cmd.ExecuteReader())
                return new OleDbDataReader(reader);
        }

        public void Dispose() { }

        internal MySqlCommand CreateCommand()
        {
            var cmd = new MySqlCommand(AccessSql.Translate(commandText, Parameters.Values.Count), connection.Inner);
            for (int i = 0; i < Parameters.Values.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, Parameters.Values[i]);
            return cmd;
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>OLE DB binds by position: the name is not used.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }
}
