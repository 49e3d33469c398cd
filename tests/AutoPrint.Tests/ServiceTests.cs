/*
 * Runs the AutoPrint service through ServiceRun against one SQL server holding both the MMD and Dw
 * schemas, then reads document statuses, MMD_PRINTDOCUMENT, MMD_ERRORLOG and the service's AppLog.
 * Documents are seeded with AddDocument; cms flag 1 tests start the report web service, and cms
 * flag 2 tests write RDWDesktopSettings.xml into the service's own folder. One test builds the
 * service class by reflection to drive Initialize, OnStop and a late timer tick without a host
 * process.
 */
using System;
using System.Data;
using System.IO;
using ReportServerStub;
using SqlServerStub;
using Xunit;

namespace AutoPrint.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly Server sql;

        public ServiceTests()
        {
            sql = Stands.StartSql("001_AutoMMDService/MMDSchema.sql", "002_DwMetaDataClassLibrary/DwSchema.sql", "002_DwMetaDataClassLibrary/example/SampleReports.sql");
        }

        public void Dispose() { sql.Stop(); }

        private void AddDocument(string docno, string reportname)
        {
            // Each row gets a fresh GUID as uniquekey and opt1 'copy'; docno and reportname are
            // pasted into the SQL as given.
            Stands.Query(sql, "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, opt1, uniquekey) VALUES ('" + docno + "', 1, 'INV', '" + reportname + "', 'copy', '" + Guid.NewGuid() + "')");
        }

        private string Status(string docno)
        {
            return (string)Stands.Query(sql, "SELECT status FROM MMD_DOCUMENT WHERE docno = '" + docno + "'").Rows[0][0];
        }

        private static string WebService(string folder)
        {
            string url = "http://localhost:" + Stands.FreePort() + "/reimsweb/Infrastructure/InfrastructureServices/DwGenerateReportService.asmx";
            // The returned HttpListener is not kept, so the web service stays up for the rest of
            // the test process; only the URL goes into the service's settings.
            ReportServerStub.WebService.Start(url, folder);
            return url;
        }

        [Fact]
        public void ServiceStartedAsReadmeSaysPrintsAndStopsOnKill()
        {
            // A Windows-style path as reportname; the log check below shows only the bare name,
            // invoice, reaching the request.
            AddDocument("DOC1", "C:\\Reports\\invoice.rpt");
            using (ServiceRun service = new ServiceRun(sql.Port, 1, WebService(Path.Combine(Path.GetTempPath(), "web" + Guid.NewGuid().ToString("N")))))
            {
                service.WaitForPass(sql);
                Assert.Equal("P", Status("DOC1"));
                // Stop is true only when the host process ends within 30 s of the kill.
                Assert.True(service.Stop());
                Assert.Contains("<REPORT_NAME>invoice</REPORT_NAME>", File.ReadAllText(Directory.GetFiles(Path.Combine(service.Dir, "AppLog"))[0]));
            }
        }

        [Fact]
        public void CmsFlag1DownloadsReportsIntoReportFilesAndRecordsThem()
        {
            AddDocument("DOC1", "invoice.rpt");
            AddDocument("DOC2", "C:\\Reports\\invoice.rpt");
            using (ServiceRun service = new ServiceRun(sql.Port, 1, WebService(Path.Combine(Path.GetTempPath(), "web" + Guid.NewGuid().ToString("N")))))
            {
                service.WaitForPass(sql);
                DataTable setup = Stands.Query(sql, "SELECT docno, pdfpath FROM MMD_PRINTDOCUMENT ORDER BY docno");
                Assert.Equal(2, setup.Rows.Count);
                foreach (DataRow row in setup.Rows)
                {
                    Assert.Equal("P", Status((string)row["docno"]));
                    // pdfpath may be stored with backslashes; they are turned into slashes before
                    // comparing with the Unix folder path.
                    string pdf = ((string)row["pdfpath"]).Replace('\\', '/');
                    Assert.StartsWith(service.Dir + "/ReportFiles/admin_invoice_", pdf);
                    Assert.Contains("documentno_in: " + row["docno"], Stands.PdfText(pdf));
                }
            }
        }

        [Fact]
        public void CmsFlag2RecordsTheReportPathOfTheErEngine()
        {
            AddDocument("DOC1", "invoice.rpt");
            // A docno with &, < and > checks that the value survives its trip through the XML
            // request into the PDF text.
            AddDocument("DOC&<2>", "invoice.rpt");
            using (ServiceRun service = new ServiceRun(sql.Port, 2, ""))
            {
                // The settings go beside the service's copy of the library and are written after
                // the host has started; the pass is awaited only afterwards.
                string folder = Stands.WriteRdwSettings(sql.Port, ErEngine.Start(0), ErEngine.Start(0), service.Dir);
                service.WaitForPass(sql);
                DataTable setup = Stands.Query(sql, "SELECT docno, pdfpath FROM MMD_PRINTDOCUMENT ORDER BY docno");
                Assert.Equal(2, setup.Rows.Count);
                foreach (DataRow row in setup.Rows)
                {
                    Assert.Equal("P", Status((string)row["docno"]));
                    // With cms flag 2 the stored path lies in the ER report folder with prefix
                    // admin_100_, not in ReportFiles.
                    Assert.StartsWith(folder + "admin_100_", (string)row["pdfpath"]);
                    Assert.Contains("documentno_in: " + row["docno"], Stands.PdfText((string)row["pdfpath"]));
                }
            }
        }

        [Fact]
        public void ShortSettingsFileIsLetGoAndATickEndingAfterStopLeavesTheTimerOff()
        {
            // AutoMMDService is reached by name through the installer's assembly, and its
            // folderpath is set to the new folder holding a two-line settings file.
            Type type = typeof(AutoPrintMMDService.MMDServiceInstaller).Assembly.GetType("AutoPrintMMDService.AutoMMDService");
            object service = Activator.CreateInstance(type);
            string dir = Path.Combine(Path.GetTempPath(), "svc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            type.GetField("folderpath").SetValue(service, dir);
            string settings = Path.Combine(dir, "MMDSettings.ini");
            File.WriteAllLines(settings, new[] { "127.0.0.1," + sql.Port, "sa" });
            // Initialize must return with only two settings lines present; any exception would
            // surface from Invoke and fail the test.
            type.GetMethod("Initialize").Invoke(service, null);
            // the settings file can be put right while the service runs
            File.WriteAllLines(settings, new[] { "127.0.0.1," + sql.Port, "sa", "x", "MMD", "ReportFiles", "1", "localhost", "admin", "", "N", "", "9", "0", "", "0", "admin", "reportlogo.bmp", "localhost", "", "" });
            System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            type.GetMethod("OnStop", hidden).Invoke(service, null);
            // A tick arriving after OnStop, with null sender and arguments, must not switch the
            // timer t1 back on.
            type.GetMethod("OnElapsedTime").Invoke(service, new object[] { null, null });
            Assert.False(((System.Timers.Timer)type.GetField("t1", hidden).GetValue(service)).Enabled);
        }

        [Fact]
        public void ReportErrorIsLoggedAndDocumentMarkedError()
        {
            AddDocument("DOC1", "nosuchreport.rpt");
            using (ServiceRun service = new ServiceRun(sql.Port, 2, ""))
            {
                Stands.WriteRdwSettings(sql.Port, ErEngine.Start(0), ErEngine.Start(0), service.Dir);
                service.WaitForPass(sql);
                Assert.Equal("E", Status("DOC1"));
                DataTable errors = Stands.Query(sql, "SELECT docno, reportname, message FROM MMD_ERRORLOG");
                Assert.Equal("DOC1", errors.Rows[0]["docno"]);
                Assert.Equal("nosuchreport.rpt", errors.Rows[0]["reportname"]);
                // The message only has to end with this text; its prefix is not checked.
                Assert.EndsWith("Report doesnt exist", (string)errors.Rows[0]["message"]);
                Assert.Empty(Stands.Query(sql, "SELECT * FROM MMD_PRINTDOCUMENT").Rows);
            }
        }
    }
}
