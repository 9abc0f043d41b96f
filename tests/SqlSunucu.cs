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
            _surec = Ortak.Baslat(Path.Combine("sqlserver", "tds.py"), "--host 127.0.0.1 --port 1433");
            Degiskenler.IP_LINK = "127.0.0.1";
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            Ortak.Durdur(_surec);
        }
    }
}
