using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace MelveTra._00.Tests
{
    /// <summary>
    /// What the windows look up with FindResource must be in every language file and in the windows'
    /// own resources, or FindResource throws on a user's machine.
    /// </summary>
    public class KaynakTestleri
    {
        /// <summary>
        /// The XAML language namespace, where the x:Key attribute lives.
        /// </summary>
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static string Src()
        {
            return Path.Combine(Ortak.Kok(), "src");
        }

        private static string[] Anahtarlar(string kod, string kalip)
        {
            // Group 1 of each match is the key; duplicates are dropped, so the counts asserted
            // below are distinct keys.
            return Regex.Matches(kod, kalip).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();
        }

        private static string[] XamlAnahtarlari(string dosya)
        {
            return XDocument.Load(dosya).Descendants().Select(e => (string)e.Attribute(X + "Key"))
                .Where(k => k != null).ToArray();
        }

        [Fact]
        public void Her_dil_dosyasi_kodun_aradigi_her_metni_tutar()
        {
            var src = Src();
            var kod = string.Concat(Directory.GetFiles(src, "*.cs").Select(File.ReadAllText));
            var pencereKaynaklari = XamlAnahtarlari(Path.Combine(src, "MainWindow.xaml"))
                .Concat(XamlAnahtarlari(Path.Combine(src, "SDformater.xaml"))).ToArray();
            // Keys the windows define themselves are removed, so only text keys must appear in
            // each language file.
            var metinler = Anahtarlar(kod, "FindResource\\(\"([^\"]+)\"\\)").Except(pencereKaynaklari).ToArray();
            var dosyalar = Anahtarlar(File.ReadAllText(Path.Combine(src, "MainWindow.xaml.cs")),
                "Resources\\\\(StringResource[^\"]*\\.xaml)\"");
            // Fixed counts catch a regex that stops matching: 10 distinct StringResource*.xaml
            // names and over 40 text keys.
            Assert.Equal(10, dosyalar.Length);
            Assert.True(metinler.Length > 40);

            foreach (var dosya in dosyalar)
            {
                var yol = Path.Combine(src, "Resources", dosya);
                Assert.True(File.Exists(yol), dosya);
                var eksik = metinler.Except(XamlAnahtarlari(yol)).ToArray();
                Assert.True(eksik.Length == 0, dosya + ": " + string.Join(", ", eksik));
            }
        }

        [Fact]
        public void MainWindow_baslattigi_her_storyboardu_tutar()
        {
            var src = Src();
            var baslatilan = Anahtarlar(File.ReadAllText(Path.Combine(src, "MainWindow.xaml.cs")),
                "\\(Storyboard\\)\\s*FindResource\\(\"([^\"]+)\"\\)");
            // Only FindResource calls cast straight to Storyboard count; exactly 7 distinct ones,
            // each a key in MainWindow.xaml.
            Assert.Equal(7, baslatilan.Length);
            var eksik = baslatilan.Except(XamlAnahtarlari(Path.Combine(src, "MainWindow.xaml"))).ToArray();
            Assert.True(eksik.Length == 0, string.Join(", ", eksik));
        }
    }
}
