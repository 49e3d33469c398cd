// Stand-in for the RDW Desktop viewer that DwErReportBO.launchPdfFile starts with
// <ROW><PDF_PATH>...</PDF_PATH><XML_PATH>...</XML_PATH></ROW>: it records the two paths as a line in
// RDW_Desktop.log beside it, and shows nothing.
using System;
using System.IO;
using System.Xml;

namespace RdwDesktopStub
{
    public class Program
    {
        public static int Main(string[] args)
        {
            XmlDocument row = new XmlDocument();
            row.LoadXml(string.Join(" ", args));
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RDW_Desktop.log");
            File.AppendAllText(log, "PDF_PATH=" + row.SelectSingleNode("ROW/PDF_PATH").InnerText + " XML_PATH=" + row.SelectSingleNode("ROW/XML_PATH").InnerText + Environment.NewLine);
            return 0;
        }
    }
}
