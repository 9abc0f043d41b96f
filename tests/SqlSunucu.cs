using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/sqlserver) on 127.0.0.1:1433, where Sp connects when
    /// Degiskenler.IP_LINK is 127.0.0.1; stops it again.
    /// </summary>
    public sealed class SqlSunucu : IDisposable
    {
        private readonly Process _surec;

        public SqlSunucu()
        {
            _surec = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(Ortak.Kok(), "stubs", "sqlserver", "tds.py") + "\" --host 127.0.0.1 --port 1433")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _surec.StandardOutput.ReadLine();
            Degiskenler.IP_LINK = "127.0.0.1";
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            if (!_surec.HasExited)
                _surec.Kill();
            _surec.WaitForExit();
        }
    }
}
