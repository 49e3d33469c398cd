/*
 * Runs the report library against a SQL server that each test instance starts from the DW schema
 * script. The constructor seeds report 1 (language 1, with metadata) and report 2 (without
 * metadata), creates two procedures, and passes the server's port to Stands.WriteRdwSettings;
 * Dispose stops the server. xUnit builds a new instance for every [Fact], so each test sees this
 * data fresh. The tests cover metadata lookup and its error replies, procedure calls with output
 * and date parameters, schema validation of requests, plain queries over OLE DB and ODBC, and a
 * connection built from app settings.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using com.norvano.dw.Application.BusinessObjects.Util;
using ReportGeneration.ER;
using SqlServerStub;
using Xunit;

namespace AutoPrint.Tests
{
    public class LibraryDbTests : IDisposable
    {
        private readonly Server sql;

        public LibraryDbTests()
        {
            sql = Stands.StartSql("002_DwMetaDataClassLibrary/DwSchema.sql");
            // The doubled single quotes are SQL escapes, so report 1's metadata is stored with
            // single quotes, the exact text the first Metadata assert expects. Each GO ends a
            // batch, which is needed because CREATE PROCEDURE must start a batch of its own.
            // dw_test_double returns the name for @a_n_id and sets the output to twice the id, so
            // id 1 gives INVOICE and 2. dw_test_since returns the INVOICE row only when @a_d_since
            // is null.
            sql.Engine.RunScript(
                "INSERT INTO dw_report (report_id, report_metadata) VALUES (1, '<ReportMetadata><Param Name=''docno''/></ReportMetadata>');" +
                "INSERT INTO dw_report (report_id) VALUES (2);" +
                "INSERT INTO dw_report_lang (report_id, lang_id, report_name) VALUES (1, 1, 'INVOICE');" +
                "INSERT INTO dw_report_lang (report_id, lang_id, report_name) VALUES (2, 1, 'NOMETA');\nGO\n" +
                "CREATE PROCEDURE dw_test_double @a_n_id int, @a_n_double int OUTPUT AS\n" +
                "SELECT report_name NAME FROM dw_report_lang WHERE report_id = @a_n_id;\nSET @a_n_double = @a_n_id * 2;\nGO\n" +
                "CREATE PROCEDURE dw_test_since @a_d_since datetime AS\nSELECT report_name NAME FROM dw_report_lang WHERE report_id = 1 AND @a_d_since IS NULL;\nGO\n");
            Stands.WriteRdwSettings(sql.Port, 1, 1);
        }

        public void Dispose() { sql.Stop(); }

        private static string Request(string name)
        {
            // The elements come in the order LANG_ID, REPORT_NAME, REPORT_TYPE, ROLE_ID, USER_ID,
            // which the xs:sequence in ValidateMetadataRequestAgainstSchema requires.
            return "<ReportMetadataRequest><ReportContext><LANG_ID>1</LANG_ID><REPORT_NAME>" + name + "</REPORT_NAME><REPORT_TYPE>PDF</REPORT_TYPE><ROLE_ID>1</ROLE_ID><USER_ID>admin</USER_ID></ReportContext></ReportMetadataRequest>";
        }

        [Fact]
        public void MetadataOfAReportAndItsErrors()
        {
            DWErReportService service = new DWErReportService();
            Assert.Equal("<ReportMetadata><Param Name='docno'/></ReportMetadata>", service.Metadata(Request("INVOICE")));
            // An unknown name, and report 2, which was inserted without report_metadata, are
            // expected to come back as OUTPUTXML DWERROR strings rather than as exceptions.
            Assert.Equal("<OUTPUTXML><ROW><DWERROR>Report name does not exist</DWERROR></ROW></OUTPUTXML>", service.Metadata(Request("UNKNOWN")));
            Assert.Equal("<OUTPUTXML><ROW><DWERROR>Report metadata unavailable</DWERROR></ROW></OUTPUTXML>", service.Metadata(Request("NOMETA")));
            // With RDWDesktopSettings.xml moved away from beside the library, Metadata is expected
            // to throw FileNotFoundException instead of answering with a DWERROR. The finally
            // moves the file back so that later calls still find it.
            string settings = Path.Combine(Path.GetDirectoryName(typeof(DwErReportBO).Assembly.Location), "RDWDesktopSettings.xml");
            File.Move(settings, settings + ".away");
            try { Assert.Throws<FileNotFoundException>(() => service.Metadata(Request("INVOICE"))); }
            finally { File.Move(settings + ".away", settings); }
        }

        [Fact]
        public void FetchSPResultAddsOutputValueToTheRow()
        {
            // One procedure row. id is an input NUMBER with the value 1. double is an output whose
            // COLUMN_NAME, DOUBLED, names the element the expected result gives its value. With id
            // 1 the procedure yields NAME INVOICE and DOUBLED 2.
            string row = "<ROW><SPNAME>dw_test_double</SPNAME>" +
                "<PARAM><NAME>id</NAME><VALUE>1</VALUE><TYPE>NUMBER</TYPE><DIR>INPUT PARAM</DIR></PARAM>" +
                "<PARAM><NAME>double</NAME><VALUE></VALUE><TYPE>NUMBER</TYPE><DIR>OUTPUT PARAM</DIR><SP_COLUMN_DIRECT>2</SP_COLUMN_DIRECT><COLUMN_NAME>DOUBLED</COLUMN_NAME><SP_COLUMN_NUMBER>1</SP_COLUMN_NUMBER></PARAM>" +
                "</ROW>";
            // The connection string carries Provider=SQLOLEDB and the port of this test's own
            // server.
            var con = DwDBUtilBO.getConnection("Provider=SQLOLEDB; Server=127.0.0.1," + sql.Port + "; Database=DWDB; User ID =sa; Password=x");
            // The last assert passes only if the empty DATE value reaches the server as null,
            // because dw_test_since returns the INVOICE row only for a null @a_d_since.
            Assert.Equal("<RECORDSET><ROW><NAME>INVOICE</NAME><DOUBLED>2</DOUBLED></ROW></RECORDSET>", DwErReportBO.FetchSPResult(con, "<RECORDSET>" + row + "</RECORDSET>"));
            // each procedure row counts its own input parameters
            Assert.Equal("<RECORDSET><ROW><NAME>INVOICE</NAME><DOUBLED>2</DOUBLED></ROW></RECORDSET>", DwErReportBO.FetchSPResult(con, "<RECORDSET>" + row + row + "</RECORDSET>"));
            // a date parameter without a value goes as null
            Assert.Equal("<RECORDSET><ROW><NAME>INVOICE</NAME></ROW></RECORDSET>", DwErReportBO.FetchSPResult(con,
                "<RECORDSET><ROW><SPNAME>dw_test_since</SPNAME><PARAM><NAME>since</NAME><VALUE></VALUE><TYPE>DATE</TYPE><DIR>INPUT PARAM</DIR></PARAM></ROW></RECORDSET>"));
        }

        [Fact]
        public void ValidateMetadataRequestAgainstSchema()
        {
            // A unique name in the temp folder keeps repeated or parallel runs from sharing the
            // schema file.
            string xsd = Path.Combine(Path.GetTempPath(), "request" + Guid.NewGuid().ToString("N") + ".xsd");
            File.WriteAllText(xsd, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='ReportMetadataRequest'><xs:complexType><xs:sequence>" +
                "<xs:element name='ReportContext'><xs:complexType><xs:sequence><xs:element name='LANG_ID' type='xs:int'/><xs:element name='REPORT_NAME' type='xs:string'/>" +
                "<xs:element name='REPORT_TYPE' type='xs:string'/><xs:element name='ROLE_ID' type='xs:int'/><xs:element name='USER_ID' type='xs:string'/>" +
                "</xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>");
            DwErReportBO bo = new DwErReportBO();
            DwErReportBO.txtWriter = new StringWriter();
            bo.ValidateMetadataRequestXml(Request("INVOICE"), xsd, "request");
            // An extra CUSTOMER_INFO element after ReportContext is expected to pass, even though
            // the schema's sequence does not declare it.
            bo.ValidateMetadataRequestXml(Request("INVOICE").Replace("</ReportMetadataRequest>", "<CUSTOMER_INFO><SAAS_CUSTOMER_ID/></CUSTOMER_INFO></ReportMetadataRequest>"), xsd, "request");
            // "one" is not a valid xs:int, so validation fails with the request prefix. The third
            // argument "response" switches the prefix to the response wording, tested here with an
            // empty root that lacks the required ReportContext.
            Exception e = Assert.ThrowsAny<Exception>(() => bo.ValidateMetadataRequestXml(Request("INVOICE").Replace("<LANG_ID>1", "<LANG_ID>one"), xsd, "request"));
            Assert.StartsWith("Metadata Request XML Validation failed : ", e.Message);
            e = Assert.ThrowsAny<Exception>(() => bo.ValidateMetadataRequestXml("<ReportMetadataRequest/>", xsd, "response"));
            Assert.StartsWith("Metadata Response XML Validation failed : ", e.Message);
            // the schema file is let go after each validation
            File.WriteAllText(xsd, "");
        }

        [Fact]
        public void RunSqlOverOleDbAndOdbc()
        {
            // (nolock) is a SQL Server table hint. Ordering by report_id returns 1 and then 2,
            // which gives "INVOICE,NOMETA".
            DataTable t = DwDBUtilBO.runSQL(DwDBUtilBO.getConnection("Provider=SQLOLEDB; Server=127.0.0.1," + sql.Port + "; Database=DWDB; User ID =sa; Password=x"),
                "select report_name NAME from dw_report_lang (nolock) order by report_id").Tables[0];
            Assert.Equal("INVOICE,NOMETA", string.Join(",", Array.ConvertAll(t.Select(), r => (string)r["NAME"])));

            // The ODBC half needs the SQLite3 ODBC driver. Opening the connection creates the
            // database file, and the test deletes it at the end.
            string file = Path.Combine(Path.GetTempPath(), "odbc" + Guid.NewGuid().ToString("N") + ".db");
            using (OdbcConnection con = new OdbcConnection("Driver=SQLite3;Database=" + file))
            {
                con.Open();
                new OdbcCommand("create table t (a int, b varchar(10)); insert into t values (1, 'one'); insert into t values (2, 'two');", con).ExecuteNonQuery();
                t = DwDBUtilBO.runSQL(con, "select b from t where a = 2").Tables[0];
                Assert.Equal("two", t.Rows[0]["b"]);
            }
            File.Delete(file);
        }

        [Fact]
        public void ConnectionFromAppSettingsChangedThroughDwUtil()
        {
            // The five keys describe a connection with port 1 and an encrypted password. The query
            // returns only if getConnection() with no arguments reads the DBServer value that
            // UpdateAppSettingValue has just changed to the live port.
            DwUtilBO.AddAppSettingKey("DBServer", "127.0.0.1,1");
            DwUtilBO.AddAppSettingKey("DBDatabase", "DWDB");
            DwUtilBO.AddAppSettingKey("DBUserID", "sa");
            DwUtilBO.AddAppSettingKey("DBProvider", "SQLOLEDB");
            DwUtilBO.AddAppSettingKey("DBPassword", DwEncryptUtilBO.encrypt("x"));
            try
            {
                DwUtilBO.UpdateAppSettingValue("DBServer", "127.0.0.1," + sql.Port);
                Assert.Equal("1", DwDBUtilBO.runSQL(DwDBUtilBO.getConnection(), "select count(*) N from dw_report_lang where report_name = 'INVOICE'").Tables[0].Rows[0]["N"].ToString());
            }
            finally
            {
                // The finally removes every added key so that later tests don't see them; the last
                // assert checks that DBServer is really gone.
                foreach (string key in new[] { "DBServer", "DBDatabase", "DBUserID", "DBProvider", "DBPassword" }) DwUtilBO.RemoveAppSettingKey(key);
            }
            Assert.Null(System.Configuration.ConfigurationSettings.AppSettings["DBServer"]);
        }
    }
}
