/*
 * Drives MMDProcessor directly: Processor passes run against a SQL server started from the MMD
 * schema, and the MMD_DOCUMENT, MMD_PRINTDOCUMENT and MMD_ERRORLOG rows they leave are read back.
 * The static download helpers are checked against an HttpListener, and CreateLog against a log
 * file held open from another thread. Everything a test starts is stopped in finally blocks.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Threading;
using SqlServerStub;
using Xunit;

namespace AutoPrint.Tests
{
    public class ProcessorTests
    {
        private const string Documents =
            "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, uniquekey) VALUES ('DOC1', 1, 'INV', 'C:\\reports\\invoice.rpt', '6f9619ff-8b86-d011-b42d-00c04fc964ff');" +
            "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, uniquekey) VALUES ('DOC2', 1, 'INV', 'invoice.rpt', '7f9619ff-8b86-d011-b42d-00c04fc964ff')";

        /// <summary>
        /// Runs one Processor pass against the SQL server on the given loopback port as sa with
        /// database MMD; only the cms flag and URL vary between tests.
        /// </summary>
        private static bool Process(int port, int cmsflag, string webServiceUrl = "")
        {
            return new MMDProcessor.MMDProcessor().Processor("127.0.0.1," + port, "sa", "x", "MMD", "", "", "", "", "", "", 9, cmsflag, webServiceUrl, "0", "admin", "", "localhost", "", "");
        }

        [Fact]
        public void PassWithoutReportServiceMarksDocumentsErrorAndFetchesThemNoMore()
        {
            Server sql = Stands.StartSql("001_AutoMMDService/MMDSchema.sql");
            try
            {
                Stands.Query(sql, Documents);
                // With cms flag 0 and no URL the pass still returns true although both documents
                // fail.
                Assert.True(Process(sql.Port, 0));
                DataTable docs = Stands.Query(sql, "SELECT docno, status FROM MMD_DOCUMENT ORDER BY docno");
                Assert.Equal(new[] { "E", "E" }, new[] { docs.Rows[0]["status"], docs.Rows[1]["status"] });
                // The fetch procedure returning no rows shows that documents left at E are not
                // picked up by a later pass.
                Assert.Empty(Stands.Query(sql, "EXEC MMD_Document_Fet_SP").Rows);
            }
            finally { sql.Stop(); }
        }

        [Fact]
        public void FailedDownloadOrPrintSetupMarksTheDocumentError()
        {
            Server sql = Stands.StartSql("001_AutoMMDService/MMDSchema.sql");
            string url = "http://localhost:" + Stands.FreePort() + "/reimsweb/Infrastructure/InfrastructureServices/DwGenerateReportService.asmx";
            HttpListener web = ReportServerStub.WebService.Start(url, Path.Combine(Path.GetTempPath(), "web" + Guid.NewGuid().ToString("N")));
            // Application.StartupPath is the folder of the running test host, so the ReportFiles
            // folder is removed and recreated there.
            string reportFiles = System.Windows.Forms.Application.StartupPath + "/ReportFiles";
            try
            {
                // the service's ReportFiles folder is missing: the downloads can't be saved
                if (Directory.Exists(reportFiles)) Directory.Delete(reportFiles, true);
                Stands.Query(sql, Documents);
                Assert.True(Process(sql.Port, 1, url));
                DataTable docs = Stands.Query(sql, "SELECT docno, status FROM MMD_DOCUMENT ORDER BY docno");
                Assert.Equal(new[] { "E", "E" }, new[] { docs.Rows[0]["status"], docs.Rows[1]["status"] });
                Assert.Empty(Stands.Query(sql, "SELECT * FROM MMD_PRINTDOCUMENT").Rows);
                Assert.Equal(2, Stands.Query(sql, "SELECT * FROM MMD_ERRORLOG").Rows.Count);

                // the download succeeds, but the print setup can't be stored
                Directory.CreateDirectory(reportFiles);
                // Dropping MMD_PRINTDOCUMENT makes storing the print setup fail after a successful
                // download; DOC3 is the only pending document, as DOC1 and DOC2 are already at E.
                Stands.Query(sql, "DROP TABLE MMD_PRINTDOCUMENT;" +
                    "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, uniquekey) VALUES ('DOC3', 1, 'INV', 'invoice.rpt', '8f9619ff-8b86-d011-b42d-00c04fc964ff')");
                Assert.True(Process(sql.Port, 1, url));
                Assert.Equal("E", Stands.Query(sql, "SELECT status FROM MMD_DOCUMENT WHERE docno = 'DOC3'").Rows[0][0]);
            }
            finally
            {
                web.Stop();
                sql.Stop();
                if (Directory.Exists(reportFiles)) Directory.Delete(reportFiles, true);
            }
        }

        [Fact]
        public void PdfDownloadSavesAReportLargerThanItsBufferOverAnOlderFile()
        {
            // The seeded bytes keep the expected content fixed; the 300000 zero bytes written
            // first exceed the 250000 served, so any leftover tail of the older file breaks the
            // equality.
            byte[] pdf = new byte[250000];
            new Random(1).NextBytes(pdf);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[300000]);
            HttpListener web = new HttpListener();
            string url = "http://127.0.0.1:" + Stands.FreePort() + "/";
            web.Prefixes.Add(url);
            web.Start();
            // A pool thread answers exactly two requests with the same bytes, one for pdfdownload
            // and one for Download, then ends.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = web.GetContext();
                    context.Response.OutputStream.Write(pdf, 0, pdf.Length);
                    context.Response.Close();
                }
            });
            MMDProcessor.MMDProcessor.pdfdownload(url + "report.pdf", file);
            Assert.Equal(pdf, File.ReadAllBytes(file));
            // Download has the whole report saved when it returns
            File.Delete(file);
            // The file was deleted first, so this call creates it afresh; the listener is stopped
            // before the read, so the content must already be complete when Download returns.
            MMDProcessor.MMDProcessor.Download(url + "report.pdf", file, "");
            web.Stop();
            Assert.Equal(pdf, File.ReadAllBytes(file));
            File.Delete(file);
        }

        [Fact]
        public void LogFileHeldElsewhereFailsThatLogCallOnlyAndFreesTheLog()
        {
            MMDProcessor.MMDProcessor processor = new MMDProcessor.MMDProcessor();
            processor.CreateLog("first", "test");
            string log = Path.Combine(Stands.Bin, "AppLog", DateTime.Now.ToString("MM-dd-yyyy") + ".txt");
            Exception failed = null;
            using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The held call runs on another thread because a Mutex is owned per thread: the
                // owning thread can always take it again, so a failure that kept the mutex would
                // otherwise go unseen.
                Thread other = new Thread(() => { try { processor.CreateLog("held", "test"); } catch (Exception e) { failed = e; } });
                other.Start();
                other.Join();
            }
            Assert.IsAssignableFrom<IOException>(failed);
            // the failed call let go of the log's mutex: this thread takes it at once
            try { Assert.True(MMDProcessor.MMDProcessor.mutex.WaitOne(0)); }
            finally { MMDProcessor.MMDProcessor.mutex.ReleaseMutex(); }
            processor.CreateLog("after", "test");
            Assert.Contains("Message : after", File.ReadAllText(log));
        }

        [Fact]
        public void UnreachableDatabaseReturnsFalseAndWritesEventLog()
        {
            int entries = Stands.EventLogEntries(":Processor Main");
            // FreePort returns a port that is closed again, so the connection fails; Processor
            // must return false and add exactly one event-log entry.
            Assert.False(Process(Stands.FreePort(), 0));
            Assert.Equal(entries + 1, Stands.EventLogEntries(":Processor Main"));
        }
    }
}
