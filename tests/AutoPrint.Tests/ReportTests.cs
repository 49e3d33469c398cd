/*
 * Calls DWErReportService.GenerateRESReport with a ReportDataInput XML and checks the reply
 * string, the PDF it points to and the requests seen on the ports written into
 * RDWDesktopSettings.xml. xUnit builds a new instance per test, so each test gets its own SQL
 * server with the Dw schema and sample reports, stopped in Dispose. The engine ports are
 * SplitEngine listeners, free ports with nothing behind them, or a raw TcpListener that never
 * answers.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ReportGeneration.ER;
using ReportServerStub;
using SqlServerStub;
using Xunit;

namespace AutoPrint.Tests
{
    public class ReportTests : IDisposable
    {
        private readonly Server sql;

        public ReportTests()
        {
            sql = Stands.StartSql("002_DwMetaDataClassLibrary/DwSchema.sql", "002_DwMetaDataClassLibrary/example/SampleReports.sql");
        }

        public void Dispose() { sql.Stop(); }

        // A ReportDataInput as MMDReport builds it.
        private static string Input(string report)
        {
            // The documentno_in and ctxt_ouinstance_in values here are what the PDF text checks
            // below look for.
            return "<ReportDataInput SchemaVersion='1.0.0.0'><ReportContext><USER_ID>admin</USER_ID><ROLE_ID>1</ROLE_ID><REPORT_NAME>" + report + "</REPORT_NAME><LANG_ID>1</LANG_ID><REPORT_TYPE>PDF</REPORT_TYPE><OU_ID>1</OU_ID><SEGMENT_CODE></SEGMENT_CODE><HOST_NAME>localhost</HOST_NAME></ReportContext>" +
                "<ReportInformation ReportName='" + report + "'><ReportCustomization><Customization CustomizationType='ReportParameter' CustomName='reportlogo' CustomValue='reportlogo.bmp'/></ReportCustomization><ReportDataSource><RDBMSDataSource><StoredProcedure ProcedureName='command'>" +
                "<SPParameter ParamName='guid' ParamValue='6f9619ff-8b86-d011-b42d-00c04fc964ff'/><SPParameter ParamName='documentno_in' ParamValue='DOC-77'/><SPParameter ParamName='doctype_in' ParamValue='INV'/>" +
                "<SPParameter ParamName='opt1_in' ParamValue='copy'/><SPParameter ParamName='opt2_in' ParamValue=''/><SPParameter ParamName='reportlogo' ParamValue=''/><SPParameter ParamName='ctxt_ouinstance_in' ParamValue='1'/>" +
                "</StoredProcedure></RDBMSDataSource></ReportDataSource></ReportInformation></ReportDataInput>";
        }

        [Fact]
        public void GenerateRESReportReturnsThePdfOfTheDocument()
        {
            // the engine's reply comes in two parts
            Stands.WriteRdwSettings(sql.Port, new Stands.SplitEngine(0).Port, new Stands.SplitEngine(0).Port);
            string output = new DWErReportService().GenerateRESReport(Input("invoice"));
            // The whole reply must be exactly one REPORTPATH row; the captured path is then read
            // back as PDF text.
            Match path = Regex.Match(output, "^<OUTPUTXML><ROW><REPORTPATH>(.*)</REPORTPATH></ROW></OUTPUTXML>$");
            Assert.True(path.Success, output);
            string text = Stands.PdfText(path.Groups[1].Value);
            Assert.Contains("Report: invoice", text);
            Assert.Contains("documentno_in: DOC-77", text);
            Assert.Contains("ctxt_ouinstance_in: 1", text);
        }

        [Fact]
        public void UnknownReportAndUnreachableEngineGiveDwError()
        {
            string folder = Stands.WriteRdwSettings(sql.Port, Stands.FreePort(), Stands.FreePort());
            DWErReportService service = new DWErReportService();
            // An unknown report yields this exact text even though neither engine port is
            // reachable.
            Assert.Equal("<OUTPUTXML><ROW><DWERROR>Report doesn't exist</DWERROR></ROW></OUTPUTXML>", service.GenerateRESReport(Input("nosuchreport")));
            Assert.StartsWith("<OUTPUTXML><ROW><DWERROR>", service.GenerateRESReport(Input("invoice")));
            // A failed generation leaves no PDF in the report folder.
            Assert.Empty(Directory.GetFiles(folder, "*.pdf"));
            // a heap query that times out closes its connection
            System.Net.Sockets.TcpListener silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            Stands.WriteRdwSettings(sql.Port, ((System.Net.IPEndPoint)silent.LocalEndpoint).Port, Stands.FreePort());
            string output = null;
            Thread report = new Thread(() => output = new DWErReportService().GenerateRESReport(Input("invoice")));
            report.Start();
            using (System.Net.Sockets.TcpClient client = silent.AcceptTcpClient())
            {
                // If the service kept the socket open, the second ReadLine would block for up to
                // 60 s and then throw instead of returning null.
                client.ReceiveTimeout = 60000;
                StreamReader request = new StreamReader(client.GetStream());
                Assert.Equal("ER_HE", request.ReadLine());
                // The request is one ER_HE line; the null that follows is end of stream, meaning
                // the service closed its side after timing out.
                Assert.Null(request.ReadLine());
            }
            silent.Stop();
            // Join makes the value the report thread wrote to output visible here.
            report.Join();
            Assert.StartsWith("<OUTPUTXML><ROW><DWERROR>", output);
        }

        [Fact]
        public void XmlDataSourceReportStartsRdwDesktopWithBothPaths()
        {
            string log = Path.Combine(Stands.Bin, "RDW_Desktop.log");
            File.Delete(log);
            // XML-data-source reports go to the port with the smaller heap, here the PDF port, whose reply comes in two parts
            Stands.SplitEngine pdf = new Stands.SplitEngine(0);
            // The XLS engine reports heap int.MaxValue and the PDF engine 0, which makes the PDF
            // port the smaller one.
            string folder = Stands.WriteRdwSettings(sql.Port, new Stands.SplitEngine(int.MaxValue).Port, pdf.Port);
            // For an XML-data-source report the reply is an empty string; the generated paths are
            // then found in RDW_Desktop.log beside the test binaries.
            Assert.Equal("", new DWErReportService().GenerateRESReport(Input("invoice_xml")));
            Assert.Contains(pdf.Requests, r => r.StartsWith("ER_WS##"));
            // Polls up to 120 times at 500 ms, about 60 s, for the log to appear.
            for (int i = 0; i < 120 && !File.Exists(log); i++) Thread.Sleep(500);
            Match paths = Regex.Match(File.ReadAllText(log), "PDF_PATH=(.*) XML_PATH=(.*)");
            Assert.StartsWith(folder + "admin_200_", paths.Groups[1].Value);
            Assert.Contains("documentno_in: DOC-77", Stands.PdfText(paths.Groups[1].Value));
            // Trim drops trailing whitespace, such as a carriage return, that the greedy group
            // captures.
            Assert.True(File.Exists(paths.Groups[2].Value.Trim()));
        }
    }
}
