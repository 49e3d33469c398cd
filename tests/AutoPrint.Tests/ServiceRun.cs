using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SqlServerStub;

namespace AutoPrint.Tests
{
    // The MMD AutoPrint service started as the README starts it (mono-service from the service's folder), from a copy of
    // its build folder with the given MMDSettings.ini, its EventLog entries written as files under EventLog.
    sealed class ServiceRun : IDisposable
    {
        public readonly string Dir;
        private readonly Process host;
        private readonly string lockFile;

        public ServiceRun(int sqlPort, int cmsFlag, string webServiceUrl)
        {
            // Each run gets a fresh folder, so runs never share settings, logs or report files.
            Dir = Path.Combine(Path.GetTempPath(), "svc" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(Stands.Root, "001_AutoMMDService/src/norvano_MmdAutoPrint/AutoMMDService/bin/Debug/net48");
            Directory.CreateDirectory(Path.Combine(Dir, "ReportFiles"));
            foreach (string file in Directory.GetFiles(bin)) File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            // The settings file is read by position: the 13th line is the CMS flag and the 14th
            // the web service URL.
            File.WriteAllLines(Path.Combine(Dir, "MMDSettings.ini"), new[] {
                "127.0.0.1," + sqlPort, "sa", "x", "MMD", "ReportFiles", "1", "localhost", "admin", "", "N", "", "9",
                cmsFlag.ToString(), webServiceUrl, "0", "admin", "reportlogo.bmp", "localhost", "", "" });
            lockFile = Path.Combine(Dir, "service.lock");
            // mono-service writes its pid into the -l lock file, and Stop reads it from there.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Dir + "/mono-service.exe\" -d:\"" + Dir + "\" -l:\"" + lockFile + "\" \"" + Dir + "/AutoPrintMMDService.exe\"");
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Dir + "/EventLog";
            host = Process.Start(psi);
        }

        // Waits up to 90 s until no document is pending.
        public void WaitForPass(Server sql)
        {
            // Returns quietly on timeout so the caller's assertions report the state.
            for (int i = 0; i < 180 && Stands.Query(sql, "EXEC MMD_Document_Fet_SP").Rows.Count > 0; i++) Thread.Sleep(500);
        }

        // kill <pid from the lock file>, as the README stops it; true when the host then ends.
        public bool Stop()
        {
            // The lock file appears only after the host has started. Waits up to 30 s, after which
            // ReadAllText throws.
            for (int i = 0; i < 60 && !File.Exists(lockFile); i++) Thread.Sleep(500);
            Stands.Run("kill", File.ReadAllText(lockFile).Trim());
            return host.WaitForExit(30000);
        }

        public void Dispose()
        {
            // Kills the host only if Stop did not end it.
            if (!host.HasExited) host.Kill();
        }
    }
}
