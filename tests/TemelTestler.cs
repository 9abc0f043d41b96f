using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MelveTra._00.Tests
{
    public class TemelTestler
    {
        [Fact]
        public void DosyaSil_cercevesi_yolu_hex_ve_checksum_ile_verir()
        {
            Assert.Equal("p0107CD085C615C622E74787400E6", Komutlar.DosyaSil(@"\a\b.txt"));
        }

        [Fact]
        public void PaketYukle_son_kisa_paketi_gonderir()
        {
            var sdTemp = Ortak.BosSdTemp();
            Directory.CreateDirectory(Path.Combine(sdTemp, "a"));
            // The file is 2952 bytes, so packet 1 (the second) covers bytes 2048 to 2951, that is
            // 904 bytes, or 0x0388, which matches the length field in the expected header.
            var icerik = Ortak.Bayt(2048 + 904);
            File.WriteAllBytes(Path.Combine(sdTemp, "a", "f.bin"), icerik);

            var cerceve = Komutlar.PaketYukle(@"\a\f.bin", 1);

            var veri = BitConverter.ToString(icerik, 2048).Replace("-", "");
            Assert.StartsWith("p0107CDFE00010388" + veri, cerceve);
            // The checksum is the low byte of the sum of the header bytes after 'p' plus every
            // data byte, written as two hex digits at the end of the frame.
            var toplam = (0x01 + 0x07 + 0xCD + 0xFE + 0x01 + 0x03 + 0x88 + icerik.Skip(2048).Sum(b => b)) & 0xFF;
            Assert.Equal(("p0107CDFE00010388" + veri).Length + 2, cerceve.Length);
            Assert.EndsWith(toplam.ToString("X2"), cerceve);
        }

        [Theory]
        [InlineData(Komutlar.CihazModulGir)]
        [InlineData(Komutlar.CihazModulCik)]
        [InlineData(Komutlar.SdKartFormat)]
        [InlineData(Komutlar.VersiyonOku)]
        public void ChecksumHazirla_sabit_cercevelerin_son_bytei(string cerceve)
        {
            // The leading character and the trailing two checksum characters are cut off.
            // Checksumming what is left must reproduce those two characters.
            Assert.Equal(cerceve.Substring(cerceve.Length - 2),
                LojikIslemler.ChecksumHazirla(cerceve.Substring(1, cerceve.Length - 3)));
        }

        [Theory]
        [InlineData(4096, 2)]
        [InlineData(5000, 3)]
        public void Dosya_paket_sayisini_yukari_yuvarlar(int boy, int paket)
        {
            var sdTemp = Ortak.BosSdTemp();
            Singleton.YuklenecekDosyalar.Clear();
            File.WriteAllBytes(Path.Combine(sdTemp, "p.bin"), new byte[boy]);

            var dosya = new Dosya(@"\p.bin");

            // A packet holds 2048 bytes and the count is rounded up: 4096 gives exactly 2, and
            // 5000 gives 2.44, which becomes 3.
            Assert.Equal(paket, dosya.PaketSayi);
            // The constructor adds the new file to YuklenecekDosyalar. The list was cleared first,
            // so it must hold only this one.
            Assert.Same(dosya, Singleton.YuklenecekDosyalar.Single());
        }

        [Fact]
        public void CreateSetting_config_yazar_ve_var_olana_dokunmaz()
        {
            var eski = Environment.CurrentDirectory;
            var klasor = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(klasor);
            try
            {
                // CreateSetting writes updater.exe.config into the current directory, so that
                // directory is set to a fresh folder.
                Environment.CurrentDirectory = klasor;
                Dumy.CreateSetting();
                var config = XDocument.Load("updater.exe.config");
                var ayarlar = config.Root.Element("userSettings").Element("MelveTra._00.Properties.Settings");
                Assert.Equal(14, ayarlar.Elements("setting").Count());
                Assert.Contains(config.Root.Element("system.serviceModel").Element("client").Elements("endpoint"),
                    e => (string)e.Attribute("contract") == "SdService.ISdService");

                File.WriteAllText("updater.exe.config", "<configuration />");
                Dumy.CreateSetting();
                // A config file that already exists is left exactly as it was.
                Assert.Equal("<configuration />", File.ReadAllText("updater.exe.config"));
            }
            finally
            {
                // Restored before the folder is deleted, so later tests resolve relative paths
                // from the original directory.
                Environment.CurrentDirectory = eski;
                Directory.Delete(klasor, true);
            }
        }
    }
}
