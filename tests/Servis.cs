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
            _surec = Ortak.Baslat(Path.Combine("SdService", "sdservice.py"),
                string.Format("--host 127.0.0.1 --port {0} --files \"{1}\"", Port, Klasor));
        }

        public void Dispose()
        {
            Ortak.Durdur(_surec);
            Directory.Delete(Klasor, true);
        }
    }
}
