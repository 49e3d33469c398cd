/*
 * Runs SQL text and OLE DB stored procedures and returns the rows as a DwDataSetBO.
 * getConnectionString builds an OLE DB connection string from appSettings, decrypting the password
 * with DwEncryptUtilBO.decrypt, and getConnection wraps it in an unopened connection.
 * RunSPReturnDataSetWithOutputParams passes a Hashtable of DwParamBO objects to collectParams,
 * which adds parameters named @1, @2 and so on. It then fills the dataset and calls
 * AddOutputTable, which copies output values into an OUTPUTTABLE that DwDataSetBO reads back by
 * the same position.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.Odbc;
using System.Data.OleDb;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
    public class DwDBUtilBO
    {
        #region Constructor

        /// <summary>
        /// Constructor of dbUtil Class
        /// </summary>
        public DwDBUtilBO()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// To build the ConnectionString from Config file.
        /// </summary>
        private static String getConnectionString()
        {
            // A missing key yields null, which the concatenation below turns into an empty value.
            String strServer = ConfigurationSettings.AppSettings["DBServer"];
            String strDatabase = ConfigurationSettings.AppSettings["DBDatabase"];
            String strUserID = ConfigurationSettings.AppSettings["DBUserID"];
            String strProvider = ConfigurationSettings.AppSettings["DBProvider"];
            String strPassword = ConfigurationSettings.AppSettings["DBPassword"];

            // DBPassword holds Base64 cipher text made by DwEncryptUtilBO.encrypt; decrypt
            // reverses it with the same built-in pass key.
            String strPasswordDecrypt = DwEncryptUtilBO.decrypt(strPassword);
            // Shape produced: Provider=P; Server=S; Database=D; User ID =U; Password=W, with each
            // value inserted as read.
            String strConnectionString = "Provider=" + strProvider + "; Server=" + strServer + "; Database=" + strDatabase + "; User ID =" + strUserID + "; Password=" + strPasswordDecrypt;

            return strConnectionString;
        }

        /// <summary>
        /// Connecting to a database, builds a dataset and returns the same.
        /// </summary>
        public static DwDataSetBO runSQL(OleDbConnection a_conSystem, String a_strQuery)
        {
            DwDataSetBO objResultSet = new DwDataSetBO();
            OleDbDataAdapter daSystem = new OleDbDataAdapter();
            OleDbCommand cmdSystem = new OleDbCommand(a_strQuery, a_conSystem);

            try
            {
                cmdSystem.CommandType = CommandType.Text;
                daSystem.SelectCommand = cmdSystem;
                // A CommandTimeout of 0 means no time limit, so the client never cuts off a long
                // query.
                cmdSystem.CommandTimeout = 0;
                // Fill opens a closed connection itself and closes it afterwards, so an unopened
                // connection from getConnection works. Each result set becomes its own table, and
                // this overload adds no OUTPUTTABLE.
                daSystem.Fill(objResultSet);

                return objResultSet;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }
        /// <summary>
        /// Same steps as the OLE DB overload, for an ODBC connection.
        /// </summary>
        public static DwDataSetBO runSQL(OdbcConnection a_conSystem, String a_strQuery)
        {
            DwDataSetBO objResultSet = new DwDataSetBO();
            OdbcDataAdapter daSystem = new OdbcDataAdapter();
            OdbcCommand cmdSystem = new OdbcCommand(a_strQuery, a_conSystem);

            try
            {
                cmdSystem.CommandType = CommandType.Text;
                daSystem.SelectCommand = cmdSystem;
                cmdSystem.CommandTimeout = 0;
                daSystem.Fill(objResultSet);

                return objResultSet;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }

        /// <summary>
        /// Funtion used to connect the database and return the connection.
        /// </summary>
        public static OleDbConnection getConnection()
        {
            try
            {
                // The connection is only constructed, not opened; a data adapter's Fill or the
                // caller opens it.
                OleDbConnection objConnection = new OleDbConnection(getConnectionString());
                return objConnection;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }

        /// <summary>
        /// Funtion used to connect the database and return the connection.
        /// </summary>
        public static OleDbConnection getConnection(String strConn)
        {
            try
            {
                // strConn is used as given, skipping the appSettings keys and password decryption.
                OleDbConnection objConnection = new OleDbConnection(strConn);
                return objConnection;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }

        /// <summary>
        /// Executing the Stored Procedure and returning its recordset along with the output params.
        /// </summary>
        /// <param name="a_objConnection">Any database connection</param>
        /// <param name="a_SPName">Stored Procedure name</param>
        /// <param name="ht">The params are read from here.</param>
        public static DwDataSetBO RunSPReturnDataSetWithOutputParams(OleDbConnection a_objConnection, String a_SPName, System.Collections.Hashtable ht)
        {
            DwDataSetBO objDSResult = new DwDataSetBO();
            OleDbDataAdapter daAdapter = new OleDbDataAdapter();
            OleDbCommand cmdCommand = new OleDbCommand(a_SPName, a_objConnection);

            try
            {
                // OLE DB binds stored-procedure parameters by position, so the order in which
                // collectParams adds them is the call order; the "@n" names serve AddOutputTable.
                cmdCommand.CommandType = CommandType.StoredProcedure;

                //Collect all params from Hashtable to OleDbCommand Params
                collectParams(cmdCommand, ht);

                daAdapter.SelectCommand = cmdCommand;
                cmdCommand.CommandTimeout = 0;

                // Output parameter values are read only after Fill, once the procedure has run and
                // its results are consumed.
                daAdapter.Fill(objDSResult);

                //Add OutputTable		
                objDSResult = AddOutputTable(cmdCommand, objDSResult);
                return objDSResult;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                // Clearing these locals does not change what the caller gets: the return value was
                // already taken.
                cmdCommand = null;
                objDSResult = null;
                daAdapter = null;
            }
        }


        /// <summary>
        /// Collecting the param details from the Hashtable.
        /// </summary>
        private static void collectParams(OleDbCommand a_cmdCommand, System.Collections.Hashtable a_ht)
        {
            OleDbParameter param;
            ParameterDirection pDirection;

            // Keys must be the strings "1" to a_ht.Count, each holding a DwParamBO; a missing key
            // gives a null objParam that fails at Direction().
            int nParamCount = a_ht.Count;
            for (int i = 1; i <= nParamCount; i++)
            {
                DwParamBO objParam = (DwParamBO)a_ht[i.ToString()];

                // Direction codes come from DwParamBO's constants; any other value falls back to
                // Input.
                switch (objParam.Direction())
                {
                    case DwParamBO.INPUT_PARAMETER:
                        pDirection = ParameterDirection.Input;
                        break;
                    case DwParamBO.OUTPUT_PARAMETER:
                        pDirection = ParameterDirection.Output;
                        break;
                    case DwParamBO.INPUTOUTPUT_PARAMETER:
                        pDirection = ParameterDirection.InputOutput;
                        break;
                    default:
                        pDirection = ParameterDirection.Input;
                        break;

                }
                switch (objParam.DataType())
                {
                    // Integer, Numeric and Date values are parsed from the string, so "42" becomes
                    // 42 and a non-numeric string throws. An empty string is sent as DBNull.
                    case OleDbType.Integer:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.Integer, 4);
                        if (objParam.Value() != "")
                            param.Value = int.Parse(objParam.Value());
                        else
                            param.Value = System.DBNull.Value;
                        break;
                    // Numeric is sent as a Double, parsed in the current culture.
                    case OleDbType.Numeric:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.Double);
                        if (objParam.Value() != "")
                            param.Value = double.Parse(objParam.Value());
                        else
                            param.Value = System.DBNull.Value;
                        break;
                    // String types pass the value unchanged, so an empty string stays empty rather
                    // than becoming DBNull; 8000 is the parameter size here.
                    case OleDbType.VarChar:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.VarChar, 8000);
                        param.Value = objParam.Value();
                        break;
                    case OleDbType.LongVarChar:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.LongVarChar, 100000);
                        param.Value = objParam.Value();
                        break;
                    case OleDbType.Date:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.Date, 8);
                        if (objParam.Value() != "")
                            param.Value = DateTime.Parse(objParam.Value());
                        else
                            param.Value = System.DBNull.Value;
                        break;
                    case OleDbType.VarWChar:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.VarWChar, 4000);
                        param.Value = objParam.Value();
                        break;
                    case OleDbType.LongVarWChar:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.LongVarWChar);
                        param.Value = objParam.Value();
                        break;
                    // Any other OleDbType is sent as a VarWChar of size 4000 holding the raw
                    // string.
                    default:
                        param = a_cmdCommand.Parameters.Add("@" + i.ToString(), OleDbType.VarWChar, 4000);
                        param.Value = objParam.Value();
                        break;
                }
                param.Direction = pDirection;
            }
        }

        /// <summary>
        /// Building the OUTPUTTABLE in the dataset.
        /// </summary>
        private static DwDataSetBO AddOutputTable(OleDbCommand a_cmdCommand, DwDataSetBO a_objDSResult)
        {
            DataRow drNewRow;
            string strParamName;
            string strFieldName;

            try
            {
                // The table is added even when no parameter is output, which leaves one row with
                // no columns.
                a_objDSResult.Tables.Add("OUTPUTTABLE");

                drNewRow = a_objDSResult.Tables["OUTPUTTABLE"].NewRow();

                int iParmCnt = a_cmdCommand.Parameters.Count;

                // Example: with @1 Input, @2 Output and @3 InputOutput, columns "2" and "3" are
                // created and read back with getString(2) and getString(3).
                for (int i = 1; i <= iParmCnt; i++)
                {
                    strParamName = "@" + i.ToString();
                    strFieldName = i.ToString();
                    if ((a_cmdCommand.Parameters[strParamName].Direction == ParameterDirection.Output) || (a_cmdCommand.Parameters[strParamName].Direction == ParameterDirection.InputOutput))
                    {
                        // Columns get no type, so they default to string and each value is stored
                        // as text; DBNull stays DBNull.
                        a_objDSResult.Tables["OUTPUTTABLE"].Columns.Add(strFieldName);
                        drNewRow[strFieldName] = a_cmdCommand.Parameters[strParamName].Value;
                    }
                }

                // The single row becomes row 0, the one DwDataSetBO's getters read.
                a_objDSResult.Tables["OUTPUTTABLE"].Rows.Add(drNewRow);

                return a_objDSResult;
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
            finally
            {
                drNewRow = null;
            }
        }

        #endregion
    }
}
