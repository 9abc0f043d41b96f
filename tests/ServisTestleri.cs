using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// The service and download jobs against the update service stand-in.
    /// </summary>
    public class ServisTestleri
    {
        [Fact]
        public void VersiyonPath_en_yeni_versiyonu_saklar_test_modunda_yayinlanmamisi()
        {
            using (new Servis())
            {
                Singleton.TestmiDegistir(false);
                // Outside test mode the newest published version is 3.20; in test mode the
                // unpublished 3.30 is returned. Both times the result is also stored in
                // Singleton.Versiyon.
                Assert.Equal("3.20", new YardimciMetotlar().VersiyonPath(false).VERSIYON1);
                Assert.Equal("3.20", Singleton.Versiyon.VERSIYON1);
                Singleton.TestmiDegistir(true);
                Assert.Equal("3.30", new YardimciMetotlar().VersiyonPath(false).VERSIYON1);
                Assert.Equal("3.30", Singleton.Versiyon.VERSIYON1);
                // Restored so that later tests see only published versions.
                Singleton.TestmiDegistir(false);
            }
        }

        [Fact]
        public void GetServer_iki_sunucu_baglantisini_verir()
        {
            using (new Servis())
            {
                var v = new YardimciMetotlar().GetServer();
                Assert.Equal("http://127.0.0.1:18083/Service/Files/sd.rar", v.SERVER1);
                Assert.Equal("http://localhost:18083/Service/Files/sd.rar", v.SERVER2);
            }
        }

        [Fact]
        public async Task CihazKayitlimi_bilinmeyen_cihazi_kartin_versiyonuyla_kaydeder()
        {
            using (new Servis())
            {
                Singleton.SeriNoDegistir("2000");
                Singleton.SdVersiyonDegistir("3.10");
                // Cleared so the values checked below can only have come from this call.
                Singleton.CihazSdVersiyonDegistir(null);
                Assert.True(await new YardimciMetotlar().CihazKayıtlımı());
                Assert.Equal("2000", Singleton.CihazSdVersiyon.CIHAZ_ID);
                Assert.Equal(1, Singleton.CihazSdVersiyon.VERSIYON_ID);
                Assert.Equal("3.10", Singleton.CihazSdVersiyon.VERSIYON.VERSIYON1);
            }
        }

        [Fact]
        public void CihazSdVersiyonGuncelle_cihazi_kartin_versiyonuna_tasir()
        {
            using (new Servis())
            {
                var ym = new YardimciMetotlar();
                Singleton.SeriNoDegistir("1000");
                Singleton.SdVersiyonDegistir("3.20");
                Assert.True(ym.CihazSdVersiyonGuncelle());
                // A fresh client reads the stored record straight from the service, so this checks
                // what was saved, not the cached Singleton copy.
                Assert.Equal(2, new SdService.SdServiceClient().CihazVersiyonu("1000").VERSIYON_ID);

                // An unknown card version takes the device's stored one.
                Singleton.SdVersiyonDegistir("9.99");
                Assert.True(ym.CihazSdVersiyonGuncelle());
                // Here 9.99 is replaced by 3.20, the version stored for device 1000, and the
                // stored id stays 2.
                Assert.Equal("3.20", Singleton.SdVersiyon);
                Assert.Equal(2, new SdService.SdServiceClient().CihazVersiyonu("1000").VERSIYON_ID);

                Singleton.SeriNoDegistir("yok");
                // A serial number the service does not know makes the update return false.
                Assert.False(ym.CihazSdVersiyonGuncelle());
            }
        }

        [Fact]
        public async Task SilinecekDosyaListesi_karttan_fazlalari_ve_ustune_yazilacaklari_verir()
        {
            using (new Servis())
            {
                Singleton.SdVersiyonDegistir("3.10");
                Singleton.MevcutDosyalar.Clear();
                // The card holds a, b and c, and the version's full list has b and c. So a is
                // surplus, c is to be overwritten and b is left alone, which gives the expected a
                // and c.
                Singleton.MevcutDosyalar.AddRange(new[] { @"\a.txt", @"\b.txt", @"\c.txt" });
                Singleton.StrListeGuncelle(ListeTip.TumDosyalar, new List<string> { @"\b.txt", @"\c.txt" });
                Assert.True(await YardimciMetotlar.SilinecekDosyaListesi());
                // Sorted before comparing, so the check does not depend on the order of the
                // result.
                Assert.Equal(new[] { @"\a.txt", @"\c.txt" }, Singleton.SilinecekDosyalar.OrderBy(x => x));

                Singleton.SdVersiyonDegistir("0.0.0");
                // With version 0.0.0 the overwrite list comes back null.
                Assert.Null(await YardimciMetotlar.OverwriteFiles());
            }
        }

        [Fact]
        public void ServiceKontrol_servis_varken_true_yokken_false()
        {
            using (new Servis())
                Assert.True(new InternetConnectionControl().ServiceKontrol());
            Assert.False(new InternetConnectionControl().ServiceKontrol());
        }

        [Fact]
        public void DownloadFile_arsivi_indirir()
        {
            using (var servis = new Servis())
            {
                var icerik = Ortak.Bayt(300000);
                File.WriteAllBytes(Path.Combine(servis.Klasor, "sd.rar"), icerik);
                var hedef = Path.Combine(servis.Klasor, "indirilen.rar");
                // The cancel flag is static, so it is reset in case an earlier test left it set.
                Singleton.ListCanceledDegistir(false);

                var df = new DownloadFile("http://127.0.0.1:18083/Service/Files/sd.rar", hedef);
                df.Save();
                // Save returns before the download ends, so the test polls at most 100 times 100
                // ms, which is about 10 seconds.
                for (var i = 0; i < 100 && !df.isCompleted; i++)
                    Thread.Sleep(100);

                Assert.True(df.isCompleted);
                Assert.False(df.isCancelled);
                Assert.Equal(df.TotalSize, df.DownloadedSize);
                Assert.Equal(icerik, File.ReadAllBytes(hedef));
            }
        }

        [Fact]
        public async Task DownloadFile_hatali_ya_da_durdurulan_indirme_iptal_sayilir()
        {
            using (new Servis())
            {
                Singleton.ListCanceledDegistir(false);
                // No yok.rar exists in the served folder, so the download fails.
                var df = new DownloadFile("http://127.0.0.1:18083/Service/Files/yok.rar", Path.Combine(Ortak.BosSdTemp(), "sd.rar"));
                df.Save();
                for (var i = 0; i < 100 && !df.isCompleted; i++)
                    Thread.Sleep(100);

                Assert.True(df.isCompleted);
                Assert.True(df.isCancelled);
            }

            // The worker stops, as bgw_DoWork does after 30 s without progress: the callers read
            // isCancelled after the await, so the await must not throw.
            var bgw = new BackgroundWorker { WorkerSupportsCancellation = true };
            // No assertion follows: the test fails only if awaiting the cancelled worker throws.
            bgw.DoWork += (sender, e) => e.Cancel = true;
            await DownloadFile.RunWorkerTaskAsync(bgw);
        }
    }
}
