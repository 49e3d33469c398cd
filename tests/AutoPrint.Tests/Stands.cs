using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ReportGeneration.ER;
using SqlServerStub;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("AutoPrint.Tests.ByName", "AutoPrint.Tests")]

namespace AutoPrint.Tests
{
    // Runs the test classes in name order. Once ProcessorTests has called the report web service in this process, Mono reads
    // appSettings through System.Web's configuration, which never sees the test host's .config: so LibraryDbTests goes first.
    public class ByName : Xunit.ITestCollectionOrderer
    {
        /// <summary>
        /// Ordinal order compares by code point, so LibraryDbTests runs before ProcessorTests and
        /// their order does not depend on culture.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> testCollections)
        {
            return System.Linq.Enumerable.OrderBy(testCollections, c => c.DisplayName, StringComparer.Ordinal);
        }
    }

    // Starts the stand-ins in stubs/ for a test and reads back what the code under test left.
    static class Stands
    {
        public static string Root
        {
            get
            {
                // Walks up from the test binaries to the folder holding MMDAutoPrint.slnx. Passing
                // the root without finding it ends in an exception.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "MMDAutoPrint.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        /// <summary>
        /// Always exactly one trailing slash.
        /// </summary>
        public static string Bin { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/"; } }

        // SQL Server stand-in on a free port with the given schema files (paths from the repository root).
        public static Server StartSql(params string[] scripts)
        {
            Server server = new Server(Array.ConvertAll(scripts, s => Path.Combine(Root, s)));
            server.Start(0);
            return server;
        }

        public static string ConnectionString(Server server)
        {
            return "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=MMD;User ID=sa;Password=x";
        }

        public static DataTable Query(Server server, string sql)
        {
            using (SqlConnection con = new SqlConnection(ConnectionString(server)))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(sql, con).Fill(ds);
                // Statements that return no result set, such as INSERT, give null.
                return ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }

        // RDWDesktopSettings.xml beside the library, pointing at the stand-ins; returns the report folder.
        public static string WriteRdwSettings(int dbPort, int xlsPort, int pdfPort, string besideDll = null)
        {
            // Each call makes a new folder. The trailing slash lets callers prefix file names
            // straight onto it.
            string folder = Path.Combine(Path.GetTempPath(), "rdw" + Guid.NewGuid().ToString("N"), "ReportFiles") + "/";
            Directory.CreateDirectory(folder);
            // The file defaults to the folder beside DwErReportBO's assembly. besideDll points it
            // at a service copy instead.
            File.WriteAllText(Path.Combine(besideDll ?? Path.GetDirectoryName(typeof(DwErReportBO).Assembly.Location), "RDWDesktopSettings.xml"),
                "<RDW_DESKTOP_SETTINGS><REPORT_PATH>" + folder + "</REPORT_PATH><LOG_PATH>" + folder + "</LOG_PATH><LOG_FILE_SIZE>100000</LOG_FILE_SIZE>" +
                "<XLS_PORT>" + xlsPort + "</XLS_PORT><PDF_PORT>" + pdfPort + "</PDF_PORT><EXE_PATH>" + Bin + "</EXE_PATH><SQL_EXPRESS>N</SQL_EXPRESS>" +
                "<DBPROVIDER>SQLOLEDB</DBPROVIDER><DBSERVER>127.0.0.1," + dbPort + "</DBSERVER><DBDATABASE>DWDB</DBDATABASE><DBUSERID>sa</DBUSERID>" +
                "<DBPASSWORD>" + com.norvano.dw.Application.BusinessObjects.Util.DwEncryptUtilBO.encrypt("x") + "</DBPASSWORD></RDW_DESKTOP_SETTINGS>");
            return folder;
        }

        // The text of a PDF, as poppler's pdftotext reads it.
        public static string PdfText(string path)
        {
            // The - argument makes pdftotext write to standard output.
            return Run("pdftotext", "\"" + path + "\" -");
        }

        // Runs a program to its end and returns what it printed.
        public static string Run(string program, string arguments)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(program, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        // EventLog entries of this test run that contain the text (MONO_EVENTLOG_TYPE in test.runsettings).
        public static int EventLogEntries(string text)
        {
            // Throws if MONO_EVENTLOG_TYPE is unset.
            string dir = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            if (!Directory.Exists(dir)) return 0;
            return Array.FindAll(Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains(text)).Length;
        }

        // An ER engine on a free port that answers ER_HE with the given heap and the rest as the stand-in does, each reply
        // in two parts half a second apart; Requests holds the requests it got.
        public sealed class SplitEngine
        {
            public readonly int Port;
            public readonly System.Collections.Generic.List<string> Requests = new System.Collections.Generic.List<string>();

            public SplitEngine(int heap)
            {
                System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                // A background thread, so the accept loop never keeps the test process alive.
                new System.Threading.Thread(() =>
                {
                    while (true)
                    {
                        using (System.Net.Sockets.TcpClient client = listener.AcceptTcpClient())
                        {
                            System.Net.Sockets.NetworkStream stream = client.GetStream();
                            // A client that closes without sending a line is recorded as an empty
                            // request.
                            string line = new StreamReader(stream).ReadLine() ?? "";
                            lock (Requests) Requests.Add(line);
                            // ER_HE is answered with only the heap number. Every other request
                            // gets the ErEngine answer.
                            byte[] reply = System.Text.Encoding.UTF8.GetBytes(line.StartsWith("ER_HE") ? heap.ToString() : ReportServerStub.ErEngine.Answer(line));
                            // Sends the first half, flushes, waits 500 ms, then sends the rest. An
                            // 11-byte reply goes as 5 bytes, then 6, so the reader must join
                            // partial reads.
                            stream.Write(reply, 0, reply.Length / 2);
                            stream.Flush();
                            System.Threading.Thread.Sleep(500);
                            stream.Write(reply, reply.Length / 2, reply.Length - reply.Length / 2);
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        public static int FreePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            // The port is released right away, so the caller gets a port with no listener.
            l.Stop();
            return port;
        }
    }
}
