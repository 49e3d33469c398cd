// Stand-in for the two report servers that can't be had here, both of which make PDF files:
//  - the ER report engine that DwErReportBO talks to over TCP (ER_HE, ER_RT##<xml>, ER_WS##<xml>), on each --er-port;
//  - the DwGenerateReportService web service (SOAP GenerateReport) that the MMD AutoPrint service calls, at --web URL,
//    writing its reports into FOLDER.
// Usage: mono ReportServer.exe [--er-port N ...] [--web URL FOLDER]   (listens on 127.0.0.1 / localhost only)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace ReportServerStub
{
    public class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--er-port") Console.WriteLine("ER engine on 127.0.0.1:" + ErEngine.Start(int.Parse(args[++i])));
                else if (args[i] == "--web")
                {
                    WebService.Start(args[i + 1], args[i + 2]);
                    Console.WriteLine("DwGenerateReportService at " + args[i + 1]);
                    i += 2;
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    // The ER engine: each connection carries one line; the reply is written in one piece and the connection closed.
    public static class ErEngine
    {
        public static int Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            });
            t.IsBackground = true;
            t.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string line = new StreamReader(stream).ReadLine() ?? "";
                byte[] reply = Encoding.UTF8.GetBytes(Answer(line));
                stream.Write(reply, 0, reply.Length);
                stream.Flush();
            }
        }

        public static string Answer(string line)
        {
            if (line.StartsWith("ER_HE")) return (GC.GetTotalMemory(false) / 1024).ToString(CultureInfo.InvariantCulture);
            if (line.StartsWith("ER_RT##")) return RunReport(line.Substring(7));
            if (line.StartsWith("ER_WS##")) return RunXmlDataReport(line.Substring(7));
            return "Unknown request";
        }

        // ER_RT##<INPUT_XML>: the report named in the runtime XML, with each SP_PARAMS_LIST parameter and its VALUE.
        private static string RunReport(string xml)
        {
            string start = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            string error = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                List<string> lines = new List<string>();
                lines.Add("Report: " + Text(doc, "REPORT_NAME"));
                foreach (XmlElement param in doc.SelectNodes("//SP_PARAMS_LIST//PARAM"))
                    lines.Add(Text(param, "COLUMN_NAME") + ": " + Text(param, "VALUE"));
                Pdf.Write(Text(doc, "REPORT_GEN_PATH") + Text(doc, "OUTPUT_FILE"), lines);
            }
            catch (Exception exc)
            {
                error = exc.Message;
            }
            string end = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return "<RECORDSET><ROW><SP_START_TIME>" + start + "</SP_START_TIME><SP_END_TIME>" + end + "</SP_END_TIME><TIME_TAKEN_BY_SP>0</TIME_TAKEN_BY_SP><TIME_REPORT_GEN>"
                + end + "</TIME_REPORT_GEN><ERROR_DESCRIPTION>" + SecurityElement.Escape(error) + "</ERROR_DESCRIPTION></ROW></RECORDSET>";
        }

        // ER_WS##<FILE_PATH>: a report of the data file at IN_XML_PATH, written at OUT_FILE_PATH.
        private static string RunXmlDataReport(string xml)
        {
            try
            {
                XmlDocument request = new XmlDocument();
                request.LoadXml(xml);
                XmlDocument data = new XmlDocument();
                data.Load(Text(request, "IN_XML_PATH"));
                List<string> lines = new List<string>();
                lines.Add("Report: " + Text(request, "REPORT_NAME"));
                foreach (XmlElement e in data.SelectNodes("//*"))
                {
                    if (e.HasAttribute("ParamName")) lines.Add(e.GetAttribute("ParamName") + ": " + e.GetAttribute("ParamValue"));
                    else if (!(e.FirstChild is XmlElement) && e.InnerText != "") lines.Add(e.Name + ": " + e.InnerText);
                }
                Pdf.Write(Text(request, "OUT_FILE_PATH"), lines);
                return "true";
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }

        internal static string Text(XmlNode node, string tag)
        {
            XmlNode n = node.SelectSingleNode(".//" + tag);
            return n == null ? "" : n.InnerText;
        }
    }

    // The DwGenerateReportService web service: a SOAP POST of GenerateReport gets GenerateReportResult.
    public static class WebService
    {
        public static HttpListener Start(string url, string folder)
        {
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            Thread t = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context, folder));
                }
            });
            t.IsBackground = true;
            t.Start();
            return listener;
        }

        private static void Serve(HttpListenerContext context, string folder)
        {
            string result;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(context.Request.InputStream);
                XmlNode call = envelope.SelectSingleNode("//*[local-name()='GenerateReport']");
                result = GenerateReport(call.FirstChild.InnerText, folder);
            }
            catch (Exception exc)
            {
                result = "<OUTPUTXML><ROW><DWERROR>" + SecurityElement.Escape(exc.Message) + "</DWERROR></ROW></OUTPUTXML>";
            }
            string soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + "<soap:Body><GenerateReportResponse xmlns=\"http://tempuri.org/\"><GenerateReportResult>" + SecurityElement.Escape(result)
                + "</GenerateReportResult></GenerateReportResponse></soap:Body></soap:Envelope>";
            byte[] body = Encoding.UTF8.GetBytes(soap);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // Writes the report of a ReportDataInput and answers its path as \\localhost\...\\<user>_<report>_<id>.pdf.
        public static string GenerateReport(string input, string folder)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(input);
            string report = ErEngine.Text(doc, "REPORT_NAME");
            if (report == "") return "<OUTPUTXML><ROW><DWERROR>REPORT_NAME is missing in the ReportDataInput</DWERROR></ROW></OUTPUTXML>";
            List<string> lines = new List<string>();
            lines.Add("Report: " + report);
            foreach (XmlElement p in doc.SelectNodes("//SPParameter"))
                lines.Add(p.GetAttribute("ParamName") + ": " + p.GetAttribute("ParamValue"));
            string file = ErEngine.Text(doc, "USER_ID") + "_" + report + "_" + Guid.NewGuid().ToString("N") + ".pdf";
            string full = Path.GetFullPath(folder).TrimEnd('/');
            Pdf.Write(Path.Combine(full, file), lines);
            return "<OUTPUTXML><ROW><REPORTPATH><![CDATA[\\\\localhost" + full.Replace('/', '\\') + "\\\\" + file + "]]></REPORTPATH></ROW></OUTPUTXML>";
        }
    }

    // A minimal one-page PDF with a line of Helvetica text for each given line.
    public static class Pdf
    {
        public static void Write(string path, List<string> lines)
        {
            StringBuilder content = new StringBuilder("BT /F1 11 Tf 14 TL 50 760 Td");
            foreach (string line in lines)
                content.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            content.Append(" ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.GetEncoding(1252).GetBytes(pdf.ToString()));
        }
    }
}
