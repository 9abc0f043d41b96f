using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MelveTra._00.Annotations;

namespace MelveTra._00
{
    public class Dosya
    {
        public string Yol { get; private set; }
        public string Ad { get; private set; }
        private long DosyaBoyu { get; set; }
        public int PaketSayi { get; private set; }

        /// <summary>
        /// İlk queue yardımcı class'ı.
        /// Kullanılacak dosyanın
        /// Yolu, adı, paketlenmiş hali.
        /// Aynı zamanda ilk class'ın queue'ya enqueue edilmesini sağlayan yapı taşı.
        /// </summary>
        /// <param name="dosya">Download edilen dosyanın yolu</param>
        public Dosya([NotNull] string dosya)
        {
            if (dosya == null)
                throw new ArgumentNullException("dosya");

            // Skipped paths leave the object unfilled and never add it through DosyaEkle; only a
            // match after index 0 counts.
            if ((from ed in Singleton.EklenmeyecekDosyalar
                 where dosya.IndexOf(ed, StringComparison.Ordinal) > 0
                 select ed).Any())
                return;

            // Yol is the folder with the temp prefix removed, and Ad keeps its leading backslash.
            Yol = dosya.Substring(0, dosya.LastIndexOf("\\", StringComparison.Ordinal)).Replace(Singleton.TmpYol, "");
            Ad = dosya.Substring(dosya.LastIndexOf("\\", StringComparison.Ordinal));
            var fileInfo = new FileInfo(Singleton.TmpYol + dosya);
            DosyaBoyu = fileInfo.Length;
            // Rounds up to 2048-byte packets: 5000 bytes gives 2 full packets plus 1 partial, 3 in
            // all; 4096 gives exactly 2 and 0 bytes gives 0.
            PaketSayi = (int)(DosyaBoyu % 2048 == 0 ? DosyaBoyu / 2048 : DosyaBoyu / 2048 + 1);
            Singleton.DosyaEkle(this);
        }

        /// <summary>
        /// Belirlenen fiziksel dosya için ilk Queue'ya girecek yapıyı hazırlar.
        /// Bu yapı Queue'ya işlenir ve sonraki işlemler için kullanılır.
        /// </summary>
        public Dosya(string yol, string ad)
        {
            Yol = yol;
            Ad = ad;
            var fileInfo =
                new FileInfo(Singleton.TmpYol + @"\" + yol + @"\" + ad);
            DosyaBoyu = fileInfo.Length;
            PaketSayi = (int)(DosyaBoyu % 2048 == 0 ? DosyaBoyu / 2048 : DosyaBoyu / 2048 + 1);
        }





    }


}
