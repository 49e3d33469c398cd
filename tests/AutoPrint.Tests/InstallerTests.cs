/*
 * Checks the service installer's settings and how it fails when the ServiceName key is missing
 * from its config. The second test edits the installer assembly's .config file in place and
 * restores it in a finally block, so a failing assert still leaves the file intact for other
 * tests.
 */
using System;
using System.IO;
using System.ServiceProcess;
using AutoPrintMMDService;
using Xunit;

namespace AutoPrint.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallerTakesServiceNameFromTheExeConfig()
        {
            MMDServiceInstaller installer = new MMDServiceInstaller();
            // The test expects this order in Installers: the process installer at index 0 and the
            // service installer at index 1.
            ServiceProcessInstaller process = (ServiceProcessInstaller)installer.Installers[0];
            ServiceInstaller service = (ServiceInstaller)installer.Installers[1];
            Assert.Equal(ServiceAccount.LocalSystem, process.Account);
            Assert.Equal("MMD AutoPrint", service.ServiceName);
            Assert.Equal("MMD AutoPrint", service.DisplayName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
        }

        [Fact]
        public void ConfigWithoutServiceNameFailsAndWritesEventLog()
        {
            string config = typeof(MMDServiceInstaller).Assembly.Location + ".config";
            string original = File.ReadAllText(config);
            // The matching event log entries are counted before the config is changed, so the
            // final assert can require exactly one new entry with this text.
            int entries = Stands.EventLogEntries("does not contain the requested key: ServiceName:MMDServiceInstaller");
            try
            {
                File.WriteAllText(config, original.Replace("key=\"ServiceName\"", "key=\"OtherName\""));
                Assert.Throws<IndexOutOfRangeException>(() => new MMDServiceInstaller());
            }
            finally
            {
                File.WriteAllText(config, original);
            }
            Assert.Equal(entries + 1, Stands.EventLogEntries("does not contain the requested key: ServiceName:MMDServiceInstaller"));
        }
    }
}
