// Stands in for System.Data.OleDb.OleDbDataReader (not implemented on Mono): the rows of a MariaDB
// result read into memory, with the members the callers use.
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OleDb
{
    public class OleDbDataReader : IDisposable
    {
        private readonly string[] names;
        private readonly List<object[]> rows = new List<object[]>();
        private int position = -1;

        internal OleDbDataReader(DbDataReader reader)
        {
            names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
                names[i] = reader.GetName(i);
            while (reader.Read())
            {
                var values = new object[names.Length];
                reader.GetValues(values);
                rows.Add(values);
            }
        }

        public bool HasRows { get { return rows.Count > 0; } }

        public int FieldCount { get { return names.Length; } }

        public bool Read()
        {
            if (position < rows.Count)
                position++;
            return position < rows.Count;
        }

        public object this[int ordinal] { get { return rows[position][ordinal]; } }

        public object this[string name] { get { return rows[position][GetOrdinal(name)]; } }

        public string GetName(int ordinal) { return names[ordinal]; }

        public int GetOrdinal(string name)
        {
            int i = Array.IndexOf(names, name);
            if (i < 0)
                i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }

        public bool IsDBNull(int ordinal) { return this[ordinal] is DBNull; }

        /// <summary>
        /// Does nothing in this stub, so Read and the indexers keep working after Close; the OLE DB
        /// reader closes here and then throws InvalidOperationException on Read.
        /// </summary>
        public void Close() { }

        public void Dispose() { }
    }
}
