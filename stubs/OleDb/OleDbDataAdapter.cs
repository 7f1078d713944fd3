// Stands in for System.Data.OleDb.OleDbDataAdapter (not implemented on Mono): fills a DataSet table
// from the translated query through MySqlConnector.
using MySqlConnector;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            selectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            using (var cmd = selectCommand.CreateCommand())
            using (var adapter = new MySqlDataAdapter(cmd))
                return adapter.Fill(dataSet, srcTable);
        }
    }
}
