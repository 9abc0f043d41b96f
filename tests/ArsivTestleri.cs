/*
 * Tests the RAR reading path and the upload-list builder on files on disk. The first reads
 * ornek.rar and checks entry listing, the folder filter, CRCs and repeated extraction; the second
 * fills TEMP\sdTemp by hand, seeds the Singleton lists and checks what
 * YardimciMetotlar.YuklenecekDosyaListesi queues.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnRar.Archive;
using UnRar.Common;
using Xunit;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// The archive extraction (stubs/UnRar over SharpCompress) and the upload list built from the
    /// extracted files. tests/data/ornek.rar is written by tests/data/rar4.py.
    /// </summary>
    public class ArsivTestleri
    {
        private static string Arsiv()
        {
            return Path.Combine(Ortak.Kok(), "tests", "data", "ornek.rar");
        }

        [Fact]
        public void RarArchive_girdileri_listeler_ve_dosyalari_yazar()
        {
            var rar = RarArchive.Open(Arsiv(), RarOptions.GiveDirectoryEntries);
            // GiveDirectoryEntries also yields the folder a, so four entries; without it only the
            // three files remain.
            Assert.Equal(4, rar.Entries.Count);
            var yollar = rar.Entries.Select(e => e.FilePath.Replace('/', '\\')).ToArray();
            Assert.Equal(new[] { "a", @"a\b.txt", "top.txt", "version.txt" }, yollar);
            Assert.Equal(0u, rar.Entries.First().Crc);
            Assert.All(rar.Entries.Skip(1), e => Assert.NotEqual(0u, e.Crc));
            Assert.Equal(3, RarArchive.Open(Arsiv()).Entries.Count);

            var hedef = Ortak.BosSdTemp();
            var b = rar.Entries.ElementAt(1);
            b.WriteToFile(Path.Combine(hedef, "b.txt"), ExtractOptions.ExtractFullPath | ExtractOptions.Overwrite);
            // The second write to the same target must succeed because Overwrite is set, leaving
            // the same content.
            b.WriteToFile(Path.Combine(hedef, "b.txt"), ExtractOptions.ExtractFullPath | ExtractOptions.Overwrite);
            Assert.Equal("b dosyasi\r\n", File.ReadAllText(Path.Combine(hedef, "b.txt")));
        }

        [Fact]
        public async Task YuklenecekDosyaListesi_kartta_olmayanlari_ve_silinecekleri_yukler()
        {
            var sdTemp = Ortak.BosSdTemp();
            Directory.CreateDirectory(Path.Combine(sdTemp, "a"));
            File.WriteAllText(Path.Combine(sdTemp, "a", "b.txt"), "b");
            File.WriteAllBytes(Path.Combine(sdTemp, "top.txt"), new byte[3000]);
            File.WriteAllText(Path.Combine(sdTemp, "c.txt"), "c");
            File.WriteAllText(Path.Combine(sdTemp, "version.txt"), "ver 3.20");
            // sd.rar and version.txt are in EklenmeyecekDosyalar, so they must not be queued.
            File.WriteAllText(Path.Combine(sdTemp, "sd.rar"), "rar");

            // The lists in the form TumDosyalar, MevcutDosyaListesi and SilinecekDosyaListesi give.
            Singleton.StrListeGuncelle(ListeTip.TumDosyalar,
                new List<string> { @"\a\b.txt", @"\c.txt", @"\sd.rar", @"\top.txt", @"\version.txt" });
            Singleton.MevcutDosyalar.Clear();
            Singleton.MevcutDosyalar.AddRange(new[] { @"\c.txt", @"\top.txt", @"\eski.txt" });
            Singleton.StrListeGuncelle(ListeTip.SilinecekDosyalar, new List<string> { @"\eski.txt", @"\top.txt" });
            Singleton.YuklenecekDosyalar.Clear();

            Assert.True(await YardimciMetotlar.YuklenecekDosyaListesi());

            var yuklenecek = Singleton.YuklenecekDosyalar.Select(d => d.Yol + "|" + d.Ad + "|" + d.PaketSayi);
            Assert.Equal(new[] { @"\a|\b.txt|1", @"|\top.txt|2" }, yuklenecek);
        }
    }
}
