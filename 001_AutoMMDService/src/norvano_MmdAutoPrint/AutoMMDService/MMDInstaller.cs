/*
 * Registers a Windows service that runs as LocalSystem and starts automatically. Its service name
 * and display name both come from the "ServiceName" appSetting in the assembly's own config file.
 * If that key is missing, the error goes to the Windows Event Log and an exception stops the
 * install.
 */
using System;
using System.Configuration;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
namespace AutoPrintMMDService
{
    [RunInstaller(true)]
    public class MMDServiceInstaller : System.Configuration.Install.Installer
    {
        public MMDServiceInstaller()
        {
            ServiceProcessInstaller process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceAdmin = new ServiceInstaller();
            // The display name and the service name use the same key, so they always match, and
            // the config file is read once for each.
            serviceAdmin.DisplayName = GetConfigurationValue("ServiceName");
            serviceAdmin.StartType = ServiceStartMode.Automatic;

            serviceAdmin.ServiceName = GetConfigurationValue("ServiceName");

            this.Installers.Add(process);
            this.Installers.Add(serviceAdmin);
        }
        private string GetConfigurationValue(string key)
        {
            Assembly curAssembly;
            curAssembly = Assembly.GetAssembly(typeof(MMDServiceInstaller));
            // The config opened is the one beside this assembly's file (its path plus ".config"),
            // not the config of whichever program runs the installer.
            Configuration itemConfig = ConfigurationManager.OpenExeConfiguration((curAssembly.Location));
            if (itemConfig.AppSettings.Settings[key] != null)
            {
                return itemConfig.AppSettings.Settings[key].Value;
            }
            else
            {
                // The error is logged before the throw, so the missing key is recorded in the
                // Event Log even though the exception aborts the install.
                EventWriter("Settings collection does not contain the requested key: " + key, "MMDServiceInstaller");
                throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);

            }

        }
        public void EventWriter(string Errmessage, string ErrFunction)
        {
            EventLog myEventLog = new EventLog();
            myEventLog.Source = "MMD AutoPrint Tool Error";
            myEventLog.WriteEntry(Errmessage + ":" + ErrFunction, EventLogEntryType.Error);
            myEventLog.Close();
            myEventLog.Dispose();
        }

    }
}
