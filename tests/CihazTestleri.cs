/*
 * Each test starts a Cihaz, so YardimciMetotlar talks over a real serial link, then checks the
 * card folder, Singleton or the frame log. Steps set Settings.Default.ModDurum to the matching Mod
 * before each SdIslem call; negative cases point PortName at a missing path so the port cannot
 * open.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveTra._00.Properties;
using Xunit;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// The device jobs of YardimciMetotlar and MainWindow's update steps, over a real serial line
    /// to the device stand-in.
    /// </summary>
    public class CihazTestleri
    {
        [Fact]
        public async Task SeriNoCek_cihazin_seri_numarasini_okur_cihaz_yoksa_false()
        {
            using (new Cihaz())
            {
                // Cleared so the assertion can't pass on a number left by an earlier test.
                Singleton.SeriNoDegistir("");
                Assert.True(await new YardimciMetotlar().SeriNoCek());
                Assert.Equal(Cihaz.SeriNo.ToString(), Singleton.SeriNo);
            }
            // Dispose closed the port, so the next open uses this missing path, fails, and
            // SeriNoCek must report false.
            Singleton.PortNameDegistir(Path.Combine(Path.GetTempPath(), "yok-tty"));
            Assert.False(await new YardimciMetotlar().SeriNoCek());
        }

        [Fact]
        public async Task SdVersiyonOku_kartin_versiyonunu_okur()
        {
            using (var cihaz = new Cihaz())
            {
                File.WriteAllText(cihaz.Yol(@"\version.txt"), "ver 3.20\r\n");
                var sonuc = await new YardimciMetotlar().SdVersiyonOku();
                Assert.True(sonuc.IsSuccess, sonuc.Message);
                Assert.Equal("3.20", Singleton.SdVersiyon);
            }
        }

        [Fact]
        public async Task MevcutDosyaListesi_karttaki_dosyalari_doldurur_cihaz_yoksa_false()
        {
            using (var cihaz = new Cihaz())
            {
                Directory.CreateDirectory(cihaz.Yol(@"\a"));
                File.WriteAllText(cihaz.Yol(@"\a\b.txt"), "b");
                File.WriteAllText(cihaz.Yol(@"\c.txt"), "c");
                Assert.True(await YardimciMetotlar.MevcutDosyaListesi());
                // Sorted because the card's listing order is not asserted.
                Assert.Equal(new[] { @"\a\b.txt", @"\c.txt" }, Singleton.MevcutDosyalar.OrderBy(x => x));
            }
            // The list frames stop before their end frame: no list.
            Singleton.PortNameDegistir(Path.Combine(Path.GetTempPath(), "yok-tty"));
            Assert.False(await YardimciMetotlar.MevcutDosyaListesi());
        }

        [Fact]
        public void Guncelleme_adimlari_karti_gunceller()
        {
            var sdTemp = Ortak.BosSdTemp();
            Directory.CreateDirectory(Path.Combine(sdTemp, "a"));
            // 2*2048+100 = 4196 bytes, so the file goes as packets 0, 1 and 2, the last carrying
            // 100 bytes.
            var icerik = Ortak.Bayt(2 * 2048 + 100);
            File.WriteAllBytes(Path.Combine(sdTemp, "a", "f.bin"), icerik);
            using (var cihaz = new Cihaz())
            {
                File.WriteAllText(cihaz.Yol(@"\eski.txt"), "eski");

                Settings.Default.ModDurum = (int)Mod.DosyaSil;
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.DosyaSil(@"\eski.txt")));
                Assert.False(File.Exists(cihaz.Yol(@"\eski.txt")));

                Settings.Default.ModDurum = (int)Mod.KlasorOlustur;
                // Given the local sdTemp path, yet the folder is expected on the card as \a.
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.KlasorOlustur(Singleton.TmpYol + @"\a")));
                Assert.True(Directory.Exists(cihaz.Yol(@"\a")));

                Settings.Default.ModDurum = (int)Mod.DosyaOlustur;
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.DosyaOlustur(@"\a\f.bin")));
                Settings.Default.ModDurum = (int)Mod.PaketYukle;
                for (var paket = 0; paket < 3; paket++)
                    Assert.True(YardimciMetotlar.SdIslem(Komutlar.PaketYukle(@"\a\f.bin", paket)));
                // The card's copy is compared byte for byte only after DosyaKapat closes the file.
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.DosyaKapat));

                Assert.Equal(icerik, File.ReadAllBytes(cihaz.Yol(@"\a\f.bin")));
            }
        }

        [Fact]
        public void Hata_kodlari_basari_sayilir()
        {
            using (var cihaz = new Cihaz())
            {
                Directory.CreateDirectory(cihaz.Yol(@"\a"));
                File.WriteAllText(cihaz.Yol(@"\a\var.txt"), "eski");

                Settings.Default.ModDurum = (int)Mod.DosyaSil;
                // Deleting a missing file, creating an existing folder and creating an existing
                // file all draw device errors, which SdIslem must count as success in these modes.
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.DosyaSil(@"\yok.txt")));

                Settings.Default.ModDurum = (int)Mod.KlasorOlustur;
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.KlasorOlustur(@"\a")));

                Settings.Default.ModDurum = (int)Mod.DosyaOlustur;
                Assert.True(YardimciMetotlar.SdIslem(Komutlar.DosyaOlustur(@"\a\var.txt")));
                // The existing file is expected deleted and recreated empty, shown by zero length
                // and the delete frame in the log.
                Assert.Equal(0, new FileInfo(cihaz.Yol(@"\a\var.txt")).Length);
                Assert.Contains(Komutlar.DosyaSil(@"\a\var.txt"), cihaz.Cerceveler());
            }
        }

        [Fact]
        public async Task SdFormat_karti_bosaltir()
        {
            using (var cihaz = new Cihaz())
            {
                Directory.CreateDirectory(cihaz.Yol(@"\a"));
                File.WriteAllText(cihaz.Yol(@"\a\b.txt"), "b");
                Assert.Equal((int)SdFormatDurum.Formatlandi, await YardimciMetotlar.SdFormat());
                Assert.Empty(Directory.GetFileSystemEntries(cihaz.Kart));
            }
        }

        [Fact]
        public async Task ModulCik_modulden_cikar_ve_resetler()
        {
            using (var cihaz = new Cihaz())
            {
                // Another rate, so the last assertion proves ModulCik restores 115200; the log
                // must hold exactly the exit then reset frames.
                Singleton.BaudRateDegistir(921600);
                await YardimciMetotlar.ModulCik();
                Assert.Equal(new[] { Komutlar.CihazModulCik, Komutlar.Reset }, cihaz.Cerceveler());
                Assert.Equal(115200, Singleton.BaudRate);
            }
        }
    }
}
