using System;
using System.Data.OleDb;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
    public class DwParamBO
    {
        #region Constants

        public const int INPUT_PARAMETER = 1;
        public const int OUTPUT_PARAMETER = 2;
        public const int INPUTOUTPUT_PARAMETER = 3;
        #endregion

        #region Private Member Variables

        private OleDbType m_iDataType;
        private int m_iDirection;
        private string m_sValue;
        private int m_iSize;
        private int m_iPrecision;
        private int m_iScale;
        #endregion

        #region Constructor

        /// <summary>
        ///		Initializes a new instance of the DwParamBO class.
        /// </summary> 
        /// <param name="a_Value">String, Represents the Value</param>
        /// <param name="a_DataType">OleDbType, Represents the Data Type of the Parameter</param>
        /// <param name="a_Direction">Int, Represents the Direction of the Parameter Value</param>
        /// <param name="a_Size">Int, Returns the Size of the Parameter Value</param>
        public DwParamBO(string a_Value, OleDbType a_DataType, int a_Direction, int a_Size)
        {
            m_sValue = a_Value;
            m_iDataType = a_DataType;
            m_iDirection = a_Direction;
            m_iSize = a_Size;
        }

        /// <summary>
        ///		Initializes a new instance of the DwParamBO class.
        /// </summary> 
        /// <param name="a_Value">String, Represents the Value</param>
        /// <param name="a_DataType">OleDbType, Represents the Data Type of the Parameter</param>
        /// <param name="a_Direction">Int, Represents the Direction of the Parameter Value</param>
        /// <param name="a_Size">Int, Returns the Size of the Parameter Value</param>
        /// <param name="a_Precision">Int, Returns the Precision of the Parameter Value</param>
        /// <param name="a_Scale">Int, Returns the Scale of the Parameter Value</param>
        public DwParamBO(string a_Value, OleDbType a_DataType, int a_Direction, int a_Size, int a_Precision, int a_Scale)
        {
            m_sValue = a_Value;
            m_iDataType = a_DataType;
            m_iDirection = a_Direction;
            m_iSize = a_Size;
            m_iPrecision = a_Precision;
            m_iScale = a_Scale;
        }

        /// <summary>
        ///		Initializes a new instance of the DwParamBO class.
        /// </summary> 
        /// <param name="a_Value">String, Represents the Value</param>
        /// <param name="a_DataType">OleDbType, Represents the Data Type of the Parameter</param>
        /// <param name="a_Direction">Int, Represents the Direction of the Parameter Value</param>
        public DwParamBO(string a_Value, OleDbType a_DataType, int a_Direction)
        {
            m_sValue = a_Value;
            m_iDataType = a_DataType;
            m_iDirection = a_Direction;
        }

        #endregion

        #region Public methods

        /// <summary>
        ///		Function to get the Direction of the Parameter Value
        /// </summary> 
        /// <returns>Int, Returns the Direction of the Parameter Value</returns>
        public int Direction()
        {
            return m_iDirection;
        }

        /// <summary>
        ///		Function to get the Parameter Value
        /// </summary> 
        /// <returns>String, Returns the Parameter Value</returns>
        public string Value()
        {
            return m_sValue;
        }

        /// <summary>
        ///		Function to get the Data Type of the Parameter Value
        /// </summary> 
        /// <returns>OleDbType, Returns the Data Type of the Parameter Value</returns>
        public OleDbType DataType()
        {
            return m_iDataType;
        }

        #endregion
    }
}
