/*
 * Static shared state: the one SeriPort, its port settings, the card's serial number and version,
 * the path lists that decide uploads and deletions, and status flags. Properties have private
 * setters, so assignments go through the methods below, while list contents are mutated in place
 * by callers, e.g. SeriPort.ListeOku clears and fills MevcutDosyalar. Everything is static, so
 * tests share it and run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelveTra._00.SdService;

namespace MelveTra._00
{
    /// <summary>
    /// Programın ortak durumu ve seri port.
    /// </summary>
    public static class Singleton
    {
        /// <summary>
        /// Opened on first use and left open until Close, so port name and baud changes only apply
        /// after it has been closed.
        /// </summary>
        public static readonly SeriPort SeriPort = new SeriPort();

        public static string PortName { get; private set; } = "COM4";
        public static int BaudRate { get; private set; } = 115200;
        /// <summary>
        /// Milliseconds; SeriPort.Oku sets it as ReadTimeout before every read, so a change takes
        /// effect on the next read even with the port open.
        /// </summary>
        public static int SpTimeout { get; private set; } = 1000;

        public static string TmpYol
        {
            // Rebuilt on each access from TEMP, e.g. TEMP=C:\Tmp gives C:\Tmp\sdTemp; with TEMP
            // unset the result is just \sdTemp.
            get { return Environment.GetEnvironmentVariable("TEMP") + "\\sdTemp"; }
        }

        public static string SeriNo { get; private set; } = "";
        public static string SdVersiyon { get; private set; } = "0.0.0";
        public static VERSIYON Versiyon { get; private set; }
        public static CIHAZ_SD_VERSIYON CihazSdVersiyon { get; private set; }

        /// <summary>
        /// MevcutDosyalar is never reassigned, so callers clear and refill it; the next three lists
        /// are swapped whole by StrListeGuncelle, so a reference taken earlier goes stale.
        /// </summary>
        public static List<string> MevcutDosyalar { get; private set; } = new List<string>();
        public static List<string> TumDosyalar { get; private set; } = new List<string>();
        public static List<string> TumKlasorler { get; private set; } = new List<string>();
        public static List<string> SilinecekDosyalar { get; private set; } = new List<string>();
        public static List<Dosya> YuklenecekDosyalar { get; private set; } = new List<Dosya>();

        /// <summary>
        /// Geçici klasörde olup karta tek tek gönderilmeyen dosyalar: indirilen arşiv ve
        /// versiyontxt()'nin en sonda ayrıca gönderdiği version.txt.
        /// </summary>
        public static readonly List<string> EklenmeyecekDosyalar = new List<string> { "sd.rar", "version.txt" };

        public static bool DosyaVar { get; private set; }
        public static bool IptalEdildi { get; private set; }
        public static bool ListCanceled { get; private set; }
        public static bool RemovalSd { get; private set; }
        public static bool Testmi { get; private set; }
        public static int PaketNo { get; private set; }
        public static string RarPath { get; private set; }
        public static string LocalPath { get; private set; }
        public static bool Error06Durum { get; private set; }
        public static bool UserManuelGorundu { get; private set; }
        public static bool UygulamaRestart { get; private set; }

        public static void PortNameDegistir(string portName) { PortName = portName; }
        public static void BaudRateDegistir(int baudRate) { BaudRate = baudRate; }
        public static void SpTimeoutDegistir(int ms) { SpTimeout = ms; }
        public static void SeriNoDegistir(string seriNo) { SeriNo = seriNo; }

        /// <summary>
        /// Cihazın info.log dosyasının içeriği: seri numarası metin olarak.
        /// </summary>
        public static void SeriNoDegistir(byte[] info)
        {
            // Bytes decode as ASCII and NUL padding, spaces and line ends are trimmed, e.g.
            // "12345\r\n\0\0" gives "12345"; bytes above 127 become '?'.
            SeriNo = Encoding.ASCII.GetString(info).Trim('\0', ' ', '\r', '\n');
        }

        public static void SdVersiyonDegistir(string versiyon) { SdVersiyon = versiyon; }
        public static void VersiyonDegistir(VERSIYON versiyon) { Versiyon = versiyon; }
        public static void CihazSdVersiyonDegistir(CIHAZ_SD_VERSIYON csv) { CihazSdVersiyon = csv; }
        public static void DosyaEkle(Dosya dosya) { YuklenecekDosyalar.Add(dosya); }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes by the caller show here;
        /// an unlisted tip value changes nothing.
        /// </summary>
        public static void StrListeGuncelle(ListeTip tip, List<string> liste)
        {
            switch (tip)
            {
                case ListeTip.TumDosyalar:
                    TumDosyalar = liste;
                    break;
                case ListeTip.TumKlasorler:
                    TumKlasorler = liste;
                    break;
                case ListeTip.SilinecekDosyalar:
                    SilinecekDosyalar = liste;
                    break;
            }
        }

        public static void DosyaVarDegistir(bool deger) { DosyaVar = deger; }
        public static void IptalEdildiDegistir(bool deger) { IptalEdildi = deger; }
        public static void ListCanceledDegistir(bool deger) { ListCanceled = deger; }
        public static void RemovalSdChange(bool deger) { RemovalSd = deger; }
        public static void TestmiDegistir(bool deger) { Testmi = deger; }
        public static void PaketNoDegistir(int paketNo) { PaketNo = paketNo; }
        public static void RarPathDegistir(string path) { RarPath = path; }
        public static void LocalPathDegistir(string path) { LocalPath = path; }
        public static void Error06DurumDegistir(bool deger) { Error06Durum = deger; }
        public static void UserManuelGorunduDegistir(bool deger) { UserManuelGorundu = deger; }
        public static void UygulamaRestartDegistir(bool deger) { UygulamaRestart = deger; }
    }
}
