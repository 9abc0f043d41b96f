/*
 * Coordinates an SD-card version update for a device on a serial port. It reads the device's
 * serial number and card version over the port, then asks a remote service for the version records
 * tied to that serial number. It builds the file and folder lists that decide what to delete and
 * what to upload, and maps device error codes to recovery steps. All shared results go through
 * Singleton, so later steps read lists and versions that earlier steps stored. Most failures are
 * caught and returned as false, null or -1, with a timestamped log line from ErrorLogOlustur.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using MelveTra._00.Annotations;
using MelveTra._00.Properties;
using MelveTra._00.SdService;


namespace MelveTra._00
{
    /// <summary>
    /// The static members create their own service client per call. The instance members share the
    /// single `_ssc` client declared at the end of the class.
    /// </summary>
    public class YardimciMetotlar
    {
        /// <summary>
        /// Points the device's server-side record at the version held in Singleton.Versiyon. A
        /// version must already be loaded there, or reading its ID throws and the task returns
        /// false.
        /// </summary>
        public static Task<bool> CihazsdVersiyonDegistir()
        {
            return Task.Factory.StartNew<bool>(() =>
            {
                try
                {
                    var ssc = new SdServiceClient();
                    // Fetches the current record first so that only VERSIYON_ID changes before the
                    // record is sent back for update.
                    var csv = ssc.CihazVersiyonu(Singleton.SeriNo);
                    csv.VERSIYON_ID = Singleton.Versiyon.ID;
                    return ssc.CihazSVersiyonGuncelle(csv);
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - CihazsdVersiyonDegistir" + hata.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Lists every file under the temp folder, at any depth, and stores the paths in the
        /// TumDosyalar list.
        /// </summary>
        public static Task<bool> TumDosyalar()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Replace removes the TmpYol prefix, so a file at TmpYol + "x\y.bin" is stored
                    // as "x\y.bin". These relative names are what the set operations in
                    // SilinecekDosyaListesi compare against the device's file names.
                    Singleton.StrListeGuncelle(ListeTip.TumDosyalar, Directory.GetFiles(Singleton.TmpYol, "*.*",
                            SearchOption.AllDirectories).Select(dosya => dosya.Replace(Singleton.TmpYol, ""))
                                .ToList());
                    return true;
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - TumDosyalar" + hata.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Stores every subfolder of TmpYol as a full path. Unlike TumDosyalar, the TmpYol prefix
        /// is not stripped here.
        /// </summary>
        public static Task<bool> TumKlasorler()
        {
            return Task.Factory.StartNew<bool>(() =>
            {
                try
                {
                    Singleton.StrListeGuncelle(ListeTip.TumKlasorler,
                        Directory.GetDirectories(Singleton.TmpYol, "*.*",
                                SearchOption.AllDirectories)
                            .ToList());
                    return true;
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - TumKlasorler" + hata.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns null in two cases: when no card version is known ("0.0.0"), or when the service
        /// call throws.
        /// </summary>
        public static Task<List<string>> OverwriteFiles()
        {
            return Task<List<string>>.Factory.StartNew(() =>
            {
                try
                {
                    var sc = new SdServiceClient();
                    return Singleton.SdVersiyon == "0.0.0" ? null : sc.OverwriteFiles(Singleton.SdVersiyon).ToList();
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - Overwritefiles" + hata.Message);
                    return null;
                }
            });
        }

        /// <summary>
        /// Builds the delete list by combining two sets. The first is device files that are not in
        /// the local package. The second is device files the service marks for overwriting.
        /// </summary>
        public static Task<bool> SilinecekDosyaListesi()
        {
            var sc = new SdServiceClient();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // With no known card version, the overwrite list is requested by serial number
                    // instead of by version string.
                    var overwriteList = Singleton.SdVersiyon == "0.0.0" ? sc.OverwriteFiles(Singleton.SeriNo) : sc.OverwriteFiles(Singleton.SdVersiyon);
                    var files = Singleton.MevcutDosyalar;
                    var filesToOverwrite = files.Intersect(overwriteList).ToList();
                    // Example: device files {a,b,c}, local files {a,b} and overwrite list {b} give
                    // {c} ∪ {b}, which is {c,b}. Local files that are missing on the device are
                    // not added here.
                    var result = files.Except(Singleton.TumDosyalar).Union(filesToOverwrite).ToList();
                    Singleton.StrListeGuncelle(ListeTip.SilinecekDosyalar, result);
                    return true;
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - Silinecekdosyalistesi" + hata.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// The serial steps run on the caller's thread before the task starts. The device enters
        /// module mode, the port is closed and reopened at 921600 baud, and the list command is
        /// sent. Only the reading of the reply runs on the worker.
        /// </summary>
        public static Task<bool> MevcutDosyaListesi()
        {
            Singleton.SeriPort.Yaz(Komutlar.CihazModulGir);
            Singleton.SeriPort.ClosePort();
            Singleton.BaudRateDegistir(921600);
            Singleton.SeriPort.Yaz(Komutlar.ListeCek(""));
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The result is whatever ListeOku reports. Filling Singleton.MevcutDosyalar
                    // depends on that call.
                    return Singleton.SeriPort.ListeOku();
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - Silinecekdosyalistesi" + hata.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns true when the worker finishes, and false only if the work throws.
        /// </summary>
        public static async Task<bool> YuklenecekDosyaListesi()
        {
            try
            {
                return await Task.Factory.StartNew(() =>
                {
                    Singleton.TumDosyalar.Except(Singleton.MevcutDosyalar.Except(Singleton.SilinecekDosyalar)).Select(d => new Dosya(d)).ToList();
                    return true;
                });
            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - Silinecekdosyalistesi" + hata.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null, without a log entry, if the service call throws.
        /// </summary>
        public static async Task<List<string>> SilinecekKlasorListesi()
        {
            var sc = new SdServiceClient();
            return await Task<List<string>>.Factory.StartNew(() =>
            {
                try
                {
                    return sc.FoldersToBeDeleted().ToList();
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Leaves module mode and resets the device. The exit command is sent at 921600 baud,
        /// switching first if the port is at 115200. After a 2.5 second wait the port goes back to
        /// 115200, one read is done, the reset command is sent, and a second read follows.
        /// </summary>
        public static async Task ModulCik()
        {
            Singleton.SeriPort.Close();
            if (Singleton.BaudRate == 115200)
            {
                Singleton.BaudRateDegistir(921600);
            }
            Singleton.SeriPort.Yaz(Komutlar.CihazModulCik);
            await Delay(2500);

            Singleton.SeriPort.Close();
            Singleton.BaudRateDegistir(115200);

            Singleton.SeriPort.Oku();
            Singleton.SeriPort.Yaz(Komutlar.Reset);
            Singleton.SeriPort.Oku();
        }

        /// <summary>
        /// Reads the device serial number. It returns false if the command cannot be written, if
        /// the reply is empty or counts as no answer, or if anything throws.
        /// </summary>
        public async Task<bool> SeriNoCek()
        {
            try
            {
                if (!Singleton.SeriPort.Yaz(Komutlar.SeriNoCek)) return false;
                // Waits one second so the device has time to reply before the port is read.
                await Delay(1000);
                var okundu = await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var data = Singleton.SeriPort.Oku();

                        // IndexOf runs on CevapYok with the reply as the search term. A reply is
                        // therefore rejected when its whole text appears inside CevapYok, not only
                        // when it equals it.
                        if (!string.IsNullOrEmpty(data) && SeriPort.CevapYok.IndexOf(data, StringComparison.Ordinal) < 0)
                        {
                            Singleton.SeriNoDegistir(LojikIslemler.SeriNoHesapla(data));
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        ErrorLogOlustur("Yardımcı Metotlar - SeriNoCek" + ex.Message);
                        return false;
                    }
                });
                if (!okundu) return false;

                // Once the number is stored, the disconnect command is sent and its reply is read
                // on a worker, so the port is left with no pending answer.
                Singleton.SeriPort.Yaz(Komutlar.SpBaglantiKes);
                await Task.Factory.StartNew(() => 
                    Singleton.SeriPort.Oku());
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogOlustur("Yardımcı Metotlar - SeriNoCek" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the card's version string and stores it in Singleton.SdVersiyon. IsSuccess is true
        /// with a "0.0.0" version when the card gives too short an answer, and false when the reply
        /// carries a hardware error code.
        /// </summary>
        public async Task<NIslemSonuc> SdVersiyonOku()
        {
            var retVal = new NIslemSonuc();
            try
            {
                if (!Singleton.SeriPort.Yaz(Komutlar.VersiyonOku))
                {
                    return retVal;
                }
                await Delay(1000);

                await Task.Factory.StartNew(() =>
                {
                    {
                        var data = Singleton.SeriPort.Oku();
                        // A reply shorter than 22 characters is treated as a card with no version,
                        // stored as "0.0.0". OverwriteFiles and SilinecekDosyaListesi check for
                        // that same value.
                        if (data.Length < 22)
                        {
                            Singleton.SdVersiyonDegistir("0.0.0");
                            retVal.IsSuccess = true;
                            return;
                        }
                        // Characters 7–8 hold the status. "04" means the version was read.
                        if (data.Substring(7, 2) != "04")
                        {
                            // The reported code is the status minus 4, so "06" shows as 2 and "05"
                            // as 1.
                            retVal.Message = "Sd Kartta Donanımsal hata Tespit Edildi. Hata Kodu : " + (int.Parse(data.Substring(7, 2)) - 4);
                            retVal.IsSuccess = false;
                        }
                        else
                        {
                            retVal.IsSuccess = true;

                            // Takes 22 hex characters (11 bytes) from index 9 and converts them to
                            // text. It then removes "ver" and trims NUL and space characters at
                            // both ends.
                            data = LojikIslemler.Hex2Ascii(data.Substring(9, 22)).Replace("ver", "").Trim(new[] { '\0', ' ' });
                            Singleton.SdVersiyonDegistir(data);
                        }
                    }
                });
                if (!retVal.IsSuccess) return retVal;

                Singleton.SeriPort.Yaz(Komutlar.SpBaglantiKes);
                retVal.Message = "Versiyon Bilgisi Başarıyla Alındı";
                retVal.IsSuccess = true;

                return retVal;
            }
            catch (Exception ex)
            {
                // Sets the shared error flag so other code can tell that the version read failed
                // with an exception.
                Degiskenler.hata_geldi = "1";
                ErrorLogOlustur("Yardımcı Metotlar - SdVersiyonOku" + ex.Message);
                retVal.Message = ex.Message;
                retVal.IsSuccess = false;

                return retVal;
            }
        }

        /// <summary>
        /// This method has no await, so it runs to completion on the caller's thread. It stores the
        /// fetched record in Singleton and returns it, or returns null after logging on failure.
        /// </summary>
        public async Task<CIHAZ_SD_VERSIYON> VersiyonKontrol()
        {
            try
            {
                var result = _ssc.CihazVersiyonu(Singleton.SeriNo);
                Singleton.CihazSdVersiyonDegistir(result);
                return result;
            }
            catch (Exception err)
            {
                ErrorLogOlustur("Yardımcı Metotlar - VersiyonKontrol" + err.Message);
                return null;
            }
        }

        /// <summary>
        /// Registers the device when the service does not know its serial number. The new record
        /// uses the ID of the current card version with updates enabled. It then checks
        /// registration again and, if found, caches the record in Singleton.
        /// </summary>
        public async Task<bool> CihazKayıtlımı()
        {
            try
            {
                if (!_ssc.CihazKayitlimi(Singleton.SeriNo))
                {
                    var cihaz_sd_version = new CIHAZ_SD_VERSIYON
                    {
                        CIHAZ_ID = Singleton.SeriNo,
                        GUNCELLEME_AKTIF = true,
                        VERSIYON_ID = _ssc.VersiyonId(Singleton.SdVersiyon)
                    };
                    // Returns false only when adding the record fails. If the second registration
                    // check is false, the method still returns true without caching anything.
                    // Exceptions also give false, with no log entry.
                    if (!_ssc.CihazSdVersiyonEkle(cihaz_sd_version)) return false;
                }
                if (_ssc.CihazKayitlimi(Singleton.SeriNo))
                {
                    Singleton.CihazSdVersiyonDegistir(_ssc.CihazVersiyonu(Singleton.SeriNo));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the newest version for the simulator or device flag. In test mode it asks
        /// SonVersiyonNoCheck instead of SonVersiyon. The result is also stored through
        /// Singleton.VersiyonDegistir.
        /// </summary>
        public VERSIYON VersiyonPath(bool similator)
        {
            try
            {
                var s = Singleton.Testmi ? _ssc.SonVersiyonNoCheck(similator) : _ssc.SonVersiyon(similator);
                Singleton.VersiyonDegistir(s);
                return s;
            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - VersiyonPath" + hata.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the newest non-simulator version without storing it anywhere.
        /// </summary>
        public VERSIYON GetServer()
        {
            try
            {
                return _ssc.SonVersiyon(false);
            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - GetServer" + hata.Message);
                return null;
            }
        }

        /// <summary>
        /// The bool from CihazSdVersiyonEkle is ignored. The method returns true unless the call
        /// throws.
        /// </summary>
        public bool CihazVersiyonEkle()
        {
            try
            {
                _ssc.CihazSdVersiyonEkle(new CIHAZ_SD_VERSIYON
                {
                    CIHAZ_ID = Singleton.SeriNo,
                    GUNCELLEME_AKTIF = true,
                    VERSIYON_ID = Singleton.Versiyon.ID
                });
                return true;
            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - CihazVersiyonEkle" + hata.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the card version now on the device into the server's record. `step` records how
        /// far the work got, so the log line shows which part failed.
        /// </summary>
        public bool CihazSdVersiyonGuncelle()
        {
            var step = 0;
            try
            {
                var csv = _ssc.CihazVersiyonu(Singleton.SeriNo);

                if (csv != null)
                {
                    csv.VERSIYON_ID = _ssc.VersiyonId(Singleton.SdVersiyon);

                    // A negative ID means the service does not know the version string read from
                    // the card. In that case the local SdVersiyon is replaced with the version
                    // text from the server's record, and that record's own VERSIYON_ID is reused.
                    if (csv.VERSIYON_ID < 0)
                    {
                        step = 1;
                        Singleton.SdVersiyonDegistir(_ssc.CihazVersiyonu(Singleton.SeriNo).VERSIYON.VERSIYON1);
                        step = 3;
                        csv.VERSIYON_ID = _ssc.CihazVersiyonu(Singleton.SeriNo).VERSIYON_ID;
                        step = 4;
                        ErrorLogOlustur("Yardımcı Metotlar - CihazSdVersiyonGuncelle" + step + "\t" + csv.CIHAZ_ID + " - " + csv.VERSIYON_ID);
                    }

                    // A false result is logged with step 2, together with the device and version
                    // IDs, and is then returned.
                    var s = _ssc.CihazSVersiyonGuncelle(csv);
                    if (!s)
                    {
                        step = 2;
                        ErrorLogOlustur("Yardımcı Metotlar - CihazSdVersiyonGuncelle" + step + "\t" + csv.CIHAZ_ID + " - " + csv.VERSIYON_ID);
                    }
                    return s;
                }
                ErrorLogOlustur("Yardımcı Metotlar - CihazSdVersiyonGuncelle csv boş");
                return false;

            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - CihazSdVersiyonGuncelle" + step + "\t" + hata.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps every negative service result to -1, so a result of -5 becomes -1. Non-negative IDs
        /// are returned unchanged, and -1 is also returned when the call throws.
        /// </summary>
        public int VersiyonId(string versiyon)
        {
            try
            {
                var result = _ssc.VersiyonId(versiyon);
                if (result > -1)
                {
                    return result;
                }
                return -1;
            }
            catch (Exception hata)
            {
                ErrorLogOlustur("Yardımcı Metotlar - VersiyonId" + hata.Message);
                return -1;
            }
        }

        /// <summary>
        /// Handles a non-zero status from the device, based on the operation mode saved in
        /// settings. The code is parsed as hex, so "0A" becomes 10. It returns true in only four
        /// cases: KlasorOlustur with code 8, DosyaSil with code 4 or 5, and a DosyaOlustur code 8
        /// whose retry succeeds. Every other path returns false.
        /// </summary>
        private static async Task<bool> HataKoduGeldi(string hataKodu, string data)
        {
            var kod = byte.Parse(hataKodu, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            switch ((Mod)Settings.Default.ModDurum)
            {
                case Mod.DosyaOlustur:
                    switch (kod)
                    {
                        // In all four modes, code 3 leaves module mode and marks the process as
                        // cancelled.
                        case 3:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            Singleton.IptalEdildiDegistir(true);
                            break;
                        case 5:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            break;
                        case 6:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            break;
                        case 8:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            // Takes the hex file name from index 9 up to the last 4 characters of
                            // the original frame, so a 33-character frame gives 20 hex characters,
                            // which is 10 characters of name. A delete command is sent for that
                            // file.
                            Singleton.SeriPort.Yaz(Komutlar.DosyaSil(LojikIslemler.Hex2Ascii(data.Substring(9, data.Length - 13))));
                            var cevap = Singleton.SeriPort.Oku().Substring(9, 2);
                            // If the delete answers 05, 04 or 00, the original frame is sent
                            // again. The method counts as recovered only when that retry answers
                            // 00.
                            if (cevap == "05" || cevap == "04" || cevap == "00")
                            {
                                Singleton.SeriPort.Yaz(data);
                                if (Singleton.SeriPort.Oku().Substring(9, 2) == "00")
                                {
                                    return true;
                                }
                            }
                            break;
                        case 10:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            break;
                        case 1:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            break;
                    }
                    break;
                case Mod.KlasorOlustur:
                    switch (kod)
                    {
                        case 3:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            Singleton.IptalEdildiDegistir(true);
                            break;
                        case 6:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            // Code 6 sets the shared Error06 flag so the calling process can
                            // react. In KlasorOlustur, PaketYukle and DosyaSil this flag is the
                            // only action taken.
                            Singleton.Error06DurumDegistir(true);
                            break;
                        case 8:
                            return true;
                        case 10:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            break;
                    }
                    break;
                case Mod.PaketYukle:
                    switch (kod)
                    {
                        case 3:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            Singleton.IptalEdildiDegistir(true);
                            break;
                        case 6:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            Singleton.Error06DurumDegistir(true);
                            break;
                        case 10:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            break;
                    }
                    break;
                case Mod.DosyaSil:
                    switch (kod)
                    {
                        case 3:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            await ModulCik();
                            Singleton.IptalEdildiDegistir(true);
                            break;
                        case 4:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            return true;
                        case 5:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            return true;
                        case 6:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            Singleton.Error06DurumDegistir(true);
                            break;
                        case 10:
                            ErrorLogOlustur("Yardımcı Metotlar - HataKoduGeldi - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Hata Kodu : " + hataKodu + " - Data :" + data);
                            break;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Sends one command frame and reads one reply. The status is in characters 9–10: "00"
        /// returns true, the no-answer value returns false, and any other code goes to
        /// HataKoduGeldi.
        /// </summary>
        public static bool SdIslem([NotNull] string data)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                Singleton.SeriPort.Yaz(data);

                var cevap = Singleton.SeriPort.Oku();
                if (cevap.Substring(9, 2) != SeriPort.CevapYok)
                {
                    if (cevap.Substring(9, 2) == "00") return true;
                    // Result blocks this thread until the error handler finishes, including any
                    // ModulCik delay it triggers.
                    return HataKoduGeldi(cevap.Substring(9, 2), data).Result;
                }
                return false;

            }
            catch (Exception error)
            {
                // The log line includes the active mode and the frame that was sent, so a failure
                // can be traced to the exact command.
                ErrorLogOlustur("Yardımcı Metotlar - SdIslem - Mode : " + ((Mod)Settings.Default.ModDurum).ToString("G") + " - Data :" + data + " Hata Mesajı : " + error.Message);
                return false;
            }
        }
        /// <summary>
        /// Formats the card and returns 0 on success and 1 on a non-zero status or an exception. It
        /// returns 2 when no final reply arrives within 50 seconds.
        /// </summary>
        public static async Task<int> SdFormat()
        {
            return await Task<int>.Factory.StartNew(() =>
            {
                try
                {
                    Singleton.SeriPort.Yaz(Komutlar.SdKartFormat);
                    var mesaj = "";
                    Stopwatch s = Stopwatch.StartNew();

                    // Keeps reading while the reply is empty or contains "Zed", and stops at the
                    // first other reply. The 50-second check runs after each read, so one slow
                    // read can push past the limit before 2 is returned.
                    while (mesaj.IndexOf("Zed", StringComparison.Ordinal) > -1 || mesaj == "")
                    {
                        mesaj = Singleton.SeriPort.Oku();
                        if (s.ElapsedMilliseconds > 50 * 1000)
                        {
                            return 2;
                        }
                    }
                    // The disconnect command is sent before the status is checked, so the link is
                    // released in both the 0 and 1 cases.
                    Singleton.SeriPort.Yaz(Komutlar.SpBaglantiKes);
                    return mesaj.Substring(9, 2) == "00" ? 0 : 1;
                }
                catch (Exception hata)
                {
                    ErrorLogOlustur("Yardımcı Metotlar - SdFormat" + hata.Message);
                    return 1;
                }
            });
        }

        /// <summary>
        /// Returns a task that completes once, Interval milliseconds after Start, because AutoReset
        /// is false. Completion happens on the timer's thread-pool callback, so code after an await
        /// may continue on that thread.
        /// </summary>
        public static Task Delay(double milliseconds)
        {
            var tcs = new TaskCompletionSource<bool>();
            var timer = new Timer();
            timer.Elapsed += delegate { tcs.TrySetResult(true); };
            timer.Interval = milliseconds;
            timer.AutoReset = false;
            timer.Start();
            return tcs.Task;
        }
        /// <summary>
        /// Prefixes the message with the local time and a tab, then hands the single line to
        /// DosyaIslemleri.LogKaydet.
        /// </summary>
        public static void ErrorLogOlustur(string error)
        {
            var satir = new StringBuilder().Append(DateTime.Now + "\t: ").Append(error).ToString();
            DosyaIslemleri.LogKaydet(new[] { satir });
        }

        public static bool SoftwareVersiyonKontrol()
        {
            // True when the running assembly's file carries a file version resource.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion != null;
        }
        /// <summary>
        /// Shared by every instance method, so calls on one YardimciMetotlar object all use the
        /// same client.
        /// </summary>
        private readonly SdServiceClient _ssc = new SdServiceClient();
    }
}
