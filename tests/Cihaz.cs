/*
 * Fixture that runs the device script on a new temp folder used as the card, points Singleton's
 * port at the link it creates, and on Dispose closes the port and kills the process. Kayit logs
 * the frames the script received.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/device) on a fresh card folder and points the program's
    /// serial port at it; stops it again.
    /// </summary>
    public sealed class Cihaz : IDisposable
    {
        public const uint SeriNo = 305419896;
        public readonly string Kart;
        public readonly string Kayit;
        private readonly Process _surec;

        public Cihaz()
        {
            var kok = Path.Combine(Path.GetTempPath(), "cihaz" + Guid.NewGuid().ToString("N"));
            Kart = Path.Combine(kok, "kart");
            Kayit = Path.Combine(kok, "cerceveler.log");
            var link = Path.Combine(kok, "tty");
            Directory.CreateDirectory(Kart);
            _surec = Ortak.Baslat(Path.Combine("device", "device.py"), string.Format(
                "--card \"{0}\" --serial {1} --link \"{2}\" --log \"{3}\"", Kart, SeriNo, link, Kayit));
            // The port is only reconfigured when it opens, so one left open by an earlier test
            // would keep the old device.
            Singleton.SeriPort.Close();
            Singleton.PortNameDegistir(link);
            Singleton.BaudRateDegistir(115200);
            Singleton.SpTimeoutDegistir(300);
        }

        public string Yol(string kartYolu)
        {
            // E.g. \a\b.txt becomes Kart/a/b.txt; trimming the leading backslash keeps
            // Path.Combine from treating it as rooted.
            return Path.Combine(Kart, kartYolu.TrimStart('\\').Replace('\\', '/'));
        }

        public string[] Cerceveler()
        {
            return File.Exists(Kayit) ? File.ReadAllLines(Kayit) : new string[0];
        }

        public void Dispose()
        {
            Singleton.SeriPort.Close();
            Ortak.Durdur(_surec);
        }
    }
}
