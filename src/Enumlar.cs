/*
 * Enumerations shared across the program: the update steps, a job's outcome, which state a cleanup
 * clears, the SD format result, which stored path list to replace, and the connection bits that
 * wininet reports.
 */
using System;

namespace MelveTra._00
{
    /// <summary>
    /// Güncellemenin adımları. Settings.ModDurum bu sırayla saklanır; 0 ilk adımdır.
    /// </summary>
    public enum Mod
    {
        DosyaSil = 0,
        KlasorOlustur,
        DosyaOlustur,
        PaketYukle
    }

    public enum Islem
    {
        Working,
        DeviceNotFind,
        Canceled,
        Complated
    }

    /// <summary>
    /// Values are powers of two so they combine, e.g. ListeTemizle | DosyaBilgiTemizle is 5.
    /// </summary>
    [Flags]
    public enum TemizleDerinlik
    {
        ListeTemizle = 1,
        BaslangicTemizle = 2,
        DosyaBilgiTemizle = 4
    }

    /// <summary>
    /// YardimciMetotlar.SdFormat'ın döndürdüğü değerler.
    /// </summary>
    public enum SdFormatDurum
    {
        /// <summary>
        /// SdFormat's result is compared as an int against (int)Formatlandi, so these numbers must
        /// stay fixed.
        /// </summary>
        Formatlandi = 0,
        Formatlanamadi = 1,
        BaglantiYok = 2
    }

    public enum ListeTip
    {
        TumDosyalar,
        TumKlasorler,
        SilinecekDosyalar
    }

    /// <summary>
    /// wininet.dll InternetGetConnectedState bayrakları.
    /// </summary>
    [Flags]
    public enum InternerGetConnectedFlags
    {
        InternetConnectionModem = 0x01,
        InternetConnectionLan = 0x02,
        InternetConnectionProxy = 0x04,
        InternetRasInstalled = 0x10,
        InternetConnectionOffline = 0x20,
        InternetConnectionConfigured = 0x40
    }
}
