/*
 * Builds the text commands sent to the device. Fixed commands are constants. Path-based commands
 * append the path as hex ASCII followed by a 00 terminator. Most builders then append a checksum
 * computed over everything after the leading p.
 */
using System.Text;

namespace MelveTra._00
{
    public static class Komutlar
    {
        /// <summary>
        /// Kart seri numarasini çeker.
        /// </summary>
        public const string SeriNoCek = "p01070402";

        /// <summary>
        /// Kartı formatlar.
        /// </summary>
        public const string SdKartFormat = "p0107CC13E7";

        /// <summary>
        /// Cihazı resetler.
        /// </summary>
        public const string Reset = "p010704FC";

        public const string SpBaglantiKes = "p01079F";

        /// <summary>
        /// p010704CC050100+paket degeri =>Paket numarasi olarak veriyor. (Dosya okuma)
        /// </summary>
        /// <param name="paketNo">Paket sayısı, default olarak 0</param>
        /// <returns>Referans verilen paketin sağlandığı komut</returns>
        public static string DosyaOku(int paketNo = 0)
        {
            // The packet number is appended as unpadded decimal with no checksum, unlike
            // PaketYukle's four-digit hex; for example, DosyaOku(12) gives "p010704CC05010012".
            return "p010704CC050100" + paketNo.ToString();
        }

        public const string DosyaKapat = "p0107CD07DB";

        public static string DosyaAc(string path)
        {
            // Unlike the other path commands, this one gets no checksum.
            return "p010704CC" + LojikIslemler.Ascii2Hex(path) + "00";
        }

        public static string DosyaSil(string path)
        {

            var com = new StringBuilder();
            com.Append("p0107CD08" + LojikIslemler.Ascii2Hex(path) + "00");
            // Substring(1) drops the leading p, so the checksum covers only the hex body.
            com.Append(LojikIslemler.ChecksumHazirla(com.ToString().Substring(1)));
            return com.ToString();
        }

        public static string KlasorOlustur(string path)
        {
            var com = new StringBuilder();
            // Removing Singleton.TmpYol turns a local temp path into a device-relative path before
            // encoding.
            com.Append("p0107CD09" + LojikIslemler.Ascii2Hex(path.Replace(Singleton.TmpYol, "")) + "00");
            com.Append(LojikIslemler.ChecksumHazirla(com.ToString().Substring(1)));
            return com.ToString();
        }

        public static string DosyaOlustur(string path)
        {
            var com = new StringBuilder();
            // The temp folder prefix is stripped the same way as in KlasorOlustur.
            com.Append("p0107CD01" + LojikIslemler.Ascii2Hex(path.Replace(Singleton.TmpYol, "")) + "00");
            com.Append(LojikIslemler.ChecksumHazirla(com.ToString().Substring(1)));
            return com.ToString();
        }

        public static string PaketYukle(string path, int paket)
        {
            // Reads the 2048-byte slice that starts at paket * 2048. ByteOku trims the last slice
            // at the end of the file, so the declared length comes from bytes.Length. For example,
            // a 5000-byte file with paket 2 reads 904 bytes from offset 4096 and writes 0002 then
            // 0388.
            var bytes = DosyaIslemleri.ByteOku(Singleton.TmpYol + path, paket * 2048, 2048);
            var com = new StringBuilder();
            com.Append("p0107CDFE").Append(paket.ToString("X4")).Append(bytes.Length.ToString("X4"))
                .Append(LojikIslemler.ByteArray2HexString(bytes));
            com.Append(LojikIslemler.ChecksumHazirla(com.ToString().Substring(1)));
            return com.ToString();
        }

        /// <summary>
        /// Cihazın versiyonunu okur.
        /// </summary>
        public const string VersiyonOku = "p0107040410";

        /// <summary>
        /// Cihazın versiyonunu okur.
        /// </summary>
        public const string CihazVersiyonOku = "p0107040311";

        /// <summary>
        /// Cihazda listeleme kodu
        /// </summary>
        public static string ListeCek(string path)
        {
            var com = new StringBuilder();
            com.Append("p0107CD11" + LojikIslemler.Ascii2Hex(path) + "00");
            // The checksum is built the same way as in DosyaSil.
            com.Append(LojikIslemler.ChecksumHazirla(com.ToString().Substring(1)));
            return com.ToString();
        }

        /// <summary>
        /// Usb moduna girer.
        /// </summary>
        public const string CihazModulGir = "p010777E160";

        /// <summary>
        /// UsbModundan çıkar.
        /// </summary>
        public const string CihazModulCik = "p010777E05F";
    }
}
