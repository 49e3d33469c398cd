/*
 * Builds XML report requests and sends them over TCP to a rendering service on the local machine.
 * The settings and the OLE DB connection string come from getConnection, which reads an XML
 * settings file beside the assembly. GenerateRESReport looks up the report ID by name, saves the
 * input as a data file and calls generateJasperReport. That method has formReportInputXml read the
 * file back and merge in stored-procedure runtime details from getRuntimeDetail, then passes the
 * result to GeneratePDFReport. GeneratePDFReport either builds an XML-data request through
 * GenerateXmlDSReport or fills stored-procedure parameters and sends a runtime request itself,
 * choosing a port with getHeapForPort. Settings and the log writer are static and connection,
 * stream and page-size state are instance fields, so getConnection runs on every construction and
 * entry points reopen the log with RetrunLogPATH before writing.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text.RegularExpressions;

using com.norvano.dw.Application.BusinessObjects.Util;
using System.Xml.Schema;
using System.Reflection;

namespace ReportGeneration.ER
{
    /// <summary>
    /// Holds one report request's working state (TCP client, streams, page size, port) in instance
    /// fields, so one instance should serve one request at a time; settings loaded from the
    /// settings file are static and shared by every instance.
    /// </summary>
    public class DwErReportBO
    {
        #region Run Report
        //setting the Port
        int M_C_INT_PORTNO = 9020;

        #region local constants


        // Server Connection Constant
        private const string C_STR_START = "ENTER";
        private const string C_STR_END = "EXIT";
        /// <summary>
        /// Every TcpClient in this class, including the heap queries, connects to this host, so the
        /// rendering service must run on the same machine.
        /// </summary>
        private const string M_C_STR_MACHINENAME = "localhost";
        /// <summary>
        /// Tag name looked up in the settings document for the PDF service port, the counterpart of
        /// the literal "XLS_PORT" tag.
        /// </summary>
        private const string C_STR_PDF_PORT = "PDF_PORT";
        private const string M_C_STR_HEADER_TYPE_ID = "1";
        private const string M_C_STR_DETAIL_TYPE_ID = "2";

        #endregion
        /// <summary>
        /// Shared log writer for all instances; RetrunLogPATH replaces it with a file writer, and
        /// getConnection, GetMetaData and GenerateRESReport flush and close it in their finally
        /// blocks, so later writes need another RetrunLogPATH call first.
        /// </summary>
        public static System.IO.TextWriter txtWriter = null;
        /// <summary>
        /// The initializer calls getConnection on every construction, so each new instance rereads
        /// the settings file, refills the static settings fields and opens and closes the log
        /// before any method runs.
        /// </summary>
        private String ConnectionString = getConnection();
        /// <summary>
        /// Type names that FetchSPResult compares, case-sensitively, against each PARAM's TYPE
        /// value to choose an OLE DB parameter type.
        /// </summary>
        public static String G_C_STR_STRING = "STRING";
        public static String G_C_STR_NUMBER = "NUMBER";
        public static String G_C_STR_CURRENCY = "CURRENCY";
        public static String G_C_STR_DATE = "DATE";
        /// <summary>
        /// Direction labels that FetchSPResult compares against each PARAM's upper-cased DIR value;
        /// any other DIR text must be a number.
        /// </summary>
        public static String G_C_STR_INPUT_PARAM = "INPUT PARAM";
        public static String G_C_STR_OUTPUT_PARAM = "OUTPUT PARAM";


        /// <summary>
        /// Ports of the two rendering service instances as text from the settings file; both are
        /// parsed with int.Parse when a port is chosen.
        /// </summary>
        private static String strXlsPort = "";
        private static String strPdfPort = "";
        /// <summary>
        /// Folder where data files, output files and XSD files are placed; callers concatenate file
        /// names straight onto it, so the setting must end with a path separator.
        /// </summary>
        private static String M_C_STR_REPORT_PATH = "";
        private static String strDbProvider = "";
        private static String strDbServer = "";
        private static String strDbDatabase = "";
        private static String strDbUserId = "";
        private static String strDdPassword = "";
        private static String strLogPath = "";
        private static String strLogFilePath = "";
        private static String strProductPath = "";
        private static String strExePath = "";
        private static String strSqlExpress = "";
        /// <summary>
        /// Size limit in bytes for the log file; RetrunLogPATH deletes and restarts the file once
        /// it grows past this value.
        /// </summary>
        private static long lngLogFileSize = 0;
        /// <summary>
        /// Only when this equals "1" does the fallback port choice in GeneratePDFReport depend on
        /// the output file type.
        /// </summary>
        private static String strAltKey = "0";
        /// <summary>
        /// Last reply from each port's heap query; the two are parsed as integers and compared to
        /// pick the port for the next request.
        /// </summary>
        private String strXlsHeapData = "";
        private String strPdfHeapData = "";
        /// <summary>
        /// Parsed settings document, kept after getConnection so the values can be read from its
        /// tags.
        /// </summary>
        private static XmlDataDocument docAppSettingsXml = null;
        private static XmlDataDocument docSPRootConnectionXml = null;
        /// <summary>
        /// Connection and streams for the current render request; they are fields rather than
        /// locals so the catch blocks can close the client when a send or read fails.
        /// </summary>
        private TcpClient myclient;
        private NetworkStream networkStream;
        private StreamReader streamReader;
        private StreamWriter streamWriter;
        /// <summary>
        /// Recordset holder reused by the user lookup and the page-size lookups; each query
        /// overwrites the previous result.
        /// </summary>
        private DwDataSetBO rsUserQuery;
        /// <summary>
        /// Page size in pixels (or custom units) sent as "width~height"; as instance fields they
        /// keep the last value set on this instance when a later call does not set them.
        /// </summary>
        private  String strPageWidth = "";
        private  String strPageHeight = "";
        private string outputFileType = "";
        /// <summary>
        /// Loads the settings file beside the executing assembly into the static fields, opens the
        /// log, decrypts the database password and returns an OLE DB connection string whose
        /// keywords depend on SQL_EXPRESS.
        /// </summary>
        public static string getConnection()
        {
            String strConn = "";
            string password = "";
            try
            {
                // Starts from the null writer so the catch block can write (to nowhere) when the
                // settings file fails to load before RetrunLogPATH has opened the real log.
                txtWriter = System.IO.TextWriter.Null;
                strProductPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Cuts the assembly path at its last separator to get its folder; for example
                // "C:\app\bin\lib.dll" becomes "C:\app\bin" and then "C:\app\bin\" plus the fixed
                // settings file name.
                int intIndex = strProductPath.LastIndexOf(Path.DirectorySeparatorChar);
                strProductPath = strProductPath.Substring(0, intIndex);
                strProductPath = strProductPath + "\\RDWDesktopSettings.xml";
                docAppSettingsXml = new XmlDataDocument();
                docAppSettingsXml.Load(strProductPath);
                // A settings file without a root element leaves every setting at its previous
                // value (empty on first load), and the connection string is then built from those
                // values.
                if (!(docAppSettingsXml.DocumentElement == null))
                {
                    strXlsPort = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "XLS_PORT");
                    strPdfPort = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, C_STR_PDF_PORT);
                    M_C_STR_REPORT_PATH = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "REPORT_PATH");
                    strDbProvider = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "DBPROVIDER");
                    strDbServer = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "DBSERVER");
                    strDbDatabase = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "DBDATABASE");
                    strDbUserId = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "DBUSERID");
                    strDdPassword = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "DBPASSWORD");
                    strLogPath = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "LOG_PATH");
                    strExePath = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "EXE_PATH");
                    strSqlExpress = DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "SQL_EXPRESS");
                    // Parsed with long.Parse, so a missing or non-numeric LOG_FILE_SIZE makes
                    // getConnection throw and the constructor fail.
                    lngLogFileSize = long.Parse(DwXMLUtilBO.getDocumentTagValue(docAppSettingsXml, "LOG_FILE_SIZE"));
                }
                password = DwEncryptUtilBO.decrypt(strDdPassword);
                // Must come after LOG_PATH and LOG_FILE_SIZE are loaded, because RetrunLogPATH
                // builds the log path and size limit from those static fields.
                strLogFilePath = RetrunLogPATH();
                txtWriter.WriteLine("Info        :  {0}           : [C_STR_START]         : {1} : {2}", "getConnection", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                // "Y" gives Data Source/Initial Catalog keywords, anything else Server/Database;
                // for example SQL_EXPRESS "Y" with server "S1" and database "DW" yields
                // "Provider=...; Data Source=S1;Initial Catalog=DW; User ID =...; Password=...".
                if (strSqlExpress == "Y")
                    strConn = "Provider=" + strDbProvider + "; Data Source=" + strDbServer + ";Initial Catalog=" + strDbDatabase + "; User ID =" + strDbUserId + "; Password=" + password;
                else
                    strConn = "Provider=" + strDbProvider + "; Server=" + strDbServer + "; Database=" + strDbDatabase + "; User ID =" + strDbUserId + "; Password=" + password;
                txtWriter.WriteLine("Info        :  {0}           : [C_STR_END]           : {1} : {2}", "getConnection", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strConn;
            }
            catch (Exception exp)
            {
                txtWriter.WriteLine("Exception  :  {0}            : [ERROR]               : {1} : {2}", "getConnection", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                // Runs on success and on failure, so the log opened by RetrunLogPATH is always
                // closed when getConnection returns or throws.
                txtWriter.Flush();
                txtWriter.Close();
            }
        }
        /// <summary>
        /// Looks up a report's ID by the REPORT_NAME tag of the given XML, comparing names with
        /// spaces trimmed on both sides, and returns the recordset as XML; no match gives a
        /// recordset with no REPORT_ID value, which callers test as an empty string.
        /// </summary>
        public string getReportIDFromName(String a_strInputXML, OleDbConnection a_objConnection)
        {
            String strQuery = "";
            String strOutputXML = "";
            DwDataSetBO rsRunTimedtl;
            XmlDataDocument docInputDrillXml = null;
            String strReportName;

            try
            {
                txtWriter.WriteLine("Info        :  {0}     : [C_STR_START]         : {1} : {2}", "getReportIDFromName", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}     : [a_strInputXML]       : {1} : {2}", "getReportIDFromName", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);

                docInputDrillXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                strReportName = DwXMLUtilBO.getDocumentTagValue(docInputDrillXml, "REPORT_NAME");
                // The name is quote-escaped before being placed in the SQL literal; for example
                // "Q1's sales" becomes 'Q1''s sales', and several reports with the same trimmed
                // name all come back as rows.
                strQuery = "select report_id 'REPORT_ID' from dw_report_lang where ltrim(rtrim(report_name)) = ltrim(rtrim('" + escapeSqlLiteral(strReportName) + "'))";
                rsRunTimedtl = DwDBUtilBO.runSQL(a_objConnection, strQuery);
                strOutputXML = DwXMLUtilBO.rsToXMLString(rsRunTimedtl);
                txtWriter.WriteLine("Info        :  {0}     : [strOutputXML]        : {1} : {2}", "getReportIDFromName", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strOutputXML);
                txtWriter.WriteLine("Info        :  {0}     : [C_STR_END]           : {1} : {2}", "getReportIDFromName", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strOutputXML;
            }
            catch (Exception exp)
            {
                txtWriter.WriteLine("Exception  :  {0}     :   [ERROR]             : {1} : {2}", "getReportIDFromName", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                docInputDrillXml = null;
                rsRunTimedtl = null;
            }
        }
        /// <summary>
        /// Produces one report from runtime XML built by formReportInputXml: it adds fixed tags,
        /// reads the sheet's mode from the database, then takes either the XML-data path
        /// (GenerateXmlDSReport) or the runtime path, which copies parameter values from
        /// a_strSPRootInputXml and sends an "ER_RT##" request over TCP.
        /// </summary>
        public String GeneratePDFReport(OleDbConnection a_conConnection, String a_strInputXML, string strReportGuid, string a_strSPRootInputXml)
        {
            XmlDataDocument docInputXml = null;
            XmlDataDocument docRuntimeInputXml = null;
            XmlDataDocument docRuntimeOutputXml = null;
            XmlDataDocument docHeaderInputXml = null;
            XmlDataDocument docHeaderOutputXml = null;
            XmlDataDocument docXmlDataSet = null;
            XmlDataDocument docXmlReportList = null;
            XmlDataDocument docXmlPageSettings = null;
            XmlDataDocument docReturnXml = new XmlDataDocument();
            XmlDataDocument docTempletXml = new XmlDataDocument();
            XmlElement eleOutputFile = null;
            XmlElement eleParamRow = null;
            XmlElement eleSPRootParamRow = null;
            XmlNodeList xmlSPRootParamList;
            XmlNodeList xmlDrillParamList = null;
            XmlNodeList xmlInputParamList;
            Int32 intSpRootParamCount = 0;
            Int32 intPortToggle = 0;
            Int32 intSheetNo;

            string strHeaderInputXml;
            string strSqlDatasourceQuery = "";
            string strSqlDatasourceQueryOutputXml = "";
            string strXmlHeaderList = "<RECORDSET><ROW><REPORT_ID></REPORT_ID><REPORT_NAME></REPORT_NAME><ANALYSIS_NAME/><DATASOURCE_TYPE></DATASOURCE_TYPE><QUERY_WHERE_CLAUSE></QUERY_WHERE_CLAUSE><TABLELIST></TABLELIST><FILTERED_TABLELIST></FILTERED_TABLELIST></ROW></RECORDSET>";

            string strRequestXml = "<FILE_PATH><JASPER_TEMPL></JASPER_TEMPL><IN_XML_PATH></IN_XML_PATH><OUT_FILE_PATH></OUT_FILE_PATH><XML_XPATH>/RECORDSET/ROW</XML_XPATH><FIELD_DELIMITER></FIELD_DELIMITER></FILE_PATH>";


            string strReturn = "";
            string strXmlDsReturn = "";
            string strReportName = "";
            string strColumnName = "";
            string strReportId = "";
            string strUserId = "";
            string strRoleId = "";
            string strOuId = "";
            string strTempletId = "";
            string strPlopOption = "";
            string strPlatformType = "";
            string strRptType = "";
            string strMode = "0";
            string strJasperName = "";
            string strJasperInputFormat = "";
            string strRptGenPath = "";
            string strSheetNo = "1";
            String strFieldDelimiter = "";
            //object
            object[] strRptArgs = new object[7];
            string strExcelRowCount = "";
            string strExcelRowLimitXml = "<EXCELROWLIMIT></EXCELROWLIMIT>";
            string strOracleConTypeTnsXml = "<ORACLE_CON_TYPE_TNS></ORACLE_CON_TYPE_TNS>";
            string strTnsFilePathXml = "<TNS_FILE_PATH></TNS_FILE_PATH>";
            string strRowSourceValue = "";
            string strCachedRowSourceFlag = "<USE_CACHED_ROWSET></USE_CACHED_ROWSET>";
            string strCdrDrilltroughYn = "0";
            string strSessionId = "";
            string strLanguageId = "";
            string strPageSetttingsXml = "";
            DwDataSetBO rsRunTimedtl;
            string strHeaderXml = "";
            string strOutputFilePath = "";
            string strXmlParamName = "";
            string strXmlParamValue = "";
            string strXMLDataFileName;
            string strFileNamePath;
            string strWebUrl;

            try
            {
                txtWriter.WriteLine("Info        :  {0}       : [C_STR_START]         : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                // The input can carry a decrypted USER_PASSWORD from getRuntimeDetail, so it is
                // logged through maskPassword.
                txtWriter.WriteLine("Info        :  {0}       : [a_strInputXML]       : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(a_strInputXML));
                docInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                docHeaderOutputXml = DwXMLUtilBO.getInputDocument(strRequestXml);
                DwXMLUtilBO.getInputDocument(strXmlHeaderList);
                DwXMLUtilBO.getDocumentTagValue(docInputXml, "ASYNC_REPORT_GENERATION");
                // Without ADVANCED_OPTIONS the port goes back to its default, but both paths
                // choose a port again from the heap replies before connecting.
                if (!(docInputXml.SelectSingleNode("//ADVANCED_OPTIONS") == null))
                {
                    string strAdvancedOptionXml = docInputXml.DocumentElement.SelectSingleNode("//ADVANCED_OPTIONS").InnerXml;
                }
                else
                {
                    M_C_INT_PORTNO = 9020;
                }

                strExcelRowCount = "";

                // Builds four one-tag documents (empty EXCELROWLIMIT, empty ORACLE_CON_TYPE_TNS,
                // empty TNS_FILE_PATH and USE_CACHED_ROWSET "N") that are appended under the
                // input's root below.
                docHeaderInputXml = DwXMLUtilBO.getInputDocument(strExcelRowLimitXml);
                docHeaderInputXml.GetElementsByTagName("EXCELROWLIMIT").Item(0).InnerText = strExcelRowCount;

                docRuntimeInputXml = DwXMLUtilBO.getInputDocument(strOracleConTypeTnsXml);
                docRuntimeInputXml.GetElementsByTagName("ORACLE_CON_TYPE_TNS").Item(0).InnerText = "";
                docRuntimeOutputXml = DwXMLUtilBO.getInputDocument(strTnsFilePathXml);
                docRuntimeOutputXml.GetElementsByTagName("TNS_FILE_PATH").Item(0).InnerText = "";

                strRowSourceValue = "N";

                docXmlDataSet = DwXMLUtilBO.getInputDocument(strCachedRowSourceFlag);
                docXmlDataSet.GetElementsByTagName("USE_CACHED_ROWSET").Item(0).InnerText = strRowSourceValue;

                DwXMLUtilBO.appendToElement(docInputXml, docInputXml.DocumentElement, docHeaderInputXml);
                DwXMLUtilBO.appendToElement(docInputXml, docInputXml.DocumentElement, docRuntimeInputXml);
                DwXMLUtilBO.appendToElement(docInputXml, docInputXml.DocumentElement, docRuntimeOutputXml);
                DwXMLUtilBO.appendToElement(docInputXml, docInputXml.DocumentElement, docXmlDataSet);
                // a_strInputXML now carries the four appended tags; this is the string later
                // handed to GenerateXmlDSReport as argument index 6.
                a_strInputXML = docInputXml.OuterXml;


                // formReportInputXml writes a freshly generated GUID into REPORT_GUID; here it is
                // replaced by the caller's GUID, the same one used in the data file name, but only
                // when the tag already exists.
                if (docInputXml.DocumentElement.GetElementsByTagName("REPORT_GUID").Item(0) != null)
                {
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "REPORT_GUID", strReportGuid);
                }

                docRuntimeInputXml = DwXMLUtilBO.getInputDocument("<INPUT_XML><RUNTIME_XML></RUNTIME_XML><HEADER_XML></HEADER_XML></INPUT_XML>");
                strUserId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "USER_ID");
                strRoleId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "ROLE_ID");
                strOuId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "OU_ID");
                strLanguageId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "LANG_ID");
                //Report Id will be initial null if the report goes as sub report
                strReportId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_ID");
                strReportName = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_NAME");

                strCdrDrilltroughYn = DwXMLUtilBO.getDocumentTagValue(docInputXml, "CDR_DRILLTHROUGH_YN");
                strSessionId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "SESSION_ID");
                strTempletId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "TEMPLATE_ID");
                strPlopOption = DwXMLUtilBO.getDocumentTagValue(docInputXml, "PF_FLAG");

                if (docInputXml.DocumentElement.SelectSingleNode("//DATASOURCE") != null)
                {
                    string strDataSrcInputXml = docInputXml.DocumentElement.SelectSingleNode("//DATASOURCE").InnerXml;
                    strDataSrcInputXml = "<DATASOURCE>" + strDataSrcInputXml + "</DATASOURCE>";

                    XmlDataDocument docDataSrcInputXml = DwXMLUtilBO.getInputDocument(strDataSrcInputXml);

                    string  strServer = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "SERVER");
                    string strDatabase = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "DATABASE");
                    string strDsUserId = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "USERID");
                    string strProvider = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "PROVIDER");
                    string strUserPassword = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "USER_PASSWORD");
                    string strPortNo = DwXMLUtilBO.getDocumentTagValue(docDataSrcInputXml, "PORT_NO");

                }

                // An empty drill-through flag becomes "0", the value sent in CDR_DRILLTHROUGH_YN
                // of the runtime request.
                if (strCdrDrilltroughYn.Equals(""))
                {
                    strCdrDrilltroughYn = "0";
                }

                strPlopOption = DwXMLUtilBO.getDocumentTagValue(docInputXml, "PF_FLAG");
                strRptGenPath = M_C_STR_REPORT_PATH;

                DwXMLUtilBO.getDocumentTagValue(docInputXml, "SHEET_NAME");
                strSheetNo = DwXMLUtilBO.getDocumentTagValue(docInputXml, "SHEET_NO");

                DwXMLUtilBO.getDocumentTagValue(docInputXml, "DATASOURCE_TYPE");

                DwXMLUtilBO.getDocumentTagValue(docInputXml, "PLOPOPTION");


                strPlatformType = DwXMLUtilBO.getDocumentTagValue(docInputXml, "PLATFORM_TYPE");

                strFieldDelimiter = DwXMLUtilBO.getDocumentTagValue(docInputXml, "FIELD_DELIMITER");

                txtWriter.WriteLine("Info        :  {0}       : [strRptGenPath]       : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strRptGenPath);


                // formReportInputXml writes an empty FIELD_DELIMITER, so reports built through it
                // end up with a comma here.
                if (strFieldDelimiter.Equals(""))
                {
                    strFieldDelimiter = ",";
                }

                // Convert.ToInt32 throws FormatException on an empty or non-numeric SHEET_NO,
                // which aborts the whole report.
                intSheetNo = Convert.ToInt32(strSheetNo);

                //generating jasper filename dynamically using concat
                if ((strTempletId == "-9999") || (strTempletId == ""))
                {
                    strJasperName = strReportId + "_" + strSheetNo + "_" + strOuId + "_" + strLanguageId + ".jasper";

                }

                // Gives the report type a default of "1" for RVW platform requests; a REPORT_MODE
                // value from the sheet query below replaces it.
                if (strPlatformType == "RVW")
                {
                    strRptType = "1";
                }

                eleOutputFile = DwXMLUtilBO.getElement(docInputXml, "OUTPUT_FILE");
                DwXMLUtilBO.getElement(docInputXml, "DATASOURCE");
                // Joins the report's sheet map to its category row to get the display mode and the
                // report mode; only the first returned row is read below.
                strSqlDatasourceQuery = "select disp_value MODE, lang.Mode 'REPORT_MODE'  from dw_rs_sheet_map (nolock) sheet inner join dw_rs_sp_lang lang on lang.category_name=sheet.category where sheet.report_id='" + escapeSqlLiteral(strReportId) + "'";
                rsRunTimedtl = DwDBUtilBO.runSQL(a_conConnection, strSqlDatasourceQuery);
                strSqlDatasourceQueryOutputXml = DwXMLUtilBO.rsToXMLString(rsRunTimedtl);
                txtWriter.WriteLine("Info        :  {0}       : [strQueryOutputXml]   : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strSqlDatasourceQueryOutputXml);
                docXmlPageSettings = DwXMLUtilBO.getInputDocument(strSqlDatasourceQueryOutputXml);
                // When the query returns no rows, strMode stays "0" and the report type keeps its
                // earlier value, so the runtime path is taken.
                if (!(docXmlPageSettings.DocumentElement.SelectSingleNode("ROW/MODE") == null))
                {
                    strMode = docXmlPageSettings.DocumentElement.SelectSingleNode("ROW/MODE").InnerText;
                }
                if (!(docXmlPageSettings.DocumentElement.SelectSingleNode("ROW/REPORT_MODE") == null))
                {
                    strRptType = docXmlPageSettings.DocumentElement.SelectSingleNode("ROW/REPORT_MODE").InnerText;
                }
                if (strRptType.Equals("2") && strMode == "3")
                {   //For only SQL_LIVE mode any report without SP(SQL_EXEC and SQL_CACHE) which has JASPER layout
                    // Argument layout that GenerateXmlDSReport reads by index: 0 report ID, 1
                    // name, 2 user ID (used for the user lookup), 3 role, 4 OU, 5 language, 6 the
                    // full runtime XML.
                    strRptArgs[0] = strReportId;
                    strRptArgs[1] = strReportName;
                    strRptArgs[2] = strUserId;
                    strRptArgs[3] = strRoleId;
                    strRptArgs[4] = strOuId;
                    strRptArgs[5] = strLanguageId;
                    strRptArgs[6] = a_strInputXML;
                    strOutputFilePath = DwXMLUtilBO.getDocumentTagValue(docInputXml, "OUTPUT_FILE");
                    DwXMLUtilBO.getDocumentTagValue(docInputXml, "XMLDATAREPORT");
                    // The path is relative to the document node, so it matches only when the root
                    // element is REPORT_RUNTIME_XML.
                    if (!(docInputXml.SelectSingleNode("REPORT_RUNTIME_XML/PAPER_SETTINGS") == null))
                    {
                        strPageSetttingsXml = DwXMLUtilBO.convertNodeToString(docInputXml.SelectSingleNode("REPORT_RUNTIME_XML/PAPER_SETTINGS"));
                    }
                    // The data file name follows the same pattern as in GenerateRESReport and
                    // GenerateXmlDSReport: REPORT_PATH + "12" + "_DATA_" + GUID + ".xml" for
                    // report 12.
                    strXMLDataFileName = M_C_STR_REPORT_PATH + strReportId + "_DATA_" + strReportGuid + ".xml";
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "XML_DATA_FILENAME", strXMLDataFileName);
                    // Read back from the document, so the path passed on is whatever the document
                    // now holds under XML_DATA_FILENAME.
                    strFileNamePath = DwXMLUtilBO.getDocumentTagValue(docInputXml, "XML_DATA_FILENAME");
                    txtWriter.WriteLine("Info        :  {0}       : [strFileNamePath]     : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strXMLDataFileName);
                    strXmlDsReturn = GenerateXmlDSReport(a_conConnection, strRptArgs, strRptGenPath, strOutputFilePath, "Main", docInputXml, strFieldDelimiter, strFileNamePath, strPageSetttingsXml, strJasperName, strJasperInputFormat, strPlopOption, strReportGuid, strReportId);
                    txtWriter.WriteLine("Info        :  {0}       : [strReturn]           : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strXmlDsReturn);
                    // Only the exact reply "true" launches the viewer; in this path the method
                    // returns strReturn, which is still empty, so the service reply is only logged
                    // and tested.
                    if (strXmlDsReturn == "true")
                    {
                        launchPdfFile(strRptGenPath + strOutputFilePath, strXMLDataFileName, strRptGenPath);
                    }
                }
                else
                {
                    // The SP root input is the original report data document; its SPParameter
                    // elements carry ParamName and ParamValue attributes.
                    docXmlReportList = DwXMLUtilBO.getInputDocument(a_strSPRootInputXml);

                    xmlSPRootParamList = docXmlReportList.DocumentElement.SelectNodes("ReportInformation/ReportDataSource/RDBMSDataSource/StoredProcedure/SPParameter");

                    intSpRootParamCount = xmlSPRootParamList.Count;

                    xmlDrillParamList = DwXMLUtilBO.getChildNodes(docInputXml, "SP_PARAMS_LIST");


                    // For every PARAM in every SP_PARAMS_LIST, each SPParameter whose ParamName
                    // equals the PARAM's COLUMN_NAME writes its ParamValue into VALUE; with
                    // duplicate ParamNames the last match wins, and an SPParameter without
                    // ParamName or ParamValue throws.
                    for (int i1 = 0, j = xmlDrillParamList.Count; i1 < j; i1++)
                    {

                        //SP_PARAMS_LIST
                        eleParamRow = (XmlElement)xmlDrillParamList.Item(i1);
                        //parameters
                        xmlInputParamList = eleParamRow.GetElementsByTagName("PARAM");

                        for (int i2 = 0, k = xmlInputParamList.Count; i2 < k; i2++)
                        {
                            //COLumn_Name
                            eleSPRootParamRow = (XmlElement)xmlInputParamList.Item(i2);

                            strColumnName = DwXMLUtilBO.getElementTagValue(eleSPRootParamRow, "COLUMN_NAME");

                            for (Int32 i3 = 0; i3 < intSpRootParamCount; i3++)
                            {
                                // For example PARAM COLUMN_NAME "@region" and SPParameter
                                // ParamName="@region" ParamValue="7" set that PARAM's VALUE to
                                // "7"; names are compared exactly, case included.
                                strXmlParamName = xmlSPRootParamList[i3].Attributes["ParamName"].Value;

                                if (strXmlParamName.Equals(strColumnName))
                                {
                                    strXmlParamValue = xmlSPRootParamList[i3].Attributes["ParamValue"].Value;
                                    DwXMLUtilBO.setElementTagValue(eleSPRootParamRow, "VALUE", strXmlParamValue);
                                }

                            }
                        }
                    }

                    strOutputFilePath = DwXMLUtilBO.getDocumentTagValue(docInputXml, "OUTPUT_FILE");
                    outputFileType = "PDF";
                    if (!(eleOutputFile == null))
                    {
                        strOutputFilePath = DwXMLUtilBO.getDocumentTagValue(docInputXml, "OUTPUT_FILE");
                    }
                    // Works on a reparsed copy, so the header edits below do not change
                    // docInputXml, which FORMAT_INFO is still read from later.
                    a_strInputXML = DwXMLUtilBO.getXML(docInputXml);
                    docHeaderInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                    // The runtime XML must contain REPORT_GEN_PATH; if it does not, Item(0) is
                    // null and the assignment throws.
                    docHeaderInputXml.DocumentElement.GetElementsByTagName("REPORT_GEN_PATH").Item(0).InnerText = M_C_STR_REPORT_PATH;
                    XmlNode xmlRvwInfoNode = null;
                    XmlNode impNode;

                    // RVW_INFO, which formReportInputXml adds as an empty marker, is removed
                    // before sending; RemoveChild throws unless it is a direct child of the first
                    // REPORT_RUNTIME_XML.
                    if (!(docHeaderInputXml.DocumentElement.GetElementsByTagName("RVW_INFO").Item(0) == null))
                    {
                        xmlRvwInfoNode = docHeaderInputXml.DocumentElement.GetElementsByTagName("RVW_INFO").Item(0);
                        docHeaderInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).RemoveChild(xmlRvwInfoNode);
                    }

                    //Appending REPORT_RUNTIME XML with WEB_URL
                    strWebUrl = "";
                    // WEB_URL (empty) and SESSION_ID are appended to the root;
                    // SelectSingleNode("REPORT_RUNTIME_XML") on the document finds the root only
                    // when it has that name.
                    XmlDataDocument docWebUrlXml = DwXMLUtilBO.getInputDocument("<WEB_URL>" + strWebUrl + "</WEB_URL>");
                    impNode = docHeaderInputXml.ImportNode(docWebUrlXml.DocumentElement, true);
                    docHeaderInputXml.SelectSingleNode("REPORT_RUNTIME_XML").AppendChild(impNode);

                    XmlDataDocument docSessionIdXml = DwXMLUtilBO.getInputDocument("<SESSION_ID>" + strSessionId + "</SESSION_ID>");
                    impNode = docHeaderInputXml.ImportNode(docSessionIdXml.DocumentElement, true);
                    docHeaderInputXml.SelectSingleNode("REPORT_RUNTIME_XML").AppendChild(impNode);

                    string strPaperSizeQry="";
                    string strPageSettingsQueryOutputXml="";
                    string strPageSize="";
                    XmlDataDocument docPageSettingXml = null;

                    // PAPER_SETTINGS comes from formReportInputXml, for example PAPERSIZE "A4"
                    // with width and height "0", or PAPERSIZE empty with custom width "800" and
                    // height "600".
                    if (!(docInputXml.SelectSingleNode("REPORT_RUNTIME_XML/PAPER_SETTINGS") == null))
                    {
                        strPageSetttingsXml = DwXMLUtilBO.convertNodeToString(docInputXml.SelectSingleNode("REPORT_RUNTIME_XML/PAPER_SETTINGS"));
                    }


                    if(strPageSetttingsXml!="")
                    {
                          XmlDataDocument docPageSettingsXml = DwXMLUtilBO.getInputDocument(strPageSetttingsXml);
                          if (!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE") == null))
                          {
                              strPageSize = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE").InnerText;
                          }
                          // A named size is looked up in the page settings table for its pixel
                          // width and height; an empty size uses the PAPERWIDTH and PAPERHEIGHT
                          // values as given.
                          if(strPageSize!="")
                          {
                               strPaperSizeQry = "Select  DUI.width_in_pixels PAGE_WIDTH, DUI.height_in_pixels PAGE_HEIGHT  from dw_er_Page_settings DUI(NOLOCK) where DUI.paper_size_name =  '" + escapeSqlLiteral(strPageSize) + "'";
                               rsUserQuery = DwDBUtilBO.runSQL(a_conConnection, strPaperSizeQry);
                               strPageSettingsQueryOutputXml = DwXMLUtilBO.rsToXMLString(rsUserQuery);
                               docPageSettingXml = DwXMLUtilBO.getInputDocument(strPageSettingsQueryOutputXml);
                               strPageWidth = DwXMLUtilBO.getDocumentTagValue(docPageSettingXml, "PAGE_WIDTH");
                               strPageHeight = DwXMLUtilBO.getDocumentTagValue(docPageSettingXml, "PAGE_HEIGHT");
                          }
                          else
                          {
                              if(!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE") == null))
                              {
                                     string papersize = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE").InnerText;
                              }
                              if(!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERWIDTH") == null))
                              {
                                     strPageWidth = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERWIDTH").InnerText;
                              }
                              if (!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERHEIGHT") == null))
                              {
                                  strPageHeight = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERHEIGHT").InnerText;
                              }
                          }
                    }

                    // Empty sizes become "0" so PAPER_PRINT_SETTINGS always has two parts, such as
                    // "0~0" when nothing was found or "800~600" for a custom size.
                    if (strPageWidth == "")
                    {
                        strPageWidth = "0";
                    }
                    if (strPageHeight == "")
                    {
                        strPageHeight = "0";
                    }

                    // For RVW requests, any FORMAT_INFO under the first ADVANCED_OPTIONS is
                    // removed and the FORMAT_INFO from the unedited input is appended instead;
                    // ADVANCED_OPTIONS is created under the first SHEET when missing.
                    if (strPlopOption == "RVW")
                    {
                        if (docHeaderInputXml.DocumentElement.GetElementsByTagName("FORMAT_INFO").Item(0) != null)
                        {
                            xmlRvwInfoNode = docHeaderInputXml.DocumentElement.GetElementsByTagName("FORMAT_INFO").Item(0);
                            docHeaderInputXml.GetElementsByTagName("ADVANCED_OPTIONS").Item(0).RemoveChild(xmlRvwInfoNode);
                        }
                        XmlNode rvwInfoNode = DwXMLUtilBO.getNode(docInputXml, "FORMAT_INFO");
                        docXmlDataSet = DwXMLUtilBO.convertNodeToDocument(rvwInfoNode);
                        impNode = docHeaderInputXml.ImportNode(docXmlDataSet.DocumentElement, true);
                        if (docHeaderInputXml.SelectSingleNode("//ADVANCED_OPTIONS") == null)
                        {
                            XmlNode CreateElenment = null;
                            CreateElenment = docHeaderInputXml.CreateNode("element", "ADVANCED_OPTIONS", "");
                            CreateElenment = docHeaderInputXml.ImportNode(CreateElenment, true);
                            docHeaderInputXml.DocumentElement.SelectSingleNode("//SHEET").AppendChild(CreateElenment);
                        }
                        docHeaderInputXml.SelectSingleNode("//ADVANCED_OPTIONS").AppendChild(impNode);

                    }
                    // A placeholder template ID is cleared in the header copy, so the service
                    // receives an empty TEMPLATE_ID both inside the runtime XML and in the sibling
                    // tag appended below.
                    if ((strTempletId == "-9999") || (strTempletId == ""))
                    {
                        strTempletId = "";
                        if (!(docHeaderInputXml.DocumentElement.GetElementsByTagName("TEMPLATE_ID").Item(0) == null))
                        {
                            DwXMLUtilBO.setDocumentTagValue(docHeaderInputXml, "TEMPLATE_ID", strTempletId);
                        }
                    }
                    a_strInputXML = DwXMLUtilBO.getXML(docHeaderInputXml);
                    a_strInputXML = a_strInputXML + "<TEMPLATE_ID>" + strTempletId + "</TEMPLATE_ID>";
                    // Request layout: RUNTIME_XML holds the runtime document followed by a
                    // TEMPLATE_ID element, then empty HEADER_XML, the drill-through flag and
                    // "width~height", e.g. "<PAPER_PRINT_SETTINGS>800~600</PAPER_PRINT_SETTINGS>".
                    strHeaderInputXml = "<INPUT_XML><RUNTIME_XML>" + a_strInputXML + "</RUNTIME_XML><HEADER_XML>" + strHeaderXml + "</HEADER_XML><CDR_DRILLTHROUGH_YN>" + strCdrDrilltroughYn + "</CDR_DRILLTHROUGH_YN><PAPER_PRINT_SETTINGS>" + strPageWidth + '~' + strPageHeight + "</PAPER_PRINT_SETTINGS></INPUT_XML>";
                    strOutputFilePath.Replace(".pdf", ".xml");
                    // Upper-cased extension of the output name, e.g. "u1_12_g.pdf" gives "PDF"; a
                    // name with no dot gives LastIndexOf -1, so the whole name is upper-cased.
                    outputFileType = strOutputFilePath.Substring(strOutputFilePath.LastIndexOf(".") + 1).ToUpper();

                    // Both ports are queried with getHeapForPort and the one with the smaller
                    // integer reply wins, ties going to the PDF port; for replies "350" and "500"
                    // the XLS port is used, and a non-integer reply makes int.Parse throw.
                    if ((strXlsPort != null) && (strPdfPort != null))
                    {
                        strXlsHeapData = getHeapForPort(M_C_STR_MACHINENAME, strXlsPort);
                        strPdfHeapData = getHeapForPort(M_C_STR_MACHINENAME, strPdfPort);
                        strXlsHeapData = getHeapForPort(M_C_STR_MACHINENAME, strXlsPort);
                        strPdfHeapData = getHeapForPort(M_C_STR_MACHINENAME, strPdfPort);
                        // will compare the results here and assign the value
                        if (int.Parse(strXlsHeapData) < int.Parse(strPdfHeapData))
                        {
                            M_C_INT_PORTNO = int.Parse(strXlsPort);
                        }
                        else
                        {
                            M_C_INT_PORTNO = int.Parse(strPdfPort);
                        }
                    }
                    else
                    {
                        // With the alternate key set, XLS output goes to the XLS port and anything
                        // else to the PDF port, provided the chosen port setting is present.
                        if (strAltKey == "1")
                        {
                            if ((outputFileType.Equals("XLS")) && (strXlsPort != null))
                                M_C_INT_PORTNO = int.Parse(strXlsPort);
                            else
                                if (strPdfPort != null)
                                    M_C_INT_PORTNO = int.Parse(strPdfPort);
                        }
                        if ((strAltKey != "1") && (strPdfPort != null) && (strXlsPort != null))
                        {
                            if (intPortToggle == 1)
                            {
                                M_C_INT_PORTNO = int.Parse(strPdfPort);
                                intPortToggle = 0;
                            }
                            else
                            {
                                M_C_INT_PORTNO = int.Parse(strXlsPort);
                                intPortToggle = 1;
                            }
                        }
                    }

                    // Getting Port No from socket.
                    myclient = new TcpClient(M_C_STR_MACHINENAME, M_C_INT_PORTNO);
                    // Get the network Stream.
                    networkStream = myclient.GetStream();

                    //Reader stream to reder the output.
                    streamReader = new StreamReader(networkStream);

                    // Writer Stream to write the input.
                    streamWriter = new StreamWriter(networkStream);

                    // The service reads one line and tells request kinds apart by prefix:
                    // "ER_RT##" here, "ER_WS##" for the XML-data path and "ER_HE" for heap
                    // queries.
                    streamWriter.WriteLine("ER_RT##" + strHeaderInputXml);
                    streamWriter.Flush();
                    //Looping the reader
                    strReturn = streamReader.ReadToEnd();
                    while (streamReader.Peek() != -1)
                    {
                        strReturn = strReturn + Convert.ToChar(streamReader.Read()).ToString();
                    }
                    //Close all the stream
                    streamReader.Close();
                    streamWriter.Close();
                    networkStream.Close();

                    // A reply that contains RECORDSET, or is "0" or empty, is parsed for
                    // ERROR_DESCRIPTION; any other reply is returned to the caller unchanged.
                    if (strReturn.IndexOf("RECORDSET") != -1 || strReturn.Equals("0") || strReturn.Equals(""))//if no error is fetched from the output.
                    {
                        docReturnXml = DwXMLUtilBO.getInputDocument(strReturn);
                        string strErrorDesc = DwXMLUtilBO.getDocumentTagValue(docReturnXml, "ERROR_DESCRIPTION");
                        // The reply's root must have a ROW child, otherwise InnerXml is read from
                        // null and the call throws.
                        string strRowCount = docReturnXml.DocumentElement.SelectSingleNode("ROW").InnerXml;

                        // A non-empty ERROR_DESCRIPTION becomes an exception carrying that text,
                        // which the catch below logs and rethrows.
                        if (!strErrorDesc.Equals(""))
                        {
                            throw new Exception(strErrorDesc);
                        }
                        // On success the reply is replaced by the full output path, for example
                        // REPORT_PATH + "u1_12_g.pdf" inside OUTPUTXML/ROW/REPORTPATH.
                        strReturn = "<OUTPUTXML><ROW><REPORTPATH>" + M_C_STR_REPORT_PATH + strOutputFilePath + "</REPORTPATH></ROW></OUTPUTXML>";
                    }
                }
                txtWriter.WriteLine("Info        :  {0}       : [C_STR_END]           : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strReturn;
            }
            catch (System.Exception exp)
            {
                // Closes the shared client before rethrowing, so a failed send or read does not
                // leave the connection open.
                if (myclient != null) myclient.Close();
                txtWriter.WriteLine("Exception   :  {0}       : [ERROR]         : {1} : {2}", "GeneratePDFReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                docInputXml = null;
                docRuntimeInputXml = null;
                docRuntimeOutputXml = null;
                docHeaderInputXml = null;
                docHeaderOutputXml = null;
                docXmlDataSet = null;
                docXmlReportList = null;
                docXmlPageSettings = null;
                docTempletXml = null;

            }

        }
        /// <summary>
        /// Starts the desktop executable from EXE_PATH with a one-row XML argument naming the PDF
        /// and the XML data file, then looks up processes by a fixed name and kills those found.
        /// </summary>
        public static string launchPdfFile(String a_strPdfPath, String a_strXmlPath, String a_strReportPath)
        {
            try
            {
                txtWriter.WriteLine("Info        :  {0}           : [C_STR_START]         : {1} : {2}", "launchPdfFile", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                String strFilePathXml = "<ROW><PDF_PATH>" + a_strPdfPath + "</PDF_PATH><XML_PATH>" + a_strXmlPath + "</XML_PATH></ROW>";
                txtWriter.WriteLine("Info        :  {0}           : [strFilePathXml]      : {1} : {2}", "launchPdfFile", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strFilePathXml);

                ProcessStartInfo startInfo = new ProcessStartInfo();

                // The executable name is appended straight to EXE_PATH, so that setting must end
                // with a path separator.
                startInfo.FileName = strExePath + "RDW_Desktop.exe";
                startInfo.Arguments = strFilePathXml;
                Process.Start(startInfo);
                foreach (Process proc in System.Diagnostics.Process.GetProcessesByName("RDW_Desktop.exe"))
                {
                    proc.Kill();
                }
                txtWriter.WriteLine("Info        :  {0}           : [C_STR_END]           : {1} : {2}", "launchPdfFile", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return "";
            }
            catch (System.Exception exp)
            {
                txtWriter.WriteLine("Exception   :  {0}           : [ERROR]               : {1} : {2}", "launchPdfFile", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
        }

        /// <summary>
        /// Builds the FILE_PATH request for the XML-data path (template, data file, output file,
        /// paper size, drill-through parameters), sends it as "ER_WS##" to the port chosen by heap
        /// replies, and returns the service's raw reply.
        /// </summary>
        private string GenerateXmlDSReport(OleDbConnection a_conConnection, object[] a_strReportargs, String a_strRptGenPath, String a_strPDFfile, String a_strReportType,
                 XmlDataDocument docInputDrillXml, String strFieldDelimiter, string XmlDataFile, string papersizename, string a_strJasperName, string a_strformatconcat, string a_PF_FLAG, string strReportGuid, string strReportId)
        {

            string[] strFilePath_1 = a_strRptGenPath.Split(new string[] { "DW/" }, StringSplitOptions.None);
            string strUserXml = "";
            string strCustId = "";
            string strXMLFileName = "";
            string strJasperFileName = "";
            string strJasperInputXml = "";
            string strRuntimeOutputXml = "";
            String strRuntimeInputXml = "<RUNTIME_DETAILS><RECORDSET><ROW><USER_ID/><ROLE_ID/><OU_ID/><REPORT_ID/><REPORT_NAME/><LANG_ID/><XML_FILE_NAME/></ROW></RECORDSET></RUNTIME_DETAILS>";

            // Request template; XML_XPATH is overwritten below with "RECORDSET/ROW", and the
            // imported runtime XML, WEB_URL, paper size, logo path and data file name are added to
            // it in order.
            String strRequestFormatXml = "<FILE_PATH><JASPER_TEMPL></JASPER_TEMPL><IN_XML_PATH></IN_XML_PATH><OUT_FILE_PATH></OUT_FILE_PATH><XML_XPATH>/RECORDSET/ROW</XML_XPATH><FIELD_DELIMITER></FIELD_DELIMITER><DRILLTHRU_PARAM></DRILLTHRU_PARAM><XMLDATAREPORT>Y</XMLDATAREPORT></FILE_PATH> ";
            String strOutputXml = "";
            string strDataPageSetttingsXml = "";
            string strSqlDatasourceQuery = "";

            object[] strOutputParam = new object[3];
            XmlDataDocument docRuntimeInputXml = null;
            XmlDataDocument docRuntimeOutputXml = null;
            XmlDataDocument docUserXml = null;
            XmlDataDocument docJasperInputXml = null;
            XmlDataDocument docImgXml = null;
            XmlDataDocument docPageSettingsXml = null;
            XmlDataDocument docDataPageSettingsXml = null;
            XmlDataDocument docMacroInputXml = null;
            XmlDataDocument docPageSizeXml = null;
            XmlNode drillXml = null;
            XmlNode runtimeXml = null;
            XmlNode impNode = null;
            XmlNode runTimeXML = null;
            string strAppId;
            string strReportPath1;
            string strCsvPath;
            string xmlDataFileName;
            try
            {
                txtWriter.WriteLine("Info        :  {0}     : [C_STR_START]         : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);

                docJasperInputXml = DwXMLUtilBO.getInputDocument(strRequestFormatXml);

                // papersizename arrives as the PAPER_SETTINGS XML string, is parsed here, and is
                // then reused to hold just the paper size name.
                docPageSettingsXml = DwXMLUtilBO.getInputDocument(papersizename);
                papersizename = "";
                // Reads the user's name and customer ID for the user ID at argument index 2; the
                // user must exist in both user tables, or SelectSingleNode returns null and
                // InnerText throws.
                strSqlDatasourceQuery = "Select DUIL.user_name NAME,DUI.customer_id CUSID " +
                              "from dw_user_info DUI(NOLOCK)," +
                              "dw_user_info_lang DUIL (NOLOCK) where DUI.user_id = DUIL.user_id and DUIL.user_id = '" + escapeSqlLiteral(a_strReportargs[2].ToString()) +
                               "'";
                rsUserQuery = DwDBUtilBO.runSQL(a_conConnection, strSqlDatasourceQuery);
                strUserXml = DwXMLUtilBO.rsToXMLString(rsUserQuery);

                txtWriter.WriteLine("Info        :  {0}     : [strUserXml]          : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strUserXml);

                docUserXml = DwXMLUtilBO.getInputDocument(strUserXml);
                strAppId = docUserXml.DocumentElement.SelectSingleNode("ROW/NAME").InnerText;
                strCustId = docUserXml.DocumentElement.SelectSingleNode("ROW/CUSID").InnerText;
                strRuntimeInputXml = "<RUNTIME_DETAILS>" + strUserXml + "</RUNTIME_DETAILS>";

                docRuntimeOutputXml = DwXMLUtilBO.getInputDocument(strRuntimeInputXml);

                txtWriter.WriteLine("Info        :  {0}     : [strRuntimeInputXml]  : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strRuntimeInputXml);
                // When any DRILLTHRU_PARAM exists, the ENT_RPT node under SHEET/DRILLTHRU_PARAM is
                // kept and copied into the request's DRILLTHRU_PARAM further down.
                if (!(docInputDrillXml.DocumentElement.GetElementsByTagName("DRILLTHRU_PARAM")[0] == null))
                {
                    drillXml = docInputDrillXml.DocumentElement.SelectSingleNode("SHEET/DRILLTHRU_PARAM/ENT_RPT");
                }
                if (!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE") == null))
                {
                    papersizename = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE").InnerText;

                }
                // A named size such as "A4" is converted to pixels from the page settings table;
                // an empty name or "CustomPaperSize" takes PAPERWIDTH and PAPERHEIGHT from the
                // settings XML instead.
                if ((papersizename != "") && (papersizename != "CustomPaperSize"))
                {
                     strSqlDatasourceQuery = "Select  DUI.width_in_pixels PAGE_WIDTH, DUI.height_in_pixels PAGE_HEIGHT  from dw_er_Page_settings DUI(NOLOCK) where DUI.paper_size_name =  '" + escapeSqlLiteral(papersizename) + "'";
                     rsUserQuery = DwDBUtilBO.runSQL(a_conConnection, strSqlDatasourceQuery);
                     strDataPageSetttingsXml = DwXMLUtilBO.rsToXMLString(rsUserQuery);
                     docDataPageSettingsXml = DwXMLUtilBO.getInputDocument(strDataPageSetttingsXml);
                    strPageWidth = DwXMLUtilBO.getDocumentTagValue(docDataPageSettingsXml, "PAGE_WIDTH");
                    strPageHeight = DwXMLUtilBO.getDocumentTagValue(docDataPageSettingsXml, "PAGE_HEIGHT");

                }
                 else
                {
                      if(!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE") == null))
                      {
                             string papersize = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERSIZE").InnerText;
                      }
                      if(!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERWIDTH") == null))
                      {
                             strPageWidth = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERWIDTH").InnerText;
                      }
                      if(!(docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERHEIGHT") == null))
                      {
                             strPageHeight = docPageSettingsXml.SelectSingleNode("PAPER_SETTINGS/PAPERHEIGHT").InnerText;
                      }
                }

                // The "Sub" branch prepares a subreport: it fetches the subreport's runtime
                // details, copies the data source and output fields into its REPORT_RUNTIME_XML
                // and replaces its SP_PARAMS_LIST with the caller's; GeneratePDFReport passes
                // "Main", so it takes the else branch.
                if (a_strReportType == "Sub")
                {
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "USER_ID", a_strReportargs[2].ToString());
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "ROLE_ID", a_strReportargs[3].ToString());
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "OU_ID", a_strReportargs[4].ToString());
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "REPORT_ID", a_strReportargs[0].ToString());
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "REPORT_NAME", a_strReportargs[1].ToString());
                    DwXMLUtilBO.setDocumentTagValue(docRuntimeOutputXml, "LANG_ID", a_strReportargs[5].ToString());
                    strRuntimeOutputXml = getRuntimeDetail(a_conConnection, docRuntimeOutputXml.OuterXml, strCustId);
                    //docRuntimeOutputXml---- To fetch the location of report assisted from the Application server.
                    docRuntimeOutputXml = DwXMLUtilBO.getInputDocument(strRuntimeOutputXml);
                    docMacroInputXml = DwXMLUtilBO.getInputDocument(DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "REPORT_RUNTIME_XML"));

                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATASOURCE_ID", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "DATASOURCE_ID"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATASOURCE_NAME", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "DATASOURCE_NAME"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "PROVIDER", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "PROVIDER"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "SERVER", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "SERVER_NAME"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATABASE", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "DATABASE_NAME"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "USERID", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "USERID"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "PORT_NO", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "PORT_NO"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "USER_PASSWORD", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "USER_PASSWORD"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "OUTPUT_FILE", DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "OUTPUT_FILE"));
                    DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "REPORT_ID", a_strReportargs[0].ToString());
                    docImgXml = DwXMLUtilBO.getInputDocument(a_strReportargs[6].ToString());

                    // Both documents must have SHEET/SP_PARAMS_LIST, otherwise RemoveChild or
                    // ImportNode receives null and throws.
                    docMacroInputXml.DocumentElement.SelectSingleNode("SHEET").RemoveChild(docMacroInputXml.DocumentElement.SelectSingleNode("SHEET/SP_PARAMS_LIST"));
                    runtimeXml = docMacroInputXml.ImportNode(docImgXml.DocumentElement.SelectSingleNode("SHEET/SP_PARAMS_LIST"), true);
                    docMacroInputXml.DocumentElement.SelectSingleNode("SHEET").AppendChild(runtimeXml);
                    strOutputParam[0] = docMacroInputXml.OuterXml;
                }
                else
                {
                    strOutputParam[0] = a_strReportargs[6].ToString();
                }
                // The whole runtime XML is imported under FILE_PATH; its root must be
                // REPORT_RUNTIME_XML, because WEB_URL is appended below to
                // FILE_PATH/REPORT_RUNTIME_XML.
                docRuntimeInputXml = DwXMLUtilBO.getInputDocument(a_strReportargs[6].ToString());
                impNode = docJasperInputXml.ImportNode(docRuntimeInputXml.DocumentElement, true);
                docJasperInputXml.DocumentElement.AppendChild(impNode);
                strXMLFileName = XmlDataFile;
                strReportPath1 = strFilePath_1[0];
                a_strPDFfile.Substring(a_strPDFfile.LastIndexOf(".") + 1).ToUpper();

                // The heap replies are parsed even when this block is skipped, so both fields must
                // then still hold integer text from an earlier call on this instance; ties go to
                // the PDF port.
                if ((strXlsPort != null) && (strPdfPort != null))
                {
                    strXlsHeapData = getHeapForPort(M_C_STR_MACHINENAME, strXlsPort);
                    strPdfHeapData = getHeapForPort(M_C_STR_MACHINENAME, strPdfPort);
                }

                if (int.Parse(strXlsHeapData) < int.Parse(strPdfHeapData))
                {
                    M_C_INT_PORTNO = int.Parse(strXlsPort);

                }
                else
                {
                    M_C_INT_PORTNO = int.Parse(strPdfPort);
                }


                //generating jasper filename dynamically for concatenating jasper file in concat format
                strJasperFileName = a_strRptGenPath + a_strReportargs[0].ToString() + "_1_" + a_strReportargs[4].ToString() + "_" + a_strReportargs[5].ToString() + ".jasper";
                // For RVW requests the template and output names come from the caller and sit
                // under the format folder a_strformatconcat (GeneratePDFReport passes an empty
                // string); otherwise the default template path is used.
                if (a_PF_FLAG == "RVW")
                {
                    DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "JASPER_TEMPL", a_strRptGenPath + a_strformatconcat + a_strJasperName);
                    DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "OUT_FILE_PATH", a_strRptGenPath + a_strformatconcat + a_strPDFfile);
                }
                else
                {
                        DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "JASPER_TEMPL", strJasperFileName);
                        DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "OUT_FILE_PATH", a_strRptGenPath + a_strPDFfile);
                }

                // A data file name whose lower-cased path contains "reportfiles" is used as is;
                // any other name is prefixed with REPORT_PATH, e.g. "12_DATA_g.xml" becomes
                // REPORT_PATH + "12_DATA_g.xml".
                strCsvPath = strXMLFileName.ToLower();
                if (!strCsvPath.Contains("reportfiles"))
                {
                    strXMLFileName = M_C_STR_REPORT_PATH + strXMLFileName;
                }
                DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "IN_XML_PATH", strXMLFileName);
                DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "XML_XPATH", "RECORDSET/ROW");
                DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "FIELD_DELIMITER", strFieldDelimiter);
                // The FILE_PATH template has no REPORT_GEN_PATH tag, so this relies on the one
                // carried in by the imported runtime XML.
                DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "REPORT_GEN_PATH", M_C_STR_REPORT_PATH + a_strformatconcat);
                if (drillXml != null)
                {
                    DwXMLUtilBO.appendNodetoDocument(docJasperInputXml, "DRILLTHRU_PARAM", drillXml);
                }

                XmlNode impNode_New;
                docMacroInputXml = DwXMLUtilBO.getInputDocument("<WEB_URL></WEB_URL>");
                impNode_New = docJasperInputXml.ImportNode(docMacroInputXml.DocumentElement, true);
                docJasperInputXml.SelectSingleNode("FILE_PATH/REPORT_RUNTIME_XML").AppendChild(impNode_New);

                string strPageSetttingsXml;
                XmlElement eleTempXml;

                // Sends "width~height", e.g. "800~600", when both parts are set, and an empty
                // PAPER_PRINT_SETTINGS when either is empty.
                if (strPageWidth != "" && strPageHeight != "")
                {
                    // appending strPaperSettingsXml to the output xml PaperSettings node
                    strPageSetttingsXml = "<PAPER_PRINT_SETTINGS>" + strPageWidth + '~' + strPageHeight + "</PAPER_PRINT_SETTINGS>";
                    docPageSizeXml = DwXMLUtilBO.getInputDocument(strPageSetttingsXml);
                    eleTempXml = docPageSizeXml.DocumentElement;
                    runTimeXML = docJasperInputXml.ImportNode(eleTempXml, true);
                    docJasperInputXml.DocumentElement.AppendChild(runTimeXML);
                }
                else
                {
                    strPageSetttingsXml = "<PAPER_PRINT_SETTINGS></PAPER_PRINT_SETTINGS>";
                    docPageSizeXml = DwXMLUtilBO.getInputDocument(strPageSetttingsXml);
                    eleTempXml = docPageSizeXml.DocumentElement;
                    runTimeXML = docJasperInputXml.ImportNode(eleTempXml, true);
                    docJasperInputXml.DocumentElement.AppendChild(runTimeXML);

                }
                strPageSetttingsXml = "<REPORT_LOGOPATH></REPORT_LOGOPATH>";
                docPageSizeXml = DwXMLUtilBO.getInputDocument(strPageSetttingsXml);
                eleTempXml = docPageSizeXml.DocumentElement;
                runTimeXML = docJasperInputXml.ImportNode(eleTempXml, true);

                docJasperInputXml.DocumentElement.AppendChild(runTimeXML);


                // Recomputed with the same pattern GeneratePDFReport used, so the service receives
                // REPORT_PATH + report ID + "_DATA_" + GUID + ".xml" whatever the document held
                // before.
                xmlDataFileName = M_C_STR_REPORT_PATH + strReportId + "_DATA_" + strReportGuid + ".xml";
                DwXMLUtilBO.setDocumentTagValue(docJasperInputXml, "XML_DATA_FILENAME", xmlDataFileName);

                strJasperInputXml = DwXMLUtilBO.getXML(docJasperInputXml);
                // The request contains the imported runtime XML with its decrypted USER_PASSWORD,
                // hence the masking before logging.
                txtWriter.WriteLine("Info        :  {0}     : [strJasperInputXml]   : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(strJasperInputXml));
                myclient = new TcpClient(M_C_STR_MACHINENAME, M_C_INT_PORTNO);
                // Receive timeout in milliseconds (ten minutes); if the service is slower, the
                // read throws and the catch block closes the client.
                myclient.ReceiveTimeout = 600000;
                // Get the network Stream.
                networkStream = myclient.GetStream();

                //Reader stream to reder the output.
                streamReader = new StreamReader(networkStream);

                // Writer Stream to write the input.
                streamWriter = new StreamWriter(networkStream);

                streamWriter.WriteLine("ER_WS##" + strJasperInputXml);
                streamWriter.Flush();
                //Looping the reader
                strOutputXml = streamReader.ReadToEnd();
                while (streamReader.Peek() != -1)
                {
                    strOutputXml = strOutputXml + Convert.ToChar(streamReader.Read()).ToString();
                }
                //Close all the stream
                streamReader.Close();
                streamWriter.Close();
                networkStream.Close();
                txtWriter.WriteLine("Info        :  {0}     : [strOutputXML]        : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strOutputXml);
                txtWriter.WriteLine("Info        :  {0}     : [C_STR_END]           : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                // Returns the reply text unchanged; GeneratePDFReport treats only "true" as
                // success.
                return strOutputXml;
            }
            catch (Exception exp)
            {
                if (myclient != null) myclient.Close();
                txtWriter.WriteLine("Exception       :  {0}     : [ERROR]         : {1} : {2}", "GenerateXmlDSReport", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                docUserXml = null;
                docJasperInputXml = null;
                docRuntimeOutputXml = null;
                docMacroInputXml = null;
                docImgXml = null;
                docPageSettingsXml = null;
                docDataPageSettingsXml = null;
                docRuntimeInputXml = null;
                docPageSizeXml = null;

            }
        }

        /// <summary>
        /// Asks the rendering service on one port for its heap figure by sending "ER_HE" and
        /// returns the reply text; the local client and streams shadow the fields, so heap queries
        /// never touch the request connection.
        /// </summary>
        public string getHeapForPort(string strMachineName, string a_strPortNumber)
        {
            string data_value = "10000";
            TcpClient myclient = null;
            try
            {
                txtWriter.WriteLine("Info        :  {0}          : [C_STR_START]         : {1} : {2}", "getHeapForPort", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);

                // int.Parse throws FormatException for an empty or non-numeric port setting, and
                // the exception is rethrown after logging.
                myclient = new TcpClient(strMachineName, int.Parse(a_strPortNumber));
                NetworkStream networkStream = myclient.GetStream();
                // Read timeout in milliseconds for this query, so a service that never replies
                // makes ReadToEnd throw instead of blocking.
                networkStream.ReadTimeout = 9020;


                StreamReader streamReader = new StreamReader(networkStream);

                // Writer Stream to write the input.
                StreamWriter streamWriter = new StreamWriter(networkStream);
                streamWriter.WriteLine("ER_HE");
                streamWriter.Flush();
                //Looping the reader

                data_value = streamReader.ReadToEnd();

                while (streamReader.Peek() != -1)
                {
                    data_value = data_value + Convert.ToChar(streamReader.Read()).ToString();
                }
                //Close all the stream
                streamReader.Close();
                streamWriter.Close();
                networkStream.Close();
                txtWriter.WriteLine("Info        :  {0}          : [C_STR_END]           : {1} : {2}", "getHeapForPort", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);

            }
            catch (System.Exception exp)
            {
                if (myclient != null) myclient.Close();
                txtWriter.WriteLine("Exception       :  {0}          : [ERROR]         : {1} : {2}", "getHeapForPort", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            return data_value;
        }
        /// <summary>
        /// Reads the data file saved by GenerateRESReport and turns it into the runtime XML that
        /// GeneratePDFReport expects: report ID, data source details, output and data file names
        /// and paper settings; an unknown report name returns a DWERROR document instead of
        /// throwing.
        /// </summary>
        public string formReportInputXml(String a_strInputXML, string strReportGuid, OleDbConnection a_conConnection, string a_strDataFileName)
        {
            string strReportInputXml = "";
            string strReportname = "";
            string strUserId = "";
            string strRoleId = "";
            string strLanguageId = "";
            string strReportId = "";
            string strOuId = "";
            string strReportType = "";
            string strPlatformFlag = "<PLATFORM_TYPE>RVW</PLATFORM_TYPE>";
            string strPackage = "Y";
            string strPaperSize = "";
            string strCustomName = "";
            string strCustomValue = "";
            string strCustomPaperWidth = "0";
            string strCustomPaperHeight = "0";
            string strCurrentCustomName = "";
            string strXLRefreshXml = "Y";
            string strFieldDelimiter = "";
            string strRequestXml = "";
            string strTemplateId = "";
            string strRecordCount = "0";
            string strTemplatePath = "";
            string strExcelLIvePath = "";
            string strselectXML = "<PLOPOPTION></PLOPOPTION>";
            string strSPName = "";
            string reportguidinput = "<REPORT_GUID></REPORT_GUID>";
            string strDsName = "";

            XmlDataDocument docInputXml = null;
            XmlDataDocument docMacroInputXml = null;
            XmlDataDocument docCDRXDIReportXml = null;
            XmlDataDocument docAppInputxml = null;
            XmlDataDocument docPaperxml = null;
            XmlDataDocument docSettingsXml = null;
            XmlDataDocument docTempXml = new XmlDataDocument();

            try
            {
                txtWriter.WriteLine("Info        :  {0}      : [C_STR_START]         : {1} : {2}", "formReportInputXml", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}      : [a_strInputXML]       : {1} : {2}", "formReportInputXml", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);
                XmlTextReader xmlTxtRdr = null;
                // The file name is relative to REPORT_PATH; the reader resolves no external
                // resources while loading, and the a_strInputXML argument is replaced by the file
                // content.
                xmlTxtRdr = new XmlTextReader(M_C_STR_REPORT_PATH + a_strDataFileName);
                xmlTxtRdr.XmlResolver = null;
                xmlTxtRdr.MoveToContent();
                docTempXml.Load(xmlTxtRdr);
                xmlTxtRdr.Close();
                a_strInputXML = docTempXml.OuterXml;
                docInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                strDsName = a_strDataFileName;
                strReportname = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_NAME");
                strUserId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "USER_ID");
                strRoleId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "ROLE_ID");
                strLanguageId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "LANG_ID");
                strOuId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "OU_ID");
                strReportType = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_TYPE");
                string strAppNameInput = "<INPUTXML><RECORDSET><ROW><REPORT_NAME>" + strReportname + "</REPORT_NAME></ROW></RECORDSET><PLATFORM_TYPE>RVW</PLATFORM_TYPE><CUSTOMER_INFO><SAAS_CUSTOMER_ID></SAAS_CUSTOMER_ID></CUSTOMER_INFO></INPUTXML>";
                // A separate connection from the settings file is used for the name lookup, while
                // the caller's connection is passed on to getRuntimeDetail.
                OleDbConnection a_conFromSts = new OleDbConnection(ConnectionString);

                strReportInputXml = getReportIDFromName(a_strInputXML, a_conFromSts);
                docAppInputxml = DwXMLUtilBO.getInputDocument(strReportInputXml);
                strReportId = DwXMLUtilBO.getDocumentTagValue(docAppInputxml, "REPORT_ID");
                // GenerateRESReport already checks the name before saving the file, so this error
                // document is returned only to other callers of this method.
                if (strReportId == "")
                {
                    string strErrorValue = "<OUTPUTXML><ROW><DWERROR>Report doesn't exist</DWERROR></ROW></OUTPUTXML>";
                    return strErrorValue;
                }

                // Rebuilt from the looked-up ID and the caller's GUID, e.g. "12_DATA_<guid>.xml",
                // which matches the name GenerateRESReport saved.
                a_strDataFileName = strReportId + "_DATA_" + strReportGuid + ".xml";

                strReportType = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_TYPE");

                strRequestXml = "<RUNTIME_DETAILS><RECORDSET><ROW><USER_ID>" + strUserId + "</USER_ID><ROLE_ID>" + strRoleId
                         + "</ROLE_ID><OU_ID>" + strOuId + "</OU_ID><SEGMENT_CODE></SEGMENT_CODE><REPORT_ID>" + strReportId + "</REPORT_ID><REPORT_NAME>"
                         + strReportname + "</REPORT_NAME><LANG_ID>" + strLanguageId + "</LANG_ID><PLATFORM_FLAG /><PARTNER_NAME /><XML_FILE_NAME /><REPORT_GUID>" + strReportGuid + "</REPORT_GUID><SAAS_CUSTOMER_ID>1</SAAS_CUSTOMER_ID></ROW></RECORDSET>"
                         + "<PLATFORM_TYPE>RVW</PLATFORM_TYPE><CUSTOMER_INFO><SAAS_CUSTOMER_ID></SAAS_CUSTOMER_ID></CUSTOMER_INFO></RUNTIME_DETAILS>";
                // Report, user, role, OU and language go into the request in the order the runtime
                // detail stored procedure expects; the reply holds the REPORT_RUNTIME_XML template
                // and the data source fields read below.
                strAppNameInput = getRuntimeDetail(a_conConnection, strRequestXml, "1");
                docMacroInputXml = DwXMLUtilBO.getInputDocument(strAppNameInput);
                docMacroInputXml = DwXMLUtilBO.getInputDocument(strAppNameInput);

                DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "XML_DATA_FILENAME");
                string strRevwFileNamePath;
                strSPName = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "DATASOURCE_TYPE");
                string strRuntimeTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "REPORT_RUNTIME_XML");
                string strDataSourceIdTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "DATASOURCE_ID");
                string strDataSourceNameTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "DATASOURCE_NAME");
                string strProviderTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "PROVIDER");
                string strPortTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "PORT_NO");
                string strServerNameTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "SERVER_NAME");
                string strDataBaseTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "DATABASE_NAME");
                string strUserIdTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "USERID");
                string strUserPassTag = DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "USER_PASSWORD");
                DwXMLUtilBO.getDocumentTagValue(docMacroInputXml, "REPORT_GEN_PATH");
                XmlDataDocument DsxmlDocment = null;
                DsxmlDocment = DwXMLUtilBO.getInputDocument(a_strInputXML);

                // A new GUID for REPORT_GUID; GeneratePDFReport later overwrites that tag with the
                // caller's GUID, so the two names stay consistent.
                string report_guid = System.Guid.NewGuid().ToString();

                string StrFilePath = "";
                StrFilePath = M_C_STR_REPORT_PATH + a_strDataFileName;
                strExcelLIvePath = "N";
                XmlDataDocument docRuntimeOutputXml;
                docRuntimeOutputXml = DwXMLUtilBO.getInputDocument(strselectXML);
                docRuntimeOutputXml.GetElementsByTagName("PLOPOPTION").Item(0).InnerText = strExcelLIvePath;

                XmlDataDocument docReportObjXml;
                docReportObjXml = DwXMLUtilBO.getInputDocument(reportguidinput);
                docReportObjXml.GetElementsByTagName("REPORT_GUID").Item(0).InnerText = report_guid;
                // Output file name pattern user_report_guid.type, e.g. user "u1", report 12, GUID
                // "g" and REPORT_TYPE "PDF" give "u1_12_g.pdf"; an empty REPORT_TYPE leaves a
                // trailing dot and no extension.
                strTemplatePath = strUserId + "_";
                strTemplatePath = strTemplatePath + strReportId + "_" + strReportGuid + "." + strReportType.ToLower();
                strRevwFileNamePath = StrFilePath;

                XmlDataDocument docDataSourceXml;
                // RECORD_COUNT counts every ROW element anywhere under
                // ReportInformation/ReportDataSource/XMLDataSource; it stays "0" when the data
                // file has no XML data source.
                if (DsxmlDocment.DocumentElement.SelectSingleNode("ReportInformation") != null && DsxmlDocment.DocumentElement.SelectSingleNode("ReportInformation/ReportDataSource/XMLDataSource") != null)
                {
                    docDataSourceXml = DwXMLUtilBO.convertNodeToDocument(DsxmlDocment.DocumentElement.SelectSingleNode("ReportInformation/ReportDataSource/XMLDataSource"));
                    strRecordCount = docDataSourceXml.SelectNodes("//ROW").Count.ToString();
                }

                // From here docMacroInputXml is the report's REPORT_RUNTIME_XML, and the data
                // source values fetched above are written into its tags.
                docMacroInputXml = DwXMLUtilBO.getInputDocument(strRuntimeTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATASOURCE_ID", strDataSourceIdTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATASOURCE_NAME", strDataSourceNameTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "PROVIDER", strProviderTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "SERVER", strServerNameTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "DATABASE", strDataBaseTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "USERID", strUserIdTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "PORT_NO", strPortTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "USER_PASSWORD", strUserPassTag);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "OUTPUT_FILE", strTemplatePath);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "USER_ID", strUserId);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "ROLE_ID", strRoleId);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "REPORT_ID", strReportId);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "REPORT_NAME", strReportname);
                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "LANG_ID", strLanguageId);


                XmlNodeList nodelist_SP_PARAMS_LIST = docMacroInputXml.GetElementsByTagName("ROW");
                XmlElement eleRow = (XmlElement)nodelist_SP_PARAMS_LIST.Item(0);

                XmlNode node = DsxmlDocment.ImportNode(eleRow, true);



                if (DsxmlDocment.SelectSingleNode("INPUTXML") != null)
                {
                    DsxmlDocment.GetElementsByTagName("INPUTXML").Item(0).AppendChild(node);
                }

                string strFileTOBECreated = "<XML_DATA_FILENAME>" + strRevwFileNamePath + "</XML_DATA_FILENAME>";
                XmlDataDocument docRuntimeInputXml = DwXMLUtilBO.getInputDocument(strFileTOBECreated);
                // PLOPOPTION "N", the new REPORT_GUID and the full data file path are appended
                // under the root.
                DwXMLUtilBO.appendToElement(docMacroInputXml, docMacroInputXml.DocumentElement, docRuntimeOutputXml);
                DwXMLUtilBO.appendToElement(docMacroInputXml, docMacroInputXml.DocumentElement, docReportObjXml);
                DwXMLUtilBO.appendToElement(docMacroInputXml, docMacroInputXml.DocumentElement, docRuntimeInputXml);
                // Empty RVW_INFO marker under the first REPORT_RUNTIME_XML; GeneratePDFReport
                // removes it again before sending its runtime request.
                strReportInputXml = "<RVW_INFO/>";
                docSettingsXml = DwXMLUtilBO.getInputDocument(strReportInputXml);

                DwXMLUtilBO.setDocumentTagValue(docMacroInputXml, "OUTPUT_FILE", strTemplatePath);
                XmlNode TemplateNode = docSettingsXml.DocumentElement;
                TemplateNode = docMacroInputXml.ImportNode(TemplateNode, true);
                docMacroInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).AppendChild(TemplateNode);

                docCDRXDIReportXml = DwXMLUtilBO.getInputDocument(strPlatformFlag);
                if (strXLRefreshXml == "Y")
                {
                    DwXMLUtilBO.appendToElement(docMacroInputXml, docMacroInputXml.DocumentElement, docCDRXDIReportXml);
                }

                XmlNode docConstantValue;
                // TEMPLATE_ID is sent empty inside a RECORDSET wrapper, so GeneratePDFReport reads
                // an empty template ID and builds the default template name.
                string TempXml = "<RECORDSET><TEMPLATE_ID>" + strTemplateId + "</TEMPLATE_ID></RECORDSET>";
                XmlDataDocument TempletXml;
                TempletXml = DwXMLUtilBO.getInputDocument(TempXml);
                docConstantValue = TempletXml.DocumentElement;
                docConstantValue = docMacroInputXml.ImportNode(docConstantValue, true);
                docMacroInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).AppendChild(docConstantValue);

                if (strPackage == "Y")
                {
                    XmlDataDocument docXmlDataReportXml = DwXMLUtilBO.getInputDocument("<XMLDATAREPORT>Y</XMLDATAREPORT>");
                    DwXMLUtilBO.appendToElement(docMacroInputXml, docMacroInputXml.DocumentElement, docXmlDataReportXml);
                }

                // FIELD_DELIMITER is sent empty, which GeneratePDFReport turns into a comma.
                string strDelimiterXml = "<RECORDSET><FIELD_DELIMITER>" + strFieldDelimiter + "</FIELD_DELIMITER></RECORDSET>";
                XmlDataDocument docDelimiterXml = DwXMLUtilBO.getInputDocument(strDelimiterXml);
                XmlNode DelimiterNode = docDelimiterXml.DocumentElement;
                DelimiterNode = docMacroInputXml.ImportNode(DelimiterNode, true);
                docMacroInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).AppendChild(DelimiterNode);

                // Paper settings come either from Customization entries (when the root is
                // ReportDataInput) or from a PAPER_SETTINGS child of the root; without either, the
                // defaults give an empty size and "0" width and height.
                if (DsxmlDocment.SelectSingleNode("ReportDataInput/ReportInformation/ReportCustomization/Customization") != null || DsxmlDocment.DocumentElement.SelectSingleNode("PAPER_SETTINGS") != null)
                {
                    if (DsxmlDocment.SelectSingleNode("ReportDataInput/ReportInformation/ReportCustomization/Customization") != null)
                    {
                        XmlNodeList nodelist1 = DsxmlDocment.SelectNodes("ReportDataInput/ReportInformation/ReportCustomization/Customization");
                        if (nodelist1.Count > 0)
                        {
                            for (int i = 0; i < nodelist1.Count; i++)
                            {
                                if (nodelist1[i] != null)
                                {
                                    // Order matters: width and height entries are taken only after
                                    // the PaperSize entry has set "CustomPaperSize", and an entry
                                    // missing CustomName or CustomValue throws.
                                    strCurrentCustomName = nodelist1[i].Attributes["CustomName"].Value;
                                    if (strCurrentCustomName == "PaperSize")
                                    {
                                        strCustomName = nodelist1[i].Attributes["CustomName"].Value;
                                        strCustomValue = nodelist1[i].Attributes["CustomValue"].Value;
                                    }
                                    if ((strCurrentCustomName == "CustomPaperWidth") && (strCustomValue == "CustomPaperSize"))
                                    {
                                        strCustomPaperWidth = nodelist1[i].Attributes["CustomValue"].Value;
                                    }
                                    if ((strCurrentCustomName == "CustomPaperHeight") && (strCustomValue == "CustomPaperSize"))
                                    {
                                        strCustomPaperHeight = nodelist1[i].Attributes["CustomValue"].Value;
                                    }
                                }
                                // For example entries PaperSize="A4" give size "A4";
                                // PaperSize="CustomPaperSize", then width "800" and height "600",
                                // give an empty size with 800 by 600.
                                if (strCustomValue != "CustomPaperSize")
                                {
                                    strPaperSize = strCustomValue;
                                }
                            }
                        }
                    }
                    else if (DsxmlDocment.DocumentElement.SelectSingleNode("PAPER_SETTINGS") != null)
                    {
                        // The PAPER_SETTINGS form works the same way: CUSTOM_NAME
                        // "CustomPaperSize" reads CUSTOM_WIDTH and CUSTOM_HEIGHT, and any other
                        // name becomes the paper size.
                        XmlElement eleTmp = DsxmlDocment.DocumentElement;
                        strCurrentCustomName = DwXMLUtilBO.getNodeValue(eleTmp, "CUSTOM_NAME");
                        if (strCurrentCustomName == "CustomPaperSize")
                        {
                            strCustomPaperWidth = DwXMLUtilBO.getNodeValue(eleTmp, "CUSTOM_WIDTH");
                            strCustomPaperHeight = DwXMLUtilBO.getNodeValue(eleTmp, "CUSTOM_HEIGHT");
                        }
                        else
                            strPaperSize = strCurrentCustomName;
                    }
                }

                // GeneratePDFReport and GenerateXmlDSReport read PAPERSIZE, PAPERWIDTH and
                // PAPERHEIGHT back from this element to work out the page size in pixels.
                string strPaperSettingsXml = "<PAPER_SETTINGS><CUSTOMNAME>" + strCustomName + "</CUSTOMNAME><CUSTOMVALUE>" + strCustomValue + "</CUSTOMVALUE><PAPERSIZE>" + strPaperSize + "</PAPERSIZE><PAPERWIDTH>" + strCustomPaperWidth + "</PAPERWIDTH><PAPERHEIGHT>" + strCustomPaperHeight + "</PAPERHEIGHT></PAPER_SETTINGS>";
                docPaperxml = DwXMLUtilBO.getInputDocument(strPaperSettingsXml);
                XmlNode PaperNode = docPaperxml.DocumentElement;
                PaperNode = docMacroInputXml.ImportNode(PaperNode, true);
                docMacroInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).AppendChild(PaperNode);

                XmlNode RowXmlNode;
                XmlDataDocument docRowXml = DwXMLUtilBO.getInputDocument("<RECORD_COUNT>" + strRecordCount + "</RECORD_COUNT>");
                RowXmlNode = docRowXml.DocumentElement;
                RowXmlNode = docMacroInputXml.ImportNode(RowXmlNode, true);
                docMacroInputXml.GetElementsByTagName("REPORT_RUNTIME_XML").Item(0).AppendChild(RowXmlNode);

                // The returned string can hold the decrypted data source password, so it is logged
                // only through maskPassword.
                strRevwFileNamePath = DwXMLUtilBO.getXML(docMacroInputXml);
                txtWriter.WriteLine("Info        :  {0}      : [strReportRuntimeXML] : {1} : {2}", "formReportInputXml", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(strRevwFileNamePath));
                txtWriter.WriteLine("Info        :  {0}      : [C_STR_END]           : {1} : {2}", "formReportInputXml", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strRevwFileNamePath;
            }
            catch (Exception exp)
            {
                txtWriter.WriteLine("Exception   :  {0}      : [ERROR]         : {1} : {2}", "formReportInputXml", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                docInputXml = null;
                docMacroInputXml = null;
                docCDRXDIReportXml = null;
                docAppInputxml = null;
                docSettingsXml = null;
                docPaperxml = null;
                docTempXml = null;
            }
        }
        /// <summary>
        /// Runs two stored procedures on a connection of its own built from ConnectionString (the
        /// a_objConnection parameter is not used): one for the data source type, then one for the
        /// runtime details; it returns OUTPUTXML with the first RECORDSET under RUNTIME_DETAILS.
        /// </summary>
        public string getRuntimeDetail(OleDbConnection a_objConnection, string a_strInputXML, string a_strCustomerId)
        {
            XmlDataDocument docOutputXml;
            string strRuntimeDetailOutput;
            string strRuntimeOutputXml = "";
            XmlDataDocument docRuntimeOutputXml;
            XmlDataDocument docReportRuntimeXml;
            XmlDataDocument docRuntimeInputXml;
            XmlNode ndFileTagValue;
            XmlNode ndRuntimespCall;
            XmlNode ndRunttimeXPath;
            string strReportPath = "";
            string strReportguid = "";
            string strOutputXml;
            string strDataxml;
            string strReportRuntimeXml;
            string decoPassword;
            string password;
            string strFormatFlag;
            string strSuppreportconcat;
            string segmentCode = "";
            string platform_flag = "";
            string partner_name = "";
            string strDatasourceType;
            OleDbConnection docConnection = null;
            DataSet datasetRuntimeDS = null;
            OleDbDataAdapter oleAdapterRunTimeDs = null;
            OleDbCommand odbCmdRuntimeDS = null;
            DataSet datasetRuntimeDsNew = null;
            OleDbDataAdapter oleAdapterRunTimeDsNew = null;
            OleDbCommand odbCmdRuntimeDsNew = null;
            try
            {
                txtWriter.WriteLine("Info        :  {0}        : [C_STR_START]         : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}        : [a_strInputXML]       : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);
                docRuntimeInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);

                if (docRuntimeInputXml.DocumentElement.GetElementsByTagName("REPORT_GUID").Item(0) != null)
                {
                    strReportguid = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "REPORT_GUID");
                }
                strOutputXml = "<OUTPUTXML><SCREEN_LITERALS/><RUNTIME_DETAILS/></OUTPUTXML>";
                docOutputXml = DwXMLUtilBO.getInputDocument(strOutputXml);
                docRuntimeInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                strRuntimeDetailOutput = "<INPUTXML><LANG_ID>0</LANG_ID><REPORT_ID>0</REPORT_ID><PLATFORM_FLAG></PLATFORM_FLAG></INPUTXML>";
                string roleId = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "ROLE_ID");
                string segmentCode_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "SEGMENT_CODE");
                string reportName_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "REPORT_NAME");
                string langId_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "LANG_ID");
                string reportId_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "REPORT_ID");
                platform_flag = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "PLATFORM_FLAG");
                string ouId_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "OU_ID");
                string userId_temp = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "USER_ID");
                partner_name = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "PARTNER_NAME");
                segmentCode = DwXMLUtilBO.getDocumentTagValue(docRuntimeInputXml, "SEGMENT_CODE");

                docRuntimeInputXml = DwXMLUtilBO.getInputDocument(strRuntimeDetailOutput);
                DwXMLUtilBO.setDocumentTagValue(docRuntimeInputXml, "LANG_ID", langId_temp);     // <LANG_ID>
                DwXMLUtilBO.setDocumentTagValue(docRuntimeInputXml, "REPORT_ID", reportId_temp);  // <REPORT_ID>
                DwXMLUtilBO.setDocumentTagValue(docRuntimeInputXml, "PLATFORM_FLAG", platform_flag);// <PLATFORM_FLAG>
                strRuntimeDetailOutput = docRuntimeInputXml.OuterXml;



                // Parameters are added in the procedure's parameter order, since the OLE DB
                // provider binds stored-procedure parameters by position rather than by name.
                docConnection = new OleDbConnection(ConnectionString);
                docConnection.Open();
                datasetRuntimeDS = new DataSet();
                odbCmdRuntimeDS = new OleDbCommand();
                odbCmdRuntimeDS.Connection = docConnection;
                odbCmdRuntimeDS.CommandType = CommandType.StoredProcedure;
                odbCmdRuntimeDS.CommandText = "dw_rs_get_datasource_type";
                OleDbParameter sqlParamsp_Get_Datasource_Type_actName_LangId1 = odbCmdRuntimeDS.Parameters.Add("@a_i_lang_id", OleDbType.Integer);
                sqlParamsp_Get_Datasource_Type_actName_LangId1.Direction = ParameterDirection.Input;
                sqlParamsp_Get_Datasource_Type_actName_LangId1.Value = langId_temp;
                OleDbParameter sqlParamsp_Get_Datasource_Type_actName_ReportId1 = odbCmdRuntimeDS.Parameters.Add("@a_n_report_id", OleDbType.Numeric, 100);
                sqlParamsp_Get_Datasource_Type_actName_ReportId1.Direction = ParameterDirection.Input;
                sqlParamsp_Get_Datasource_Type_actName_ReportId1.Value = reportId_temp;
                OleDbParameter sqlParamsp_Get_Datasource_Type_actName_ErrorId1 = odbCmdRuntimeDS.Parameters.Add("@a_n_error_id", OleDbType.Numeric);
                sqlParamsp_Get_Datasource_Type_actName_ErrorId1.Direction = ParameterDirection.Output;
                OleDbParameter sqlParamsp_Get_Datasource_Type_actName_ErrorType1 = odbCmdRuntimeDS.Parameters.Add("@a_i_error_type", OleDbType.Integer);
                sqlParamsp_Get_Datasource_Type_actName_ErrorType1.Direction = ParameterDirection.Output;
                OleDbParameter sqlParamsp_Get_Datasource_Type_actName_ErrorDescription1 = odbCmdRuntimeDS.Parameters.Add("@a_s_error_desc", OleDbType.VarChar, 2000);
                sqlParamsp_Get_Datasource_Type_actName_ErrorDescription1.Direction = ParameterDirection.Output;
                oleAdapterRunTimeDs = new OleDbDataAdapter(odbCmdRuntimeDS);
                // Fill runs the procedure and keeps its result rows; the error output parameters
                // are not read afterwards.
                oleAdapterRunTimeDs.Fill(datasetRuntimeDS);
                strDataxml = DwXMLUtilBO.DstoDocument(datasetRuntimeDS).OuterXml;

                txtWriter.WriteLine("Info        :  {0}        : [strDSOutputXml]      : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strDataxml);

                docRuntimeOutputXml = DwXMLUtilBO.getInputDocument(strDataxml);

                strRuntimeOutputXml = "<OUTPUTXML><RECORD_DETAILS>" + strDataxml + "</RECORD_DETAILS></OUTPUTXML>";
                // DATASOURCE_TYPE from the first row decides below whether the stored data source
                // password is decrypted; type "4" skips that step.
                strDatasourceType = DwXMLUtilBO.getDocumentTagValue(docRuntimeOutputXml, "DATASOURCE_TYPE");
                strRuntimeOutputXml = strRuntimeOutputXml.Replace("<NAME>SHEET NO</NAME><VALUE>1</VALUE>", "<NAME>SHEET NO</NAME><VALUE>10</VALUE>");

                // The connection is closed and reopened before the second procedure is run on it.
                docConnection.Close();
                docConnection.Open();
                datasetRuntimeDsNew = new DataSet();
                odbCmdRuntimeDsNew = new OleDbCommand();
                odbCmdRuntimeDsNew.Connection = docConnection;
                odbCmdRuntimeDsNew.CommandType = CommandType.StoredProcedure;
                odbCmdRuntimeDsNew.CommandText = "dw_rs_runtime_dtl_rtr";

                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_UserId = odbCmdRuntimeDsNew.Parameters.Add("@a_s_user_id", OleDbType.VarChar, 30);
                sqlParamsp_Report_RunTime_Details_actName_UserId.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_UserId.Value = userId_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_RoleId = odbCmdRuntimeDsNew.Parameters.Add("@a_n_role_id", OleDbType.Numeric, 10);
                sqlParamsp_Report_RunTime_Details_actName_RoleId.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_RoleId.Value = roleId;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_OuId = odbCmdRuntimeDsNew.Parameters.Add("@a_n_ou_id", OleDbType.Numeric, 30);
                sqlParamsp_Report_RunTime_Details_actName_OuId.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_OuId.Value = ouId_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_SegmentCode = odbCmdRuntimeDsNew.Parameters.Add("@a_s_segment_code", OleDbType.VarChar, 100);
                sqlParamsp_Report_RunTime_Details_actName_SegmentCode.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_SegmentCode.Value = segmentCode_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ReportId = odbCmdRuntimeDsNew.Parameters.Add("@a_n_report_id", OleDbType.Numeric, 30);
                sqlParamsp_Report_RunTime_Details_actName_ReportId.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_ReportId.Value = reportId_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ReportName = odbCmdRuntimeDsNew.Parameters.Add("@a_s_report_name", OleDbType.VarChar, 255);
                sqlParamsp_Report_RunTime_Details_actName_ReportName.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_ReportName.Value = reportName_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ReportLangId = odbCmdRuntimeDsNew.Parameters.Add("@a_i_report_lang_id", OleDbType.Integer);
                sqlParamsp_Report_RunTime_Details_actName_ReportLangId.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_ReportLangId.Value = langId_temp;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_SheetNo = odbCmdRuntimeDsNew.Parameters.Add("@a_i_sheet_no", OleDbType.Integer);
                sqlParamsp_Report_RunTime_Details_actName_SheetNo.Direction = ParameterDirection.Input;
                // The runtime details are always requested for sheet 1.
                sqlParamsp_Report_RunTime_Details_actName_SheetNo.Value = 1;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_PartnerName = odbCmdRuntimeDsNew.Parameters.Add("@a_s_partner_name", OleDbType.VarChar, 50);
                sqlParamsp_Report_RunTime_Details_actName_PartnerName.Direction = ParameterDirection.Input;
                sqlParamsp_Report_RunTime_Details_actName_PartnerName.Value = partner_name;

                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ErrorId = odbCmdRuntimeDsNew.Parameters.Add("@a_n_error_id", OleDbType.Numeric, 10);
                sqlParamsp_Report_RunTime_Details_actName_ErrorId.Direction = ParameterDirection.Output;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ErrorType = odbCmdRuntimeDsNew.Parameters.Add("@a_i_error_type", OleDbType.Integer);
                sqlParamsp_Report_RunTime_Details_actName_ErrorType.Direction = ParameterDirection.Output;
                OleDbParameter sqlParamsp_Report_RunTime_Details_actName_ErrorDescription = odbCmdRuntimeDsNew.Parameters.Add("@a_s_error_desc", OleDbType.VarChar, 1000);
                sqlParamsp_Report_RunTime_Details_actName_ErrorDescription.Direction = ParameterDirection.Output;
                oleAdapterRunTimeDsNew = new OleDbDataAdapter(odbCmdRuntimeDsNew);
                oleAdapterRunTimeDsNew.Fill(datasetRuntimeDsNew);
                strRuntimeOutputXml = DwXMLUtilBO.DstoDocument(datasetRuntimeDsNew).OuterXml;
                txtWriter.WriteLine("Info        :  {0}        : [strRuntimeOutputXML] : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(strRuntimeOutputXml));

                docReportRuntimeXml = DwXMLUtilBO.getInputDocument(strRuntimeOutputXml);
                strRuntimeOutputXml = "<OUTPUTXML><RUNTIME_DETAILS>" + strRuntimeOutputXml + "</RUNTIME_DETAILS></OUTPUTXML>";
                docConnection.Close();
                docReportRuntimeXml = DwXMLUtilBO.getInputDocument(strRuntimeOutputXml);
                // RUNTIME_DETAILS TAG
                ndFileTagValue = DwXMLUtilBO.getNode(docReportRuntimeXml, "RECORDSET");
                strReportRuntimeXml = DwXMLUtilBO.convertNodeToString(ndFileTagValue);

                ndRuntimespCall = DwXMLUtilBO.getNode(docReportRuntimeXml, "REPORT_ENGINE_XML");
                if (ndRuntimespCall != null)
                {
                    DwXMLUtilBO.convertNodeToString(ndRuntimespCall);

                }
                ndRunttimeXPath = DwXMLUtilBO.getNode(docReportRuntimeXml, "SUBREPORT_ENGINE_XML");
                DwXMLUtilBO.convertNodeToString(ndRunttimeXPath);
                docReportRuntimeXml = DwXMLUtilBO.getInputDocument(strReportRuntimeXml);
                password = "";
                // Except for type "4", USER_PASSWORD is decrypted and written back, so callers get
                // the plain value; that is why every log line of this XML goes through
                // maskPassword.
                if (strDatasourceType != "4")
                {
                    decoPassword = DwXMLUtilBO.getDocumentTagValue(docReportRuntimeXml, "USER_PASSWORD");
                    password = DwEncryptUtilBO.decrypt(decoPassword);


                    DwXMLUtilBO.setDocumentTagValue(docReportRuntimeXml, "USER_PASSWORD", password);
                }

                strFormatFlag = DwXMLUtilBO.getDocumentTagValue(docReportRuntimeXml, "FORMAT_FLAG");
                strSuppreportconcat = DwXMLUtilBO.getDocumentTagValue(docReportRuntimeXml, "SUBREPORT_CONCAT");
                strReportPath = "";
                if (strFormatFlag != "")
                {
                    strReportPath = strFormatFlag.Substring(0, 1);
                    strReportPath = strReportPath + strFormatFlag.Substring(1);

                }
                strReportRuntimeXml = DwXMLUtilBO.getXML(docReportRuntimeXml);
                // The runtime XML goes into the RUNTIME_DETAILS element of the output template,
                // next to the empty SCREEN_LITERALS.
                DwXMLUtilBO.appendDocument(docOutputXml, "RUNTIME_DETAILS", strReportRuntimeXml);
                strOutputXml = DwXMLUtilBO.getXML(docOutputXml);
                txtWriter.WriteLine("Info        :  {0}        : [strOutputXML]        : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(strOutputXml));
                txtWriter.WriteLine("Info        :  {0}        : [C_STR_END]           : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strOutputXml;
            }
            catch (Exception exp)
            {
                txtWriter.WriteLine("Exception   :  {0}        : [ERROR]         : {1} : {2}", "getRuntimeDetail", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
            finally
            {
                docOutputXml = null;
                docRuntimeOutputXml = null;
                docRuntimeInputXml = null;
                docReportRuntimeXml = null;
                datasetRuntimeDS = null;
                oleAdapterRunTimeDs = null;
                odbCmdRuntimeDS = null;
                datasetRuntimeDsNew = null;
                oleAdapterRunTimeDsNew = null;
                odbCmdRuntimeDsNew = null;
                // Closes the connection on success and on failure.
                if (docConnection != null) docConnection.Close();
            }

        }
        #region task xml creation

        /// <summary>
        /// Returns the metadata stored for a report name, or a DWERROR document when the name is
        /// unknown, the metadata is empty or any step fails; it never throws, and it opens the log
        /// itself and closes it when done.
        /// </summary>
        public string GetMetaData(string a_strInputXML)
        {
            string methodName = "GetMetaData";
            //Child Input
            string strExpInputXml = "<ReportMetadataRequest><ReportContext><LANG_ID></LANG_ID><REPORT_NAME></REPORT_NAME><REPORT_TYPE>PDF</REPORT_TYPE><ROLE_ID></ROLE_ID><USER_ID></USER_ID></ReportContext></ReportMetadataRequest>";
            string strReportName = "";
            string resultXml = "";
            string strReportMetatData = "";
            string strLangId = "";
            string strReportType = "";
            string strRoleId = "";
            string strUserId = "";
            string xsdPath = "";

            XmlDataDocument docInputXml = null;
            XmlDataDocument docRptXml = null;

            DwDataSetBO rsQueDur;

            OleDbConnection a_conConnection;

            try
            {
                // Reopens the log, because getConnection closed it while the instance was being
                // constructed.
                strLogFilePath = RetrunLogPATH();
                txtWriter.WriteLine("Info        :  {0}             : [C_STR_START]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}             : [a_strInputXML]       : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);

                xsdPath = M_C_STR_REPORT_PATH;
                xsdPath = xsdPath + "DWReportMetadataInput.xsd";

                //Create DB Connection object passing Connection string in the Constructor
                a_conConnection = new OleDbConnection(ConnectionString);

                docInputXml = new XmlDataDocument();
                docInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);

                strReportName = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_NAME");

                strLangId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "LANG_ID");
                strReportType = DwXMLUtilBO.getDocumentTagValue(docInputXml, "REPORT_TYPE");
                strRoleId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "ROLE_ID");
                strUserId = DwXMLUtilBO.getDocumentTagValue(docInputXml, "USER_ID");

                // isnull turns NULL metadata into '', so NULL and empty metadata give the same
                // error; when several reports share the trimmed name, the first row's metadata is
                // used.
                string strSqlTask = "Select isnull(REP.report_metadata,'') 'REPORT_METADATA' from dw_report REP inner join dw_report_lang RLANG on REP.report_id = RLANG.report_id where ltrim(rtrim(RLANG.REPORT_NAME)) = ltrim(rtrim('" + escapeSqlLiteral(strReportName) + "'))";


                rsQueDur = DwDBUtilBO.runSQL(a_conConnection, strSqlTask);
                resultXml = DwXMLUtilBO.rsToXMLString(rsQueDur);

                txtWriter.WriteLine("Info        :  {0}             : [strOutputXML]        : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), resultXml);
                docRptXml = DwXMLUtilBO.getInputDocument(resultXml);
                resultXml = "";
                // Three outcomes: no row gives "Report name does not exist", an empty
                // REPORT_METADATA gives "Report metadata unavailable", and otherwise resultXml
                // stays empty so the stored metadata text is returned.
                if (docRptXml.SelectSingleNode("RECORDSET/ROW") == null)
                {
                    resultXml = "<OUTPUTXML><ROW><DWERROR>Report name does not exist</DWERROR></ROW></OUTPUTXML>";
                }
                else if (docRptXml.SelectSingleNode("RECORDSET/ROW/REPORT_METADATA") != null)
                {
                    if (docRptXml.SelectSingleNode("RECORDSET/ROW/REPORT_METADATA").InnerText == "") { resultXml = "<OUTPUTXML><ROW><DWERROR>Report metadata unavailable</DWERROR></ROW></OUTPUTXML>"; }
                }

                if (resultXml == "")
                {
                    docInputXml = DwXMLUtilBO.getInputDocument(strExpInputXml);
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "LANG_ID", strLangId);
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "REPORT_TYPE", strReportType);
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "ROLE_ID", strRoleId);
                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "USER_ID", strUserId);

                    DwXMLUtilBO.setDocumentTagValue(docInputXml, "REPORT_NAME", strReportName);

                    if (docRptXml.SelectSingleNode("/RECORDSET/ROW/REPORT_METADATA") != null)
                    {
                        strReportMetatData = docRptXml.SelectSingleNode("/RECORDSET/ROW/REPORT_METADATA").InnerText;
                    }

                    resultXml = strReportMetatData;
                    xsdPath = M_C_STR_REPORT_PATH;
                    xsdPath = xsdPath + "DWReportMetadataOutput.xsd";
                }
                txtWriter.WriteLine("Info        :  {0}             : [strOutputXML]        : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), resultXml);
                txtWriter.WriteLine("Info        :  {0}             : [C_STR_END]           : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return resultXml;
            }
            catch (System.Exception exp)
            {
                txtWriter.WriteLine("Exception   :  {0}             : [ERROR]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);

                // Exceptions are turned into a DWERROR document carrying the message, so callers
                // must check the returned XML rather than catch.
                return resultXml = "<OUTPUTXML><ROW><DWERROR>" + exp.Message + "</DWERROR></ROW></OUTPUTXML>";

            }
            finally
            {
                docInputXml = null;
                docRptXml = null;
                rsQueDur = null;
                // Closes the log opened at the start; any later writes need another RetrunLogPATH
                // call.
                txtWriter.Flush();
                txtWriter.Close();

            }
        }

        /// <summary>
        /// Checks an XML string against an XSD file and throws when it does not conform; a
        /// CUSTOMER_INFO child of the root is removed first, so it is never validated.
        /// </summary>
        public void ValidateMetadataRequestXml(string a_strInputXML, string a_xsdFilePath, string strRequestFrom)
        {
            string methodName = "ValidateMetadataRequestXml";
            XmlTextReader textReader = null;
            XmlSchemaCollection schemaCollection = null;
            XmlValidatingReader reader = null;
            XmlDataDocument docCustomerInfo = null;

            try
            {
                txtWriter.WriteLine("Info        :  {0}             : [C_STR_START]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}             : [a_strInputXML]       : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);

                docCustomerInfo = DwXMLUtilBO.getInputDocument(a_strInputXML);
                if (docCustomerInfo.DocumentElement.SelectSingleNode("CUSTOMER_INFO") != null)
                {
                    docCustomerInfo.DocumentElement.RemoveChild(docCustomerInfo.DocumentElement.SelectSingleNode("CUSTOMER_INFO"));
                    a_strInputXML = docCustomerInfo.OuterXml;
                }

                // Load the XmlSchemaCollection 
                textReader = new XmlTextReader(a_xsdFilePath);
                schemaCollection = new XmlSchemaCollection();
                schemaCollection.Add(null, textReader);

                // Set the validation settings.
                reader = new XmlValidatingReader(a_strInputXML, XmlNodeType.Document, null);
                reader.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver(System.Xml.Resolvers.XmlKnownDtds.None);
                reader.Schemas.Add(schemaCollection);
                reader.ValidationType = ValidationType.Schema;

                // Read and validating the input xml.
                while (reader.Read()) { }
                reader.Close();

                txtWriter.WriteLine("Info        :  {0}             : [C_STR_END]           : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
            }
            catch (System.Exception exp)
            {
                string strErrMsg = "XML Validation failed : " + exp.Message;
                // The message prefix depends on strRequestFrom: "request", "response" or anything
                // else, e.g. "Metadata Request XML Validation failed : " followed by the original
                // message.
                if (strRequestFrom == "request") { strErrMsg = "Metadata Request XML Validation failed : " + exp.Message; }
                else if (strRequestFrom == "response") { strErrMsg = "Metadata Response XML Validation failed : " + exp.Message; }
                txtWriter.WriteLine("Exception       :  {0}             : [ERROR]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strErrMsg);

                throw new System.Exception(strErrMsg);

            }
            finally
            {
                if (textReader != null) textReader.Close();
                if (reader != null) reader.Close();
                textReader = null;
                schemaCollection = null;
                reader = null;

            }
        }

        /// <summary>
        /// Entry point for generating a report from a ReportDataInput document: looks up the report
        /// ID by name, saves the input as a data file under REPORT_PATH and returns
        /// generateJasperReport's result; other roots return an empty string and failures return a
        /// DWERROR document.
        /// </summary>
        public string GenerateRESReport(string a_strInputXML)
        {
            string methodName = "GenerateRESReport";
            string strReportRootPath = "";
            string strReportName = "";
            string strDataFileName = "";
            string strGUID = "";
            string strReportOutput = "";
            string strOutputXml;
            string strReportInputXml = "";
            string strReportId = "";
            XmlDataDocument docAppInputxml = null;
            XmlDataDocument docExpInputXml = null;

            try
            {
                strLogFilePath = RetrunLogPATH();
                txtWriter.WriteLine("Info        :  {0}       : [C_STR_START]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                txtWriter.WriteLine("Info        :  {0}       : [a_strInputXML]       : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), a_strInputXML);

                docExpInputXml = DwXMLUtilBO.getInputDocument(a_strInputXML);
                strReportRootPath = M_C_STR_REPORT_PATH;
                if (docExpInputXml.SelectSingleNode("ReportDataInput") != null)
                {
                    strReportName = DwXMLUtilBO.getDocumentTagValue(docExpInputXml, "REPORT_NAME");

                    strReportInputXml = "<INPUTXML><RECORDSET><ROW><REPORT_NAME>" + strReportName + "</REPORT_NAME></ROW></RECORDSET><PLATFORM_TYPE>RVW</PLATFORM_TYPE><CUSTOMER_INFO><SAAS_CUSTOMER_ID></SAAS_CUSTOMER_ID></CUSTOMER_INFO></INPUTXML>";

                    OleDbConnection dbConnection = new OleDbConnection(ConnectionString);
                    strOutputXml = getReportIDFromName(strReportInputXml, dbConnection);
                    docAppInputxml = DwXMLUtilBO.getInputDocument(strOutputXml);
                    strReportId = DwXMLUtilBO.getDocumentTagValue(docAppInputxml, "REPORT_ID");

                    // An unknown report name returns an error document before any file is saved.
                    if (strReportId == "")
                    {
                        string strErrorValue = "<OUTPUTXML><ROW><DWERROR>Report doesn't exist</DWERROR></ROW></OUTPUTXML>";
                        return strErrorValue;
                    }
                    // The same GUID names the data file here and is passed on as the report GUID,
                    // so formReportInputXml and GeneratePDFReport rebuild the same
                    // "<id>_DATA_<guid>.xml" name.
                    strGUID = System.Guid.NewGuid().ToString();
                    strDataFileName = strReportId + "_DATA_" + strGUID + ".xml";

                    // Save the input as the report data file
                    DwUtilBO.saveFile(strReportRootPath, strDataFileName, a_strInputXML);
                    strReportOutput = "<OUTPUTXML><ROW><XML_DATA_FILENAME>" + strDataFileName + "</XML_DATA_FILENAME></ROW></OUTPUTXML>";
                    strReportOutput = generateJasperReport(strDataFileName, strGUID, a_strInputXML);
                }
                txtWriter.WriteLine("Info        :  {0}       : [strOutputXml]        : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strReportOutput);
                txtWriter.WriteLine("Info        :  {0}       : [C_STR_END]           : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strReportOutput;
            }
            catch (System.Exception exp)
            {
                strOutputXml = "<OUTPUTXML><ROW><DWERROR>" + exp.Message + "</DWERROR></ROW></OUTPUTXML>";
                txtWriter.WriteLine("Exception   :  {0}       : [ERROR]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strOutputXml);
                return strOutputXml;
            }
            finally
            {
                docAppInputxml = null;
                docExpInputXml = null;
                // Closes the log reopened at the start, after the nested calls have finished
                // writing to it.
                txtWriter.Flush();
                txtWriter.Close();
            }
        }
        /// <summary>
        /// Chains formReportInputXml, which reads the saved data file (an empty input string is
        /// passed since the file is read instead), and GeneratePDFReport, which gets the original
        /// input as its SP root XML for parameter values.
        /// </summary>
        public string generateJasperReport(string a_strDataFileName, string a_strReportGuid, string a_strInputXml)
        {
            string methodName = "generateJasperReport";

            try
            {
                txtWriter.WriteLine("Info        :  {0}    : [C_STR_START]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_START);
                OleDbConnection dbConnection = new OleDbConnection(ConnectionString);
                string strInputXML = formReportInputXml("", a_strReportGuid, dbConnection, a_strDataFileName);
                txtWriter.WriteLine("Info        :  {0}    : [strInputXML]         : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), maskPassword(strInputXML));
                string strValue = GeneratePDFReport(dbConnection, strInputXML, a_strReportGuid,a_strInputXml);

                txtWriter.WriteLine("Info        :  {0}    : [strValue]            : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), strValue);
                txtWriter.WriteLine("Info        :  {0}    : [C_STR_END]           : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), C_STR_END);
                return strValue;
            }
            catch (System.Exception exp)
            {
                txtWriter.WriteLine("Exception   :  {0}    : [ERROR]               : {1} : {2}", methodName, DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss:tt"), exp.Message);
                throw exp;
            }
        }
        #endregion

        /// <summary>
        /// Opens txtWriter on LOG_PATH plus a fixed file name: it creates the file when missing,
        /// deletes and restarts it when larger than LOG_FILE_SIZE, and otherwise appends; it always
        /// returns an empty string.
        /// </summary>
        private static String RetrunLogPATH()
        {
            // The path to save logfile
            String strLogFile = "";
            // Log file name
            String strLogFileName = "RDWDesktopLog.txt";
            // Contains Error
            String strLogError = "";

            try
            {
                // Concat LOGPATH + LOGFILENAME
                strLogFile = strLogPath + strLogFileName;

                //Checking whether file is exist or not
                if (File.Exists(strLogFile) == false)
                    txtWriter = new System.IO.StreamWriter(strLogFile);
                else // File is exist
                {
                    FileInfo fileInfo = new FileInfo(strLogFile);
                    long lngSize = fileInfo.Length;
                    // Only a file strictly larger than the limit is restarted; for a limit of
                    // 1048576, a 2000000-byte file is deleted while one of exactly 1048576 bytes
                    // is appended to.
                    if (lngSize > lngLogFileSize)
                    {
                        fileInfo.Delete();
                        txtWriter = new System.IO.StreamWriter(strLogFile);
                    }
                    else
                        txtWriter = new System.IO.StreamWriter(strLogFile, true);
                }
            }
            catch (Exception exp)
            {
                throw exp;

            }
            return strLogError;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a SQL string literal, e.g. "Q1's"
        /// becomes "Q1''s"; null is returned as null, and no other character is changed.
        /// </summary>
        private static String escapeSqlLiteral(String a_strValue)
        {
            if (a_strValue == null)
                return a_strValue;
            return a_strValue.Replace("'", "''");
        }

        /// <summary>
        /// Replaces the text of every USER_PASSWORD element with "****" before logging, e.g.
        /// "&lt;USER_PASSWORD&gt;abc&lt;/USER_PASSWORD&gt;" becomes
        /// "&lt;USER_PASSWORD&gt;****&lt;/USER_PASSWORD&gt;"; a self-closing tag has nothing to
        /// replace and is left alone.
        /// </summary>
        private static String maskPassword(String a_strXml)
        {
            if (a_strXml == null)
                return a_strXml;
            return Regex.Replace(a_strXml, "<USER_PASSWORD>[^<]*</USER_PASSWORD>", "<USER_PASSWORD>****</USER_PASSWORD>");
        }


        /// <summary>
        /// For each ROW of the input, runs the stored procedure named in SPNAME with the PARAM
        /// values and appends each output parameter marked SP_COLUMN_DIRECT "2" as a named element
        /// to the first result row; result is reassigned on every pass, so the XML built for the
        /// last ROW is returned, or an empty string when there are no rows.
        /// </summary>
        public static String FetchSPResult(OleDbConnection a_conSystem, String a_strInputXML)
        {

            try
            {

                XmlDataDocument inputxmldocument, finaldocument, docDrillXml;
                XmlElement sprow, spparamrow;
                //Read all the input param from the above document.
                XmlNodeList colsRow, colsSpParam, xlFillRow;
                XmlElement colRow;
                string result = "", SPName, param, value, type, paramType, SPColumnType;
                string strOutputXslt = "";
                string strDrillParamName = "";
                string strDrillParamValue = "";
                DwDataSetBO datasetOutPutDS;
                Hashtable hstInputParm = new Hashtable();
                OleDbType paramOleDbType;
                int inputParamNumber = 0;
                int paramDirection = 0;
                int outputParamCount;

                //Get all the Store Proc Parameters two tables
                strOutputXslt = "<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform' version='1.0'><xsl:template match='/RECORDSET'><RECORDSET><xsl:for-each select='ROW/PARAM[SP_COLUMN_DIRECT =\"2\"]'><ROW><COLUMN_NAME><xsl:value-of select = './COLUMN_NAME'/></COLUMN_NAME><VALUE><xsl:value-of select = './VALUE'/></VALUE><TYPE><xsl:value-of select = './TYPE'/></TYPE><SP_COLUMN_NUMBER><xsl:value-of select = './SP_COLUMN_NUMBER'/></SP_COLUMN_NUMBER></ROW></xsl:for-each></RECORDSET></xsl:template></xsl:stylesheet>";


                inputxmldocument = DwXMLUtilBO.getInputDocument(a_strInputXML);
                colsRow = DwXMLUtilBO.enumerateRows(inputxmldocument);
                for (int i = 0, j = colsRow.Count; i < j; i++)
                {
                    sprow = (XmlElement)colsRow.Item(i);
                    SPName = sprow.GetElementsByTagName("SPNAME").Item(0).FirstChild.InnerText;
                    colsSpParam = sprow.GetElementsByTagName("PARAM");

                    int intHash = colsSpParam.Count;
                    // The parameter table and input count are reset per ROW, so each procedure
                    // call sees only its own parameters.
                    hstInputParm.Clear();
                    inputParamNumber = 0;
                    for (int k = 0; k < intHash; k++)
                    {
                        value = "";
                        spparamrow = (XmlElement)colsSpParam.Item(k);
                        param = DwXMLUtilBO.getNodeValue(spparamrow, "NAME");
                        value = DwXMLUtilBO.getNodeValue(spparamrow, "VALUE");

                        type = DwXMLUtilBO.getNodeValue(spparamrow, "TYPE");

                        // Maps the TYPE text to getParamType's codes: STRING to 3 (VarWChar),
                        // NUMBER to 1 (Integer), CURRENCY to 2 (Numeric), DATE to 5 (Date), and
                        // any other text to 3.
                        if (type.Equals(G_C_STR_STRING))
                            paramType = "3";
                        else if (type.Equals(G_C_STR_NUMBER))
                            paramType = "1";
                        else if (type.Equals(G_C_STR_CURRENCY))
                            paramType = "2";
                        else if (type.Equals(G_C_STR_DATE))
                            paramType = "5";
                        else
                            paramType = "3";
                        paramOleDbType = getParamType(paramType);

                        SPColumnType = DwXMLUtilBO.getNodeValue(spparamrow, "DIR").ToUpper();

                        // Only parameters labelled "INPUT PARAM" are counted; a numeric DIR such
                        // as "1" sets the direction directly without counting, and non-numeric
                        // text other than the two labels makes int.Parse throw.
                        if (SPColumnType.Equals(G_C_STR_INPUT_PARAM))
                        {
                            paramDirection = DwParamBO.INPUT_PARAMETER;
                            inputParamNumber++;
                        }
                        else if (SPColumnType.Equals(G_C_STR_OUTPUT_PARAM))
                        {
                            paramDirection = DwParamBO.OUTPUT_PARAMETER;
                        }
                        else
                        {
                            paramDirection = int.Parse(SPColumnType);
                        }

                        // Keys are "1", "2", ... in PARAM order, so keys never repeat within one
                        // row.
                        hstInputParm.Add((k+1).ToString(), new DwParamBO(value, paramOleDbType, paramDirection));
                    }
                    //Executed SPROC and put the output XML into a document
                    datasetOutPutDS = DwDBUtilBO.RunSPReturnDataSetWithOutputParams(a_conSystem, SPName, hstInputParm);
                    finaldocument = DwXMLUtilBO.toDocument(datasetOutPutDS);
                    docDrillXml = DwXMLUtilBO.transformXML("<RECORDSET>" + sprow.OuterXml + "</RECORDSET>", strOutputXslt);

                    //Apply XSL for the Drill XML so we can scan through every COLUMN_NAME child.
                    xlFillRow = docDrillXml.DocumentElement.GetElementsByTagName("ROW");

                    outputParamCount = xlFillRow.Count;

                    for (int l = 0; l < outputParamCount; l++)
                    {
                        int intOutputParamRow = 0;
                        strDrillParamValue = null;
                        colRow = (XmlElement)xlFillRow.Item(l);
                        if (colRow.GetElementsByTagName("SP_COLUMN_NUMBER").Item(0).FirstChild != null)
                        {
                            intOutputParamRow = int.Parse(colRow.GetElementsByTagName("SP_COLUMN_NUMBER").Item(0).FirstChild.InnerText);
                            // The output value's index is the input count plus SP_COLUMN_NUMBER,
                            // e.g. 3 input parameters and column 1 give index 4; an empty
                            // SP_COLUMN_NUMBER leaves the index at 0.
                            intOutputParamRow = inputParamNumber + intOutputParamRow;
                        }

                        if (datasetOutPutDS.getObject(intOutputParamRow) != null)
                            strDrillParamValue = datasetOutPutDS.getObject(intOutputParamRow).ToString();

                        strDrillParamName = colRow.GetElementsByTagName("COLUMN_NAME").Item(0).FirstChild.InnerText;

                        // COLUMN_NAME becomes an element name, so it must be a valid XML name;
                        // text such as "@region" makes CreateElement throw.
                        XmlElement elem = finaldocument.CreateElement(strDrillParamName);

                        elem.InnerText = strDrillParamValue;
                        XmlNode tempDoc = finaldocument.ImportNode(elem, true);

                        // The value is appended to the first ROW of the procedure's result
                        // document, which must therefore contain at least one ROW.
                        finaldocument.GetElementsByTagName("ROW").Item(0).AppendChild(tempDoc);

                    }
                    result = DwXMLUtilBO.getXML(finaldocument);
                }
                return result;
            }
            catch (System.Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Turns a numeric code into an OLE DB parameter type: 1 Integer, 2 Numeric, 3 and 7
        /// VarWChar, 4 LongVarChar, 5 Date, 6 LongVarWChar, and any other number VarWChar; a
        /// non-numeric code makes int.Parse throw.
        /// </summary>
        private static OleDbType getParamType(String a_strParamType)
        {
            OleDbType paramType;
            switch (int.Parse(a_strParamType))
            {
                case 1:
                    paramType = OleDbType.Integer;
                    break;
                case 2:
                    paramType = OleDbType.Numeric;
                    break;
                case 3:
                    paramType = OleDbType.VarWChar;
                    break;
                case 4:
                    paramType = OleDbType.LongVarChar;
                    break;
                case 5:
                    paramType = OleDbType.Date;
                    break;
                case 6:
                    paramType = OleDbType.LongVarWChar;
                    break;
                case 7:
                    paramType = OleDbType.VarWChar;
                    break;
                default:
                    paramType = OleDbType.VarWChar;
                    break;
            }
            return paramType;
        }
        #endregion
    }
}
