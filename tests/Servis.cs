using System;
using System.Diagnostics;
using System.IO;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// Starts the update service stand-in (stubs/SdService) on 127.0.0.1:18083, where the test
    /// config points the service client, serving the files of Klasor; stops it again.
    /// </summary>
    public sealed class Servis : IDisposable
    {
        public const int Port = 18083;
        public readonly string Klasor;
        private readonly Process _surec;

        public Servis()
        {
            Klasor = Path.Combine(Path.GetTempPath(), "servis" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Klasor);
            _surec = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" --host 127.0.0.1 --port {1} --files \"{2}\"",
                    Path.Combine(Ortak.Kok(), "stubs", "SdService", "sdservice.py"), Port, Klasor))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _surec.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            if (!_surec.HasExited)
                _surec.Kill();
            _surec.WaitForExit();
            Directory.Delete(Klasor, true);
        }
    }
}
