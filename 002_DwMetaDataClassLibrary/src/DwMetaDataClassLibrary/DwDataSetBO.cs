/*
 * A DataSet subclass whose getters read output-parameter values from row 0 of the OUTPUTTABLE
 * built by DwDBUtilBO.AddOutputTable, by column index or name.
 */
using System.Data;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
    public class DwDataSetBO:System.Data.DataSet    
    {
        #region Delcarations
        private const string M_STR_OUTPUT_TABLE_NAME = "OUTPUTTABLE";
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for DwDataSetBO.
        /// </summary>
        public DwDataSetBO()
        {
        }
        #endregion

        #region DB Output implementation
        public string getString(int nParamIndex)
        {
            // The index becomes the column name, so getString(2) reads column "2"; a DBNull value
            // returns an empty string.
            return Tables[M_STR_OUTPUT_TABLE_NAME].Rows[0][nParamIndex.ToString()].ToString();
        }

        public string getString(string nParamName)
        {
            return Tables[M_STR_OUTPUT_TABLE_NAME].Rows[0][nParamName].ToString();
        }

        public object getObject(int nParamIndex)
        {
            return Tables[M_STR_OUTPUT_TABLE_NAME].Rows[0][nParamIndex.ToString()];
        }

        public object getObject(string nParamName)
        {
            return Tables[M_STR_OUTPUT_TABLE_NAME].Rows[0][nParamName];
        }
        #endregion
    }
}
