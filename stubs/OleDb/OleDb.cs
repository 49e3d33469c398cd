// Stand-in for the OLE DB layer (System.Data.OleDb), which Mono does not implement ("OleDb is not implemented").
// Compiled into DwMetaDataClassLibrary only when the build is not on Windows; it holds just the members that the
// library calls and hands on to System.Data.SqlClient, the way the SQL Server OLE DB provider talks to SQL Server:
// Provider= is dropped from the connection string, a stored procedure's parameters are bound by position, input
// values are converted to the parameter's type, and output values are copied back after Fill.
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer = 3,
        Double = 5,
        Date = 7,
        Numeric = 131,
        VarChar = 200,
        LongVarChar = 201,
        VarWChar = 202,
        LongVarWChar = 203
    }

    public class OleDbConnection
    {
        internal readonly SqlConnection SqlConnection;

        public OleDbConnection(string connectionString)
        {
            SqlConnection = new SqlConnection(Regex.Replace(connectionString, @"\s*Provider\s*=[^;]*;?", "", RegexOptions.IgnoreCase));
        }

        internal ConnectionState State { get { return SqlConnection.State; } }
        public void Open() { SqlConnection.Open(); }
        public void Close() { SqlConnection.Close(); }
    }

    public class OleDbParameter
    {
        internal string ParameterName;
        internal OleDbType OleDbType;
        internal int Size;
        public ParameterDirection Direction = ParameterDirection.Input;
        public object Value;
    }

    public class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> list = new List<OleDbParameter>();

        public OleDbParameter Add(string name, OleDbType type)
        {
            return Add(name, type, 0);
        }

        public OleDbParameter Add(string name, OleDbType type, int size)
        {
            OleDbParameter p = new OleDbParameter();
            p.ParameterName = name;
            p.OleDbType = type;
            p.Size = size;
            list.Add(p);
            return p;
        }

        public OleDbParameter this[string name]
        {
            get { return list.Find(p => p.ParameterName == name); }
        }

        internal OleDbParameter this[int index]
        {
            get { return list[index]; }
        }

        public int Count { get { return list.Count; } }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection;
        public string CommandText;
        public CommandType CommandType = CommandType.Text;
        public int CommandTimeout = 30;
        public readonly OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand() { }

        public OleDbCommand(string text, OleDbConnection connection)
        {
            CommandText = text;
            Connection = connection;
        }

        // The SqlClient command: a procedure is called by position, EXEC name @p0, @p1 OUTPUT, ...
        internal SqlCommand ToSqlCommand()
        {
            SqlCommand cmd = new SqlCommand(CommandText, Connection.SqlConnection);
            cmd.CommandTimeout = CommandTimeout;
            if (CommandType != CommandType.StoredProcedure) return cmd;
            StringBuilder text = new StringBuilder("EXEC " + CommandText);
            for (int i = 0; i < Parameters.Count; i++)
            {
                OleDbParameter p = Parameters[i];
                bool output = p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput;
                text.Append(i == 0 ? " " : ", ").Append("@p" + i).Append(output ? " OUTPUT" : "");
                SqlParameter sp = cmd.Parameters.Add("@p" + i, SqlType(p.OleDbType));
                sp.Direction = p.Direction;
                if (sp.SqlDbType == SqlDbType.VarChar || sp.SqlDbType == SqlDbType.NVarChar) sp.Size = p.Size > 0 ? p.Size : -1;
                if (sp.SqlDbType == SqlDbType.Decimal) { sp.Precision = 38; sp.Scale = 10; }
                sp.Value = p.Direction == ParameterDirection.Output ? DBNull.Value : Convert(p.Value, p.OleDbType);
            }
            cmd.CommandText = text.ToString();
            return cmd;
        }

        internal void CopyOutputs(SqlCommand cmd)
        {
            for (int i = 0; i < Parameters.Count; i++)
                if (Parameters[i].Direction != ParameterDirection.Input) Parameters[i].Value = cmd.Parameters[i].Value;
        }

        private static SqlDbType SqlType(OleDbType type)
        {
            switch (type)
            {
                case OleDbType.Integer: return SqlDbType.Int;
                case OleDbType.Double: return SqlDbType.Float;
                case OleDbType.Date: return SqlDbType.DateTime;
                case OleDbType.Numeric: return SqlDbType.Decimal;
                case OleDbType.VarChar: case OleDbType.LongVarChar: return SqlDbType.VarChar;
                default: return SqlDbType.NVarChar;
            }
        }

        // Converts an input value to the parameter's type as OLE DB does: "" is no number.
        private static object Convert(object value, OleDbType type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            IFormatProvider inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case OleDbType.Integer: return System.Convert.ToInt32(value, inv);
                case OleDbType.Double: return System.Convert.ToDouble(value, inv);
                case OleDbType.Date: return System.Convert.ToDateTime(value, inv);
                case OleDbType.Numeric: return System.Convert.ToDecimal(value, inv);
                default: return System.Convert.ToString(value, inv);
            }
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public OleDbDataAdapter() { }

        public OleDbDataAdapter(OleDbCommand command)
        {
            SelectCommand = command;
        }

        // Opens the connection when it is closed, and closes it again, as a data adapter does.
        public int Fill(DataSet dataSet)
        {
            OleDbConnection con = SelectCommand.Connection;
            bool opened = con.State == ConnectionState.Closed;
            if (opened) con.Open();
            try
            {
                using (SqlCommand cmd = SelectCommand.ToSqlCommand())
                {
                    int rows = new SqlDataAdapter(cmd).Fill(dataSet);
                    SelectCommand.CopyOutputs(cmd);
                    return rows;
                }
            }
            finally
            {
                if (opened) con.Close();
            }
        }
    }
}
