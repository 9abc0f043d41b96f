using System;
using System.IO;
using MelveTra._00.Annotations;

namespace MelveTra._00
{
    public static class DosyaIslemleri
    {
        /// <summary>
        /// Belirli byte kadar data okumak için kullanılır.
        /// </summary>
        public static byte[] ByteOku(string path, long offset, int uzunluk)
        {
            byte[] bytes;
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            var f = new BinaryReader(stream);

            // An empty file throws ArgumentNullException instead of returning an empty array.
            if (stream.Length > 0)
            {
                if (offset + uzunluk > stream.Length)
                {
                    uzunluk = (int)(uzunluk - ((offset + uzunluk) - stream.Length));
                }

                stream.Seek(offset, SeekOrigin.Begin);

                // Disposing the reader also closes the stream.
                using (f)
                {
                    bytes = f.ReadBytes(uzunluk);
                    stream.Close();
                    f.Close();
                }
            }
            else
            {
                stream.Close();
                throw new ArgumentNullException();
            }

            return bytes;
        }

        /// <summary>
        /// Dosya key yukleme işlemi için kullanılır.
        /// Belirtilen path'in dosya halini byte[] çevirmeye yarar.
        /// </summary>
        /// <returns>
        /// Belirtilen path'in byte[] halini geri döner.
        /// </returns>
        public static byte[] ByteOku(string path)
        {
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read);

            // The length can never be negative, so this only catches an empty file; the stream is
            // closed before the throw.
            if (stream.Length <= 0)
            {
                stream.Close();
                throw new Exception("Dosya Okuma Başarısız." + "\r\n" + " Okunan Dosya Uzunluğu Negatif Değer Taşıyamaz");
            }

            byte[] bytes;
            using (var binaryReader = new BinaryReader(stream))
            {
                // The cast limits this to files under 2 GB.
                bytes = binaryReader.ReadBytes((int)stream.Length);
                stream.Close();
                binaryReader.Close();
            }
            return bytes;
        }

        /// <summary>
        /// sdTemp klasörünü kontrol eder. 
        /// varsa true, yoksa false
        /// </summary>
        public static bool SdTempVarmi()
        {
            return Directory.Exists(Singleton.TmpYol);
        }

        public static bool RarIndirilmismi()
        {
            return File.Exists(Singleton.TmpYol + @"\sd.rar");
        }

        /// <summary>
        /// sdTemp klasörünü siler.
        /// </summary>
        public static bool SdTempSil()
        {
            try
            {
                if (!SdTempVarmi())
                    return true;
                Directory.Delete(Singleton.TmpYol, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// sdTemp klasörü eklemek için kullanılır.
        /// </summary>
        public static bool SdTempEkle()
        {
            try
            {
                if (Directory.Exists(Singleton.TmpYol))
                    return true;
                Directory.CreateDirectory(Singleton.TmpYol);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool LogKaydet([NotNull] string log)
        {
            if (log == null)
                throw new ArgumentNullException("log");

            try
            {
                // Like the array overload, this writes SdLog.log inside LogFiles.
                if (!Directory.Exists("LogFiles"))
                    Directory.CreateDirectory("LogFiles");
                if (!File.Exists(@"LogFiles\SdLog.log"))
                    File.WriteAllText(@"LogFiles\SdLog.log", log);
                else
                    File.AppendAllText(@"LogFiles\SdLog.log", log);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool LogKaydet([NotNull] string[] log)
        {
            if (log == null)
                throw new ArgumentNullException("log");

            try
            {
                if (!Directory.Exists("LogFiles"))
                    Directory.CreateDirectory("LogFiles");
                // This array overload writes inside LogFiles, one line per element.
                if (!File.Exists(@"LogFiles\SdLog.log"))
                    File.WriteAllLines(@"LogFiles\SdLog.log", log);
                else
                    File.AppendAllLines(@"LogFiles\SdLog.log", log);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
