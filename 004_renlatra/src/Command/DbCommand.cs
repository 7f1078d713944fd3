/*
 * Runs the DB command: it connects to an OLE DB source, then runs a query or a statement on that
 * connection. The connection is a static field, so it outlives a single command, and a later DB
 * call can query a connection that an earlier call opened. Prepare reads the three options and
 * needs at least one of them. Execute handles connect first, then refuses query or exec without a
 * live connection.
 */
using renlatra.DB;
using renlatra.IO;
using renlatra.Xml;
using System;
using System.Data.OleDb;
using System.Xml;

namespace renlatra.Command
{
  internal class DbCommand : BaseCommand
  {
    private static DbConnection Connection = new DbConnection();

    private CommandParam ConnectParam;
    private CommandParam QueryParam;
    private CommandParam ExecParam;

    public DbCommand() : base("DB")
    {
    }

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      // Each option takes exactly one value and is optional by itself; an option given without a
      // value throws.
      ConnectParam = new CommandParam(args, "connect", 1, 1);
      QueryParam = new CommandParam(args, "query", 1, 1);
      ExecParam = new CommandParam(args, "exec", 1, 1);

      if (!ConnectParam.Exists && !QueryParam.Exists && !ExecParam.Exists)
        throw new Exception("Informe pelo menos um parâmetro: -connect, -query-, exec");
    }

    protected override CommandResponseOutput Execute(CommandLineArgs args)
    {
      var output = new CommandResponseOutput(this);

      if (ConnectParam.Exists)
      {
        Connection.Open(ConnectParam.Values[0]);
        output.Values["success"] = Connection.Connected ? "1" : "0";
      }

      if (QueryParam.Exists || ExecParam.Exists)
      {
        if (!Connection.Connected)
          throw new Exception("Not connected!");
      }

      // Query takes precedence: when both -query and -exec are given, only the query runs.
      if (QueryParam.Exists)
      {
        var xmlRes = new XmlDocument();
        var xmlNodeRes = xmlRes.CreateElement("result");

        using (OleDbDataReader row = Connection.Query(QueryParam.Values[0]))
        {
          while (row.Read())
          {
            var xmlNodeRow = xmlRes.CreateElement("row");
            // Each column becomes an element named after the column. For example, a row with id 1
            // and a null name gives <row><id>1</id><name value="null" /></row>.
            for (uint c = 0; c < row.FieldCount; c++)
            {
              var xmlNodeField = xmlRes.CreateElement(row.GetName((int)c));
              if (!row.IsDBNull((int)c))
                xmlNodeField.InnerText = row[(int)c].ToString();
              else
                xmlNodeField.SetAttribute("value", "null");
              xmlNodeRow.AppendChild(xmlNodeField);
            }
            xmlNodeRes.AppendChild(xmlNodeRow);
          }
        }
        xmlRes.AppendChild(xmlNodeRes);
        output.Values["query"] = xmlRes.OuterXml;
      }
      else if (ExecParam.Exists)
      {
        // The count returned by Connection.Execute is stored as text under affected.
        int affected = Connection.Execute(ExecParam.Values[0]);
        output.Values["affected"] = affected.ToString();
      }

      return output;
    }
  }
}
