/*
 * Prepares a removable drive by backing up its log folders into the temp directory, formatting it
 * as FAT32 with the system format tool, writing the contents of a RAR archive onto it and copying
 * the saved logs back. The download button runs these steps in order. BackupLogs runs first, and
 * DriveFormat then starts in the background. The archive comes from a file the user picks, from a
 * cached copy whose version.txt matches the current version, or from a download run by the
 * BackgroundWorker. Unrar extracts it and then calls ReloadLogs. Settings.Default carries the
 * backup folder to restore, the last device serial and whether the restore finished, so an
 * unfinished restore can be offered on the next start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UnRar;
using UnRar.Archive;
using UnRar.Common;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls;
using MelveTra._00.Class;
using MelveTra._00.Properties;
using Path = System.IO.Path;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using MelveTra._00.WrapperClasses;
using Timer = System.Timers.Timer;

namespace MelveTra._00
{
    public partial class SdFormater
    {
        /// <summary>
        /// Controls stay disabled until Window_ContentRendered finishes loading. The help page is
        /// modal, so the constructor does not return until it is closed, and only then is the
        /// manual marked as seen.
        /// </summary>
        public SdFormater()
        {
            InitializeComponent();
            var p = new PageGoster();
            this.Dispatcher.Invoke(() =>
            {
                //Kontroller
                Wait_br.Visibility = Visibility.Visible;
                DownloadBt.IsEnabled = false;
                SelectDriveCb.IsEnabled = false;
                PreviousBt.IsEnabled = false;

            });
            p.ShowDialog();
            Singleton.UserManuelGorunduDegistir(true);
        }
        //CTS
        readonly CancellationTokenSource _ts = new CancellationTokenSource();
        //Değişkenler
        private DriveInfo _surucu;
        /// <summary>
        /// Created in Load and run by the download button. Its DoWork handler fills _df.
        /// </summary>
        private BackgroundWorker _bgw;
        /// <summary>
        /// Created inside _bgw_DoWork, so _bgw_RunWorkerCompleted and the download handler can read
        /// isCancelled only after the worker has run.
        /// </summary>
        private DownloadFile _df;
        /// <summary>
        /// Started before the archive is obtained so formatting overlaps with the download. It is
        /// awaited or waited on before any extraction, so no files are written to a drive that is
        /// still being formatted.
        /// </summary>
        private Task _format;
        private readonly YardimciMetotlar _ym = new YardimciMetotlar();

        //Taşıyıcı
        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is not pressed. The message is shown
                // instead of letting the exception escape the handler.
                DragMove();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        // Durum Mesajı
        private void DurumGoster(string log, Color color)
        {
            // Invoke marshals the update to the UI thread, so worker threads can call this method.
            // It blocks the caller until the label has been updated.
            this.Dispatcher.Invoke(() =>
            {
                StatusLbl.Foreground = new SolidColorBrush(color);
                StatusLbl.Text = log;
            });
        }
        //Güncelleme Çalıştırma işlemleri
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            // FormatSecim is cleared on every start, so BackupLogs records its own new backup
            // folder unless the user picks an old one in the Previous panel during this session.
            this.Dispatcher.Invoke(() =>
            {
                //Kontroller
                Wait_br.Visibility = Visibility.Visible;
                DownloadBt.IsEnabled = false;
                SelectDriveCb.IsEnabled = false;
                PreviousBt.IsEnabled = false;
            });
            Settings.Default.FormatSecim = false;
            Settings.Default.Save();
            // The await resumes on the UI thread, which lets the combo box be filled directly.
            // Only removable drives that report ready are listed.
            await Load();
            SelectDriveCb.ItemsSource = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady).ToList();
            SelectDriveCb.SelectedIndex = 0;
            this.Dispatcher.Invoke(() =>
            {
                //Kontroller
                Wait_br.Visibility = Visibility.Hidden;
                DownloadBt.IsEnabled = true;
                SelectDriveCb.IsEnabled = true;
                PreviousBt.IsEnabled = true;
            });
        }
        /// <summary>
        /// Builds and wires the BackgroundWorker, then checks whether the last run left logs
        /// unrestored. That is the case when FormatTamamlandi is false and a last device serial is
        /// stored, and the user is then asked whether to load them now.
        /// </summary>
        private Task Load()
        {
            var ct = _ts.Token;
            
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    _bgw = new BackgroundWorker()
                    {
                        WorkerReportsProgress = true,
                        WorkerSupportsCancellation = true
                    };
                    _bgw.DoWork += _bgw_DoWork;
                    _bgw.ProgressChanged += _bgw_ProgressChanged;
                    _bgw.RunWorkerCompleted += _bgw_RunWorkerCompleted;
                    Singleton.VersiyonDegistir(_ym.VersiyonPath(false));
                    // FormatTamamlandi is set to true only by a successful ReloadLogs, so no
                    // question is needed in that case.
                    if(Settings.Default.FormatTamamlandi)
                        return;
                    if (string.IsNullOrEmpty(Settings.Default.FormatSonCihaz))
                        return;
                    var d = MessageBox.Show("İşlem Yaptığınız " + Settings.Default.FormatSonCihaz + " Seri Numarasalı Cihazın Log Dosyaları Yüklenmedi. Şimdi Yüklemek istermisiniz?",
                        "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (d == MessageBoxResult.Yes)
                    {
                        Settings.Default.FormatBackup = true;
                        Settings.Default.FormatYuklenecek = "";
                    }
                }
                catch (Exception e)
                {
                    // Cancelling the shared source here also cancels every later task that starts
                    // with its token.
                    _ts.Cancel();
                    MessageBox.Show(e.Message);
                }
            }, ct);
        }
        // İndirme Durumu
        private void _bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // ListCanceled is also read by the _bgw_DoWork loop as a stop signal.
            if (_df.isCancelled)
            {
                Singleton.ListCanceledDegistir(true);
                DurumGoster("Process Not Completed. Please Check Your Internet Connection", Colors.Red);
                return;
            }
            P1.Value = 0;
            DurumGoster("",Colors.White);
        }
        private void _bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the text built in _bgw_DoWork: the Indirilen resource followed by
            // downloaded and total sizes.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                P1.Value = e.ProgressPercentage;
                DurumGoster(e.UserState.ToString(),Colors.White);
            }));
        }
        /// <summary>
        /// Polls the download about once per second and reports progress whenever DownloadedSize
        /// changes. A poll with no change takes the stall branch, which sleeps one extra second.
        /// For example, with no progress each pass lasts about 2 s, so time reaches 30 after about
        /// 60 s, and the next pass logs the error and cancels both the worker and the download. The
        /// following pass sees CancellationPending and leaves the loop. time is reset only when
        /// that limit is hit, so stalled passes add up over the whole download.
        /// </summary>
        private void _bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            var time = 0;
            long oldLength = 0;
            // The same cache path is set again by the download button and by Yukle. LocalRarVarmi
            // and Unrar read the archive from it.
            Singleton.LocalPathDegistir(Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" +
                                        "FormatSd.rar");

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                P1.Visibility = Visibility.Visible;
                P1Lbl.Visibility = Visibility.Visible;
            }));
            _df = new DownloadFile(Settings.Default.Turkey
                ? "http://203.0.113.10:8083/Service/Files/sd.rar"
                : "http://203.0.113.10:8083/Service/Files/sd.rar", Singleton.LocalPath);
            // Save starts the transfer, and the loop below relies only on the isCompleted flag to
            // finish.
            _df.Save();
            while (!_df.isCompleted)
            {
                if (_bgw.CancellationPending || Singleton.ListCanceled)
                {
                    e.Cancel = true;
                    break;
                }
                if (_df.DownloadedSize == oldLength)
                {
                    if (time != 30)
                    {
                        time++;
                        Thread.Sleep(1 * 1000);
                    }
                    else
                    {
                        YardimciMetotlar.ErrorLogOlustur("MainWindow - bgw_DoWork - Mode : " + Islem.Canceled.ToString("G") + "\t : Internet bağlantısı kesildi.");
                        time = 0;
                        _bgw.CancelAsync();
                        _df.Cancel();
                    }
                }
                else
                {
                    _bgw.ReportProgress(_df.ProgressPercentage,
                        FindResource("Indirilen") + " " + _df.DownloadedSize + " / " + 
                        _df.TotalSize);
                    // oldLength moves only when progress is seen, which is what the stall check
                    // compares against.
                    oldLength = _df.DownloadedSize;
                }

                Thread.Sleep(1 * 1000);
            }
        }
        //Unrar
        private Task Unrar()
        {
            var ct = _ts.Token;

            return Task.Factory.StartNew(() =>
            {
                DurumGoster("Unrar Downloaded Archive Files", Colors.White);
                var rar = RarArchive.Open(Singleton.LocalPath, RarOptions.GiveDirectoryEntries);

                var dosyaSayisi = rar.Entries.Count;
                var indexNo = 0;
                
                foreach (var entry in rar.Entries)
                {
                    indexNo++;

                    try
                    {
                        var dosyaAdi = Path.GetFileName(entry.FilePath);
                        // The folder part is what remains of FilePath once the file name text is
                        // removed.
                        var textToLeft = entry.FilePath.Replace(dosyaAdi, "");

                        var path = _surucu.Name + textToLeft;
                        // Entries whose full path resolves outside the drive root, such as ones
                        // with parent-folder segments, are skipped instead of written.
                        if (!KlasorIcinde(_surucu.Name, path + dosyaAdi))
                        {
                            continue;
                        }
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            DurumGoster(entry.FilePath, Colors.White);
                            // An empty archive never enters the loop, so the division never sees a
                            // zero count.
                            P1.Value = (indexNo * 100) / dosyaSayisi;
                        }));

                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(path + dosyaAdi);
                        }
                        else
                        {
                            entry.WriteToFile(path + dosyaAdi, ExtractOptions.Overwrite | ExtractOptions.ExtractFullPath);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {

                            DurumGoster(e.Message, Colors.Red);
                            //Kontroller
                            DownloadBt.IsEnabled = true;
                            SelectDriveCb.IsEnabled = true;
                            PreviousBt.IsEnabled = true;
                            Wait_br.Visibility = Visibility.Collapsed;
                        }));
                        // The archive is disposed before returning so its file is not left open.
                        rar.Dispose();
                        return;
                    }
                }
                rar.Dispose();

                if (ReloadLogs())
                {
                    MessageBox.Show("İşlem Başarılı", "MELSAREL", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    P1.Value = 0;
                    DurumGoster("", Colors.White);
                    DurumGoster("İşlem Başarılı", Colors.White);
                    DownloadBt.IsEnabled = true;
                    SelectDriveCb.IsEnabled = true;
                    PreviousBt.IsEnabled = true;
                    Wait_br.Visibility = Visibility.Collapsed;
                }));
            }, ct);
        }
        /// <summary>
        /// Both paths are normalized with GetFullPath before comparing, which resolves relative
        /// segments. A separator is appended to the root so that a root such as C:\data does not
        /// match C:\database. The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool KlasorIcinde(string kok, string hedef)
        {
            var kokTam = Path.GetFullPath(kok);
            if (!kokTam.EndsWith(Path.DirectorySeparatorChar.ToString()))
                kokTam += Path.DirectorySeparatorChar;
            var hedefTam = Path.GetFullPath(hedef);
            return hedefTam.StartsWith(kokTam, StringComparison.OrdinalIgnoreCase);
        }
        //Değiştiriyor güncelliyor
        private void SelectDriveCb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Refreshed on every hover so drives inserted after the window opened appear in the
            // list.
            SelectDriveCb.ItemsSource = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady).ToList();
        }
        private void SelectDriveCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the list is replaced without a selection. Reading _surucu
            // then throws, and the catch shows Drive Not Ready, while DriveTypeValLbl keeps its
            // previous text.
            _surucu = (DriveInfo)SelectDriveCb.SelectedItem;

            try
            {
                VolumeValLbl.Text = string.IsNullOrEmpty(_surucu.VolumeLabel) ? "No Name" : _surucu.VolumeLabel;
                DriveFormatValLbl.Text = _surucu.DriveFormat;
                // TotalSize is shown as a raw byte count.
                TotalSizeValLbl.Text = _surucu.TotalSize.ToString();
                DriveTypeValLbl.Text = DriveTypeFind(_surucu.DriveType);
            }
            catch (Exception)
            {
                VolumeValLbl.Text = "Drive Not Ready";
                DriveFormatValLbl.Text = "Drive Not Ready";
                TotalSizeValLbl.Text = "Drive Not Ready";
            }
        }
        /// <summary>
        /// Maps each DriveType value to a display label. Values outside the enum give an empty
        /// string.
        /// </summary>
        private static string DriveTypeFind(DriveType type)
        {
            switch (type)
            {
                case DriveType.CDRom:
                    return "CD Rom";
                case DriveType.Fixed:
                    return "Fixed";
                case DriveType.Network:
                    return "Network";
                case DriveType.NoRootDirectory:
                    return "No Root Directory";
                case DriveType.Ram:
                    return "Ram";
                case DriveType.Removable:
                    return "Removable";
                case DriveType.Unknown:
                    return "Unknown";
                default:
                    return "";
            }
        }
        //Değiştiriyor güncelliyor son
        //Otomatik
        private async void download_bt_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                //Kontroller
                Wait_br.Visibility = Visibility.Visible;
                DownloadBt.IsEnabled = false;
                SelectDriveCb.IsEnabled = false;
                PreviousBt.IsEnabled = false;
            });
            // With no drive selected, the controls disabled above are re-enabled before returning.
            if (_surucu == null)
            {
                DurumGoster("Select Drive First", Colors.Red);
                Wait_br.Visibility = Visibility.Collapsed;
                DownloadBt.IsEnabled = true;
                SelectDriveCb.IsEnabled = true;
                PreviousBt.IsEnabled = true;
                return;
            }

            await BackupLogs();

            // StartNew starts the format at once, so it runs while the archive is being prepared
            // or downloaded.
            _format = DriveFormat();
            if (Singleton.DosyaVar)
            {
                await Yukle();
                return;
            }
            Singleton.LocalPathDegistir(Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormatSd.rar");

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    P1.Visibility = Visibility.Visible;
                    P1Lbl.Visibility = Visibility.Visible;
                }));
            if (LocalRarVarmi())
            {
                // Wait blocks the UI thread until formatting ends. Progress updates queued with
                // BeginInvoke run after that.
                _format.Wait();
                
                DurumGoster("Files already exist",Colors.White);
                // Unrar is not awaited here. It re-enables the controls itself when it finishes or
                // fails.
                Unrar();
                return;
            }
            // _df is created inside the worker's DoWork, so it is read only after this await.
            await DownloadFile.RunWorkerTaskAsync(_bgw);
            if (_df.isCancelled)
                return;
            DurumGoster(this.FindResource("Downloadedunrar").ToString(), Colors.Red);
            Singleton.RarPathDegistir(Singleton.TmpYol + "\\sd.rar");
            await _format;
            await Task.Factory.StartNew(Unrar);

            DurumGoster(FindResource("UnrarBasarili").ToString(), Colors.Red);
        }
        /// <summary>
        /// Copies every file under the backup folder in FormatYuklenecek to the same relative place
        /// on the drive by swapping the folder prefix for the drive root; for example,
        /// &lt;backup&gt;\Logs\a.log lands under the root as Logs\a.log. On success it marks the
        /// restore complete so Load asks nothing on the next start. On failure it renames any plain
        /// FormaterBackup folder with the current time and serial, records the serial and returns
        /// false.
        /// </summary>
        private bool ReloadLogs()
        {
            try
            {
                DurumGoster("Backing up log files", Colors.White);
                foreach (var orijinalDosya in Directory.GetFiles(Settings.Default.FormatYuklenecek, "*",
                    SearchOption.AllDirectories))
                {
                    var yeniDosya = orijinalDosya.Replace(Settings.Default.FormatYuklenecek, _surucu.Name);
                    // The directory part runs up to and including the last backslash, and it is
                    // created if missing so File.Copy has a target folder.
                    var directory = yeniDosya.Substring(0, yeniDosya.LastIndexOf("\\") + 1);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    File.Copy(orijinalDosya, yeniDosya, true);
                }
                Settings.Default.FormatBackup = false;
                Settings.Default.FormatTamamlandi = true;
                Settings.Default.FormatSonCihaz = Singleton.SeriNo;
                Settings.Default.Save();
                return true;
            }
            catch (Exception)
            {
                if (!Directory.Exists(Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormaterBackup"))
                    return false;
                var path = Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormaterBackup" + DateTime.Now.ToString().Replace(':', '_')
                    .Replace('.', '_') + Singleton.SeriNo;
                Directory.Move(Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormaterBackup",path);
                Settings.Default.FormatSonCihaz = Singleton.SeriNo;
                Settings.Default.Save();
                return false;
            }
        }
        /// <summary>
        /// Collects the top-level files of every folder named LOG_dosyalari, Logs or Backups
        /// anywhere on the drive. It copies them into a temp folder named FormaterBackup plus a
        /// timestamp, keeping their relative paths. The device serial is read from
        /// Anakart\LOG_dosyalari\info.log, and the folder is renamed with the serial appended. The
        /// folder path is saved as the one to restore unless the user already chose an old backup.
        /// </summary>
        private Task BackupLogs()
        {
            var ct = _ts.Token;
            return Task.Factory.StartNew(() =>
            {
                if (_surucu == null)
                {
                    DurumGoster("Select driver first", Colors.Red);
                    return;
                }
                DurumGoster("Backing up log files", Colors.White);
                var paths = new List<string>
                {
                    "LOG_dosyalari",
                    "Logs",
                    "Backups"
                };

                var backUpFiles = new List<string>();
                foreach (var klasorAdi in paths)
                {
                    var directories = new List<string>();
                    try
                    {
                        // A search that throws, for example on an unreadable folder, skips that
                        // folder name entirely.
                        directories.AddRange(Directory.GetDirectories(_surucu.Name, klasorAdi, SearchOption.AllDirectories));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    foreach (var klasor in directories)
                    {
                        try
                        {
                            // Only files directly inside each matched folder are taken. Subfolders
                            // are copied only if their own name matches.
                            backUpFiles.AddRange(Directory.GetFiles(klasor, "*", SearchOption.TopDirectoryOnly));
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                // This pattern is 19 characters and must match the one Previous_bt_Click parses.
                var tarih = DateTime.Now.ToString("dd_MM_yyyy HH_mm_ss");
                var tempPath = Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormaterBackup" + tarih;
                Directory.CreateDirectory(tempPath);
                
                // Cleared before copying, so an interrupted run is offered for restore on the next
                // start.
                Settings.Default.FormatTamamlandi = false;
                Settings.Default.Save();
                foreach (string backUpFile in backUpFiles.Distinct())
                {

                    // Replaces the drive root with the temp folder; for example, E:\Logs\a.log
                    // becomes <tempPath>\Logs\a.log.
                    var hedefDosya = backUpFile.Replace(_surucu.Name,tempPath + "\\");
                    Directory.CreateDirectory(hedefDosya.Substring(0, hedefDosya.LastIndexOf("\\", StringComparison.Ordinal)));
                    File.Copy(backUpFile, hedefDosya, true);
                }
                
                if (File.Exists( tempPath + "\\Anakart\\LOG_dosyalari\\info.log"))
                {
                    Singleton.SeriNoDegistir(DosyaIslemleri.ByteOku(tempPath + "\\Anakart\\LOG_dosyalari\\info.log"));
                    Settings.Default.FormatSonCihaz = Singleton.SeriNo;
                    Settings.Default.Save();
                }
                else
                {
                    Singleton.SeriNoDegistir("");
                }
                // With an empty serial the folder keeps its timestamp-only name. Previous_bt_Click
                // lists only names longer than 33 characters, so such a folder is not listed
                // there.
                if(Singleton.SeriNo != "")
                    Directory.Move(tempPath, tempPath + Singleton.SeriNo);

                // FormatSecim is set by OldSelectBt_Click, and the backup folder chosen there is
                // kept.
                if (Settings.Default.FormatSecim)
                    return;
                Settings.Default.FormatYuklenecek = tempPath + Singleton.SeriNo;
                Settings.Default.Save();
            }, ct);
        }
        /// <summary>
        /// Runs format.com as a quick FAT32 format with the given volume label and 32K clusters.
        /// Remove(2) turns a root such as E:\ into E:. A newline is written to standard input to
        /// answer the tool's confirmation prompt. WaitForExit holds the worker thread until the
        /// tool exits.
        /// </summary>
        private Task DriveFormat()
        {
            var ct = _ts.Token;
            return Task.Factory.StartNew(()=>
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    Wait_br.Visibility = Visibility.Visible;
                    DurumGoster("Drive Formating", Colors.White);
                }));
                var format = System.Diagnostics.Process.Start(new ProcessStartInfo()
                {
                    FileName = "format.com",
                    Arguments = "/fs:FAT32 /v:Zed-FULL /a:32K /q " + _surucu.Name.Remove(2),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true
                });
                format.StandardInput.Write("\r\n");
                format.WaitForExit();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    DurumGoster("Drive Formated", Colors.White);
                }));
            }, ct);
        }
        /// <summary>
        /// Replaces the cached archive with a file the user picks, then waits for the format and
        /// extracts it. The old cache file is deleted first because File.Copy here does not
        /// overwrite.
        /// </summary>
        private async Task Yukle()
        {
            Singleton.LocalPathDegistir(Environment.GetEnvironmentVariable("TEMP") + "\\sdFormaterTemp\\" + "FormatSd.rar");
            
            if (File.Exists(Singleton.LocalPath))
            {
                File.Delete(Singleton.LocalPath);
            }

            var openFileDialog = new OpenFileDialog();
            var result = openFileDialog.ShowDialog();
            if (result != true)
            {
                MessageBox.Show("İşlem Kullanıcı Tarafından İptal Edildi");
                // Cancelling the dialog cancels the shared token. The format already started keeps
                // running.
                _ts.Cancel();
                return;
            }
            File.Copy(openFileDialog.FileName,Singleton.LocalPath);
            await _format;
            await Unrar();
        }
        /// <summary>
        /// Reports whether the cached archive has a version.txt whose first line, from its fifth
        /// character on, equals Singleton.Versiyon.VERSIYON1. The file is extracted next to the
        /// archive, read and then deleted. The cached archive is deleted when the versions differ
        /// or version.txt is missing. Any exception, such as a missing or unreadable archive, gives
        /// false.
        /// </summary>
        private static bool LocalRarVarmi()
        {
            try
            {
                var rar = RarArchive.Open(Singleton.LocalPath);
                var dosyaAdi = "version.txt";
                if (rar.Entries.Any(x => x.FilePath == "version.txt"))
                {
                    var entryCoz = rar.Entries.FirstOrDefault(x => x.FilePath == "version.txt");
                    var dosyaPathi = Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + dosyaAdi;
                    entryCoz.WriteToFile(dosyaPathi, ExtractOptions.Overwrite | ExtractOptions.ExtractFullPath);
                    rar.Dispose();
                    var donus = File.ReadLines(Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + "\\" + dosyaAdi).First().Substring(4) == Singleton.Versiyon.VERSIYON1;
                    if(File.Exists(Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + "\\" + dosyaAdi))
                        File.Delete(Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + "\\" + dosyaAdi);
                    if(!donus)
                        LocalRarSil();
                    return donus;
                }
                else
                {
                    rar.Dispose();
                    if (File.Exists(Singleton.LocalPath))
                    {
                        LocalRarSil();
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                if (File.Exists(Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + "\\version.txt"))
                    File.Delete(Singleton.LocalPath.Replace(Path.GetFileName(Singleton.LocalPath), "") + "\\version.txt");
                return false;
            }
        }
        private static void LocalRarSil()
        {
            if (!File.Exists(Singleton.LocalPath))
                return;
            GC.Collect();
            File.Delete(Singleton.LocalPath);
        }
        private void Kapat_bt_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Disposing the source after cancelling means any later read of _ts.Token throws
        /// ObjectDisposedException. Closing this window opens a new MainWindow.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _ts.Cancel();
            _ts.Dispose();
            new MainWindow().Show();
        }
        private void Minimize_bt_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// Shows the same help page the constructor shows at startup.
        /// </summary>
        private void Help_bt_Click(object sender, RoutedEventArgs e)
        {
            var p = new PageGoster();
            p.ShowDialog();
        }

        //Eski Toplam Değişkenler
        private void Previous_bt_Click(object sender, RoutedEventArgs e)
        {
            var eskisi = (Storyboard)FindResource("OldGel");
            BeginStoryboard(eskisi);
            try
            {
                var tempPath = Environment.GetEnvironmentVariable("TEMP") + "\\" + "sdFormaterTemp\\";
                var folders = Directory.GetDirectories(tempPath, "*", SearchOption.TopDirectoryOnly);

                var aktif = new List<BackListModel>();
                foreach (var folder in folders)
                {
                    var dosyaAd = folder.Substring(folder.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                    var tarih = dosyaAd.Substring(14, 19);
                    try
                    {
                        
                        var t = DateTime.ParseExact(tarih, "dd_MM_yyyy HH_mm_ss", System.Globalization.CultureInfo.InvariantCulture);
                        if(dosyaAd.Length > 33)
                            aktif.Add(new BackListModel()
                            {
                                SeriNo = dosyaAd.Substring(33),
                                Tarih = t
                            });
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message);
                    }
                }
                OldListLw.ItemsSource = aktif.OrderByDescending(x=>x.Tarih).Distinct();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Plays the OldGit storyboard that closes the panel opened by OldGel.
        /// </summary>
        private void OldSelectCancelBt_Click(object sender, RoutedEventArgs e)
        {
            var eskisi = (Storyboard)FindResource("OldGit");
            BeginStoryboard(eskisi);
        }
        /// <summary>
        /// Selecting a backup rebuilds its folder path from the date and serial in the same format
        /// BackupLogs uses. With no selection the user can still continue. FormatSecim is then set
        /// in either case, so BackupLogs leaves FormatYuklenecek as it is.
        /// </summary>
        private void OldSelectBt_Click(object sender, RoutedEventArgs e)
        {
            if (OldListLw.SelectedItem == null && MessageBox.Show("Yüklenecek Logları Seçmediniz. Devam etmek istiyormusunuz?", "MELSAREL",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.No)
                return;
            
            var d = (BackListModel) OldListLw.SelectedItem;
            Settings.Default.FormatTamamlandi = false;
            if (d != null)
            {
                Settings.Default.FormatSonCihaz = d.SeriNo;
                Settings.Default.FormatYuklenecek =
                    Environment.GetEnvironmentVariable("TEMP") + "\\" + "sdFormaterTemp\\" + "FormaterBackup" +
                    d.Tarih.ToString("dd_MM_yyyy HH_mm_ss") + d.SeriNo;
            }
            Settings.Default.FormatSecim = true;
            Settings.Default.Save();
            var eskisi = (Storyboard)FindResource("OldGit");
            BeginStoryboard(eskisi);
        }
        
    }
}
