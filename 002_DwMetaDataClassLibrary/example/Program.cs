// Example for the DW/ER report library: reads an XML file and prints what DWErReportService returns for it,
// Metadata for a <ReportMetadataRequest>, GenerateRESReport for anything else (a <ReportDataInput>).
// Run with MONO_IOMAP=all on Mono, with the stand-ins started as the README says.
using System;
using System.IO;
using ReportGeneration.ER;

namespace DwReportExample
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <ReportDataInput or ReportMetadataRequest xml file>");
                return 2;
            }
            string xml = File.ReadAllText(args[0]);
            DWErReportService service = new DWErReportService();
            Console.WriteLine(xml.Contains("<ReportMetadataRequest") ? service.Metadata(xml) : service.GenerateRESReport(xml));
            return 0;
        }
    }
}
