using System;
using System.Globalization;
using System.Text;

namespace MelveTra._00
{
    /// <summary>
    /// Cihaz çerçevelerinin hex çevirimleri ve checksum hesabı.
    /// </summary>
    public static class LojikIslemler
    {
        /// <summary>
        /// Her karakter için iki büyük harfli hex hane.
        /// </summary>
        public static string Ascii2Hex(string metin)
        {
            var sb = new StringBuilder();
            foreach (var c in metin)
                sb.Append(((byte)c).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Ascii2Hex'in tersi: her iki hex hane bir karakter olur.
        /// </summary>
        public static string Hex2Ascii(string hex)
        {
            var sb = new StringBuilder();
            for (var i = 0; i + 1 < hex.Length; i += 2)
                sb.Append((char)byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// Hex metnin temsil ettiği byte'ların toplamının düşük byte'ı, iki büyük harfli hex hane.
        /// </summary>
        public static string ChecksumHazirla(string hex)
        {
            var toplam = 0;
            for (var i = 0; i + 1 < hex.Length; i += 2)
                toplam += byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return (toplam & 0xFF).ToString("X2");
        }

        public static string ByteArray2HexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Seri no cevabındaki (p01070404 + 8 hex hane + CS) 4 byte'lık sayıyı ondalık metin olarak verir.
        /// </summary>
        public static string SeriNoHesapla(string cevap)
        {
            return uint.Parse(cevap.Substring(9, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }
    }
}
