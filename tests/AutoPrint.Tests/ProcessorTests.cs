using System;
using System.Data;
using SqlServerStub;
using Xunit;

namespace AutoPrint.Tests
{
    public class ProcessorTests
    {
        private const string Documents =
            "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, uniquekey) VALUES ('DOC1', 1, 'INV', 'C:\\reports\\invoice.rpt', '6f9619ff-8b86-d011-b42d-00c04fc964ff');" +
            "INSERT INTO MMD_DOCUMENT (docno, docou, doctype, reportname, uniquekey) VALUES ('DOC2', 1, 'INV', 'invoice.rpt', '7f9619ff-8b86-d011-b42d-00c04fc964ff')";

        private static bool Process(int port, int cmsflag)
        {
            return new MMDProcessor.MMDProcessor().Processor("127.0.0.1," + port, "sa", "x", "MMD", "", "", "", "", "", "", 9, cmsflag, "", "0", "admin", "", "localhost", "", "");
        }

        [Fact]
        public void PassWithoutReportServiceMarksDocumentsErrorAndFetchesThemNoMore()
        {
            Server sql = Stands.StartSql("001_AutoMMDService/MMDSchema.sql");
            try
            {
                Stands.Query(sql, Documents);
                Assert.True(Process(sql.Port, 0));
                DataTable docs = Stands.Query(sql, "SELECT docno, status FROM MMD_DOCUMENT ORDER BY docno");
                Assert.Equal(new[] { "E", "E" }, new[] { docs.Rows[0]["status"], docs.Rows[1]["status"] });
                Assert.Empty(Stands.Query(sql, "EXEC MMD_Document_Fet_SP").Rows);
            }
            finally { sql.Stop(); }
        }

        [Fact]
        public void UnreachableDatabaseReturnsFalseAndWritesEventLog()
        {
            int entries = Stands.EventLogEntries(":Processor Main");
            Assert.False(Process(Stands.FreePort(), 0));
            Assert.Equal(entries + 1, Stands.EventLogEntries(":Processor Main"));
        }
    }
}
