/*
 * Drives an SD card update on a serial-connected device from a WPF window. The start handler
 * checks the serial number, reads the card's version and checks the internet service. Basla then
 * downloads the archive through a BackgroundWorker, or takes a local one, extracts it to the temp
 * folder and builds the delete, folder and upload lists in Singleton. A mode loop then deletes
 * files, creates folders and uploads files packet by packet, and writes version.txt. The step is
 * kept in Properties.Settings (ModDurum, DevamDosyaNo) and the packet in Singleton.PaketNo, so
 * each step resumes at the index it stopped at. Worker tasks report back through the Dispatcher
 * and the _dosya.../_klasor... result flags; typed keywords trigger hidden maintenance actions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UnRar.Archive;
using UnRar.Common;
using DataFormats = System.Windows.DataFormats;

namespace MelveTra._00
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow
	{
		#region Properties

		/// <summary>
		/// Win32 call used once in the constructor; the three flags below are OR-ed so Windows
		/// keeps the system and display awake while the update runs.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern uint SetThreadExecutionState(uint esFlags);

		/// <summary>
		/// ES_CONTINUOUS makes the requested state stay in force until it is changed, rather than
		/// only resetting the idle timer once.
		/// </summary>
		private const uint EsContinuous = 0x80000000;
		private const uint EsSystemRequired = 0x00000001;
		private const uint EsDisplayRequired = 0x00000002;
		/// <summary>
		/// Reset and restarted on every serial DataReceived event, so ElapsedMilliseconds measures
		/// the time since the device last sent data; SeriNoKontrol waits on it.
		/// </summary>
		private readonly Stopwatch _sw = Stopwatch.StartNew();
		/// <summary>
		/// Runs bgw_DoWork for the archive download; it is created in Window_Loaded, so Basla must
		/// not run before the window has loaded.
		/// </summary>
		private BackgroundWorker _bgw;
		/// <summary>
		/// Created inside bgw_DoWork; it stays null until the first download starts, which is why
		/// the click handler checks it for null before reading isCancelled.
		/// </summary>
		private DownloadFile _df;
		/// <summary>
		/// Controls both loops of the start handler: DeviceNotFind ends the retry loop, and the
		/// mode loop runs only while this is Working.
		/// </summary>
		private Islem _isl = Islem.Working;
		private readonly InternetConnectionControl _ic = new InternetConnectionControl();

		/// <summary>
		/// Collects every typed character until one of the keywords in AnahtarKelimeKontrol
		/// matches; it is cleared only after a match.
		/// </summary>
		private readonly StringBuilder _keyPress = new StringBuilder();
		private readonly YardimciMetotlar _ym = new YardimciMetotlar();

		/// <summary>
		/// Written by the worker tasks of DosyaSil, KlasorOlustur and DosyaYukle and read by the
		/// start handler after each await; each method sets its flag false before starting, so a
		/// task that returns early leaves it false.
		/// </summary>
		private bool _dosyaSilBasarili;
		private bool _klasorOlusturBasarili;
		private bool _dosyaYukleBasarili;
		/// <summary>
		/// Step marker appended to error message -005, so the message shows how far
		/// Window_ContentRendered got before it threw.
		/// </summary>
		private string _adim = "";
		#endregion

		#region Window

		public MainWindow()
		{
			// The flags stay in effect for this UI thread for the life of the window.
			SetThreadExecutionState(
				EsContinuous |
				EsSystemRequired |
				EsDisplayRequired
			);
			try
			{
				// The first argument is split on commas as port,language[,simulator][,regional
				// flag]; for example "COM3,tr-TR,true,false" gives PortName COM3, Dil tr-TR,
				// Similator true and Turkey false. With fewer than two fields the index throws,
				// and the catch shows error -007 and closes the window.
				if (App._args != null)
				{
					var argumanlar = App._args[0].Split(',');
					Properties.Settings.Default.PortName = argumanlar[0];
					Properties.Settings.Default.Dil = argumanlar[1];
					// The optional fields count as true only for the exact lowercase text "true";
					// any other text stores false.
					if (argumanlar.Length > 2)
						Properties.Settings.Default.Similator = argumanlar[2] == "true";
					if (argumanlar.Length > 3)
						Properties.Settings.Default.Turkey = argumanlar[3] == "true";
					Properties.Settings.Default.Save();
				}
				else
				{
					// Without arguments the saved port and language are kept, and only these two
					// flags are reset.
					Properties.Settings.Default.Similator = false;
					Properties.Settings.Default.Turkey = true;
				}

				InitializeComponent();
			}
			catch (Exception)
			{
				// The Turkish or English text is chosen from the saved language, because the
				// string dictionaries may not be loaded yet at this point.
				if (Properties.Settings.Default.Dil == "tr-TR")
					MessageBox.Show(
						@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-007");
				else
					MessageBox.Show(
						@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-007");
				Close();
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			#region SeriPort Ayarları

			try
			{
				// The culture is set before the dictionary is merged, so date and number formats
				// in the log (for example ToLongTimeString) follow the chosen language.
				var c = new System.Globalization.CultureInfo(Properties.Settings.Default.Dil);
				System.Threading.Thread.CurrentThread.CurrentCulture = c;
				DilDosyasıSec();
				Title = Properties.Settings.Default.Dil == "tr-TR"
					? "Zed-FULL SD Kart Güncelle v03.20"
					: "Zed-FULL SDCard Updater v03.20";
				YardimciMetotlar.SoftwareVersiyonKontrol();
				// Configures the shared serial port before DataReceived is attached: 1000 ms
				// timeout, the saved port name and 115200 baud.
				Singleton.SpTimeoutDegistir(1000);
				Singleton.PortNameDegistir(Properties.Settings.Default.PortName);
				Singleton.BaudRateDegistir(115200);
				Singleton.SeriPort.DataReceived += SeriPort_DataReceived;
				// Test mode starts off; typing TESTARGE switches it on later.
				Singleton.TestmiDegistir(false);

				#endregion

				#region Background Worker Ayarları

				// Progress reporting feeds bgw_ProgressChanged, and cancellation support lets the
				// stall watchdog in bgw_DoWork call CancelAsync.
				_bgw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
				_bgw.DoWork += bgw_DoWork;
				_bgw.ProgressChanged += bgw_ProgressChanged;
				_bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;

				#endregion
			}
			catch (Exception)
			{
				if (Properties.Settings.Default.Dil == "tr-TR")
					MessageBox.Show(
						@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-006");
				else
					MessageBox.Show(
						@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-006");
				Close();
			}
		}

		/// <summary>
		/// Merges the string dictionary for the saved language into the window resources, so every
		/// FindResource key in this class resolves to that language's text.
		/// </summary>
		private void DilDosyasıSec()
		{
			var resources = new ResourceDictionary();

			switch (Properties.Settings.Default.Dil)
			{
				case "cs-CZ":
					resources.Source = new Uri(@"..\Resources\StringResource.cs-CZ.xaml", UriKind.Relative);
					break;
				case "el-GR":
					resources.Source = new Uri(@"..\Resources\StringResource.el-GR.xaml", UriKind.Relative);
					break;
				case "en-US":
					resources.Source = new Uri(@"..\Resources\StringResource.en-US.xaml", UriKind.Relative);
					break;
				case "es-ES":
					resources.Source = new Uri(@"..\Resources\StringResource.es-ES.xaml", UriKind.Relative);
					break;
				case "it-IT":
					resources.Source = new Uri(@"..\Resources\StringResource.it-IT.xaml", UriKind.Relative);
					break;
				case "pl":
					resources.Source = new Uri(@"..\Resources\StringResource.pl.xaml", UriKind.Relative);
					break;
				case "pt-PT":
					resources.Source = new Uri(@"..\Resources\StringResource.pt-PT.xaml", UriKind.Relative);
					break;
				case "ru-RU":
					resources.Source = new Uri(@"..\Resources\StringResource.ru-RU.xaml", UriKind.Relative);
					break;
				case "tr-TR":
					resources.Source = new Uri(@"..\Resources\StringResource.tr-TR.xaml", UriKind.Relative);
					break;
				// Any language not listed, including an empty setting, falls back to the default
				// StringResource.xaml.
				default:
					resources.Source = new Uri(@"..\Resources\StringResource.xaml", UriKind.Relative);
					break;
			}

			Resources.MergedDictionaries.Add(resources);
		}

		#endregion

		#region Site kontrolleri

		private void Move_Window(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// DragMove throws when it is called while the left mouse button is not pressed;
				// the message is shown instead of ending the app.
				DragMove();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void minimize_bt_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void kapat_bt_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Anasayfadaki Baslat butonuna tiklanildiginda calisan event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void guncellemeBaslat_bt_Click(object sender, RoutedEventArgs e)
		{
			// The server choice is made in a modal dialog before any device work starts.
			var serverSecim = new ServerSecim();
			serverSecim.ShowDialog();
			try
			{
				// Reads the newest VERSIYON row from the card database and then the paths marked
				// for deletion under that version, adding them to Singleton.SilinecekDosyalar. Any
				// failure is swallowed, and the list then holds only what was already there.
				var dtVersiyon =
					Sp.SQLCalistirSD("SELECT TOP 1 VERSIYON FROM VERSIYON ORDER BY ID DESC").Tables[0];
				var dt =
					Sp.SQLCalistirSD(
						"SELECT DosyaYolu FROM SilinecekDosyalar where VersiyonNo='" +
						dtVersiyon.Rows[0][0].ToString().Replace("'", "''") + "'").Tables[0];
				if (dt.Rows.Count != 0)
					for (var i = 0; i < dt.Rows.Count; i++)
						Singleton.SilinecekDosyalar.Add(dt.Rows[i][0].ToString());
			}
			catch
			{
			}

			#region Guncelle Fonksiyonları

			// Starts at -1 so that the first pass makes it 0; SeriNoKontrol marks the device as
			// not found when the value exceeds 1, so the third failed read ends the loop.
			var baglantiTest = -1; //Seri no kontrolu her denemede bir artiyor
			// A successful run leaves through the break at the end of the body, and error paths
			// leave through return; only a failed serial-number read continues the loop.
			while (_isl != Islem.DeviceNotFind)
			{
				baglantiTest++;
				_isl = Islem.Working;
				MonitorGoster(FindResource("GuncellemeBasladi").ToString());
				guncellemeBaslat_bt.IsEnabled = false;
				localGuncellemeBaslat_bt.IsEnabled = false;
				MonitorGoster(FindResource("SeriNoKontrol").ToString());
				// True means the serial number could not be read; that method already waited and
				// re-enabled the buttons, so the loop retries.
				if (await SeriNoKontrol(baglantiTest))
					continue;

				MonitorGoster(FindResource("SdMevcutVersiyonOku").ToString());
				try
				{
					var sonuc = await _ym.SdVersiyonOku();
					// Error -001 is shown when the read set the global error flag, -002 when the
					// result reports no success, and -003 when it threw; each one closes the
					// window.
					if (Degiskenler.hata_geldi == "1")
					{
						if (Properties.Settings.Default.Dil == "tr-TR")
							MessageBox.Show(
								@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-001");
						else
							MessageBox.Show(
								@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-001");
						Close();
						return;
					}
					if (!sonuc.IsSuccess)
					{
						if (Properties.Settings.Default.Dil == "tr-TR")
							MessageBox.Show(
								@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-002");
						else
							MessageBox.Show(
								@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-002");
						Close();
						return;
					}
				}
				catch (Exception)
				{
					if (Properties.Settings.Default.Dil == "tr-TR")
						MessageBox.Show(
							@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-003");
					else
						MessageBox.Show(
							@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-003");
					Close();
					return;
				}

				#region Basla Methodunun Çagırılması

				MonitorGoster(FindResource("InternetKontrol").ToString());
				// The simulator flag is passed, but the check calls both the internet check and
				// the service check regardless.
				if (!InternetServerKontrol(Properties.Settings.Default.Similator))
				{
					MonitorGoster(FindResource("InternetKontrolEt").ToString());
					new InternetUyari().ShowDialog();
					guncellemeBaslat_bt.IsEnabled = true;
					localGuncellemeBaslat_bt.IsEnabled = true;
					return;
				}

				// Basla returns false when the download, extraction, device file list or upload
				// list fails, or when the user cancels. The branches below tell a cancelled
				// download list (ListCanceled, set in bgw_RunWorkerCompleted) from a cancelled
				// download (_df.isCancelled).
				if (!await Basla())
				{
					if (Singleton.ListCanceled)
					{
						if (Properties.Settings.Default.Manuel)
						{
							Properties.Settings.Default.Manuel = true;
							Properties.Settings.Default.Save();
							UygulamaKapat();
						}
						else
						{
							await YardimciMetotlar.ModulCik();
							guncellemeBaslat_bt.IsEnabled = true;
							localGuncellemeBaslat_bt.IsEnabled = true;
							MonitorGoster(FindResource("KontrolEt").ToString());
							_isl = Islem.Canceled;
							// For a removable card the formatter window opens and this window
							// closes. Otherwise the user is asked whether to format; on yes the
							// card is formatted, the handler waits 1.5 s and starts the whole
							// update again by calling itself.
							if (Singleton.RemovalSd && !_df.isCancelled)
								formaterAc();
							else if (MessageBox.Show(
										 FindResource("SdFormatUyari1") + "\r\n" +
										 FindResource("SdFormatUyari2") + "\r\n" +
										 FindResource("SdFormatUyari3") + "\r\n" +
										 FindResource("SdFormatUyari4") + "\r\n" +
										 FindResource("SdFormatUyari5"), "MELSAREL",
										 MessageBoxButton.YesNo, MessageBoxImage.Question) ==
									 MessageBoxResult.Yes)
							{
								await SdFormat();
								Thread.Sleep(1500);
								guncellemeBaslat_bt_Click(null, null);
							}
						}

						return;
					}

					if (_df != null && _df.isCancelled)
					{
						await YardimciMetotlar.ModulCik();
						guncellemeBaslat_bt.IsEnabled = true;
						localGuncellemeBaslat_bt.IsEnabled = true;
						MonitorGoster(FindResource("InternetKontrolEt").ToString());
						_isl = Islem.Canceled;
						if (!Singleton.RemovalSd && MessageBox.Show(
								FindResource("SdFormatUyari1") + "\r\n" +
								FindResource("SdFormatUyari2") + "\r\n" +
								FindResource("SdFormatUyari3") + "\r\n" +
								FindResource("SdFormatUyari4") + "\r\n" +
								FindResource("SdFormatUyari5"), "MELSAREL",
								MessageBoxButton.YesNo, MessageBoxImage.Question) ==
							MessageBoxResult.Yes)
						{
							await SdFormat();
							Thread.Sleep(1500);
							guncellemeBaslat_bt_Click(null, null);
						}
					}

					return;
				}

				#endregion

				#region Dosyalarda yapılacak işlem belirleniyor

				// The resume mode saved from an earlier run decides where the state machine
				// starts; 0 maps to the first member of Mod.
				var mod = (Mod)Properties.Settings.Default.ModDurum;

				if (pb2.Visibility != Visibility.Visible)
					Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
					{
						pb2.Visibility = Visibility.Visible;
						pb2_lb.Visibility = Visibility.Visible;
					}));

				#endregion

				#region Eski dosyaların silinmesi

				//cihaza eski bir bin dosyası gönderildiğinde eski dosyalarda belirli bir örüntü varsa onları silsin istedik

				var dosyalariSil = YardimciMetotlar.OverwriteFiles().Result;
				// Forces a delete pass when the overwrite list holds any path that is not among
				// the files currently on the device.
				if (dosyalariSil != null &&
					dosyalariSil.Except(Singleton.MevcutDosyalar).Any())
					mod = Mod.DosyaSil;

				#endregion

				#region Dosya yükleme log ları

				// State machine: DosyaSil moves to KlasorOlustur, which moves to DosyaOlustur or
				// PaketYukle; a successful upload sets Complated, which ends the loop. Every
				// failure cancels, cleans up and returns from the handler.
				while (_isl == Islem.Working)
				{
					switch (mod)
					{
						case Mod.DosyaSil:
							await DosyaSil();
							if (!_dosyaSilBasarili)
							{
								MonitorGoster(FindResource("DosyaSilinemedi").ToString());
								await YardimciMetotlar.ModulCik();
								guncellemeBaslat_bt.IsEnabled = true;
								localGuncellemeBaslat_bt.IsEnabled = true;
								_isl = Islem.Canceled;
								if (Singleton.RemovalSd)
								{
									formaterAc();
								}
								else if (MessageBox.Show(
											 FindResource("SdFormatUyari1") + "\r\n" +
											 FindResource("SdFormatUyari2") + "\r\n" +
											 FindResource("SdFormatUyari3") + "\r\n" +
											 FindResource("SdFormatUyari4") + "\r\n" +
											 FindResource("SdFormatUyari5"), "MELSAREL",
											 MessageBoxButton.YesNo, MessageBoxImage.Question) ==
										 MessageBoxResult.Yes)
								{
									await SdFormat();
									Thread.Sleep(1500);
									guncellemeBaslat_bt_Click(null, null);
								}

								return;
							}

							mod = Mod.KlasorOlustur;
							break;

						case Mod.KlasorOlustur:
							MonitorGoster(FindResource("KlasorOlusturuluyor").ToString());
							await KlasorOlustur();
							if (!_klasorOlusturBasarili)
							{
								MonitorGoster(FindResource("KlasorOlusturBasarisiz").ToString());
								await YardimciMetotlar.ModulCik();
								// Waits 10 s after leaving module mode before the buttons are
								// re-enabled.
								await YardimciMetotlar.Delay(10000);
								guncellemeBaslat_bt.IsEnabled = true;
								localGuncellemeBaslat_bt.IsEnabled = true;
								_isl = Islem.Canceled;
								if (Singleton.RemovalSd)
								{
									formaterAc();
								}
								else if (MessageBox.Show(
											 FindResource("SdFormatUyari1") + "\r\n" +
											 FindResource("SdFormatUyari2") + "\r\n" +
											 FindResource("SdFormatUyari3") + "\r\n" +
											 FindResource("SdFormatUyari4") + "\r\n" +
											 FindResource("SdFormatUyari5"), "MELSAREL",
											 MessageBoxButton.YesNo, MessageBoxImage.Question) ==
										 MessageBoxResult.Yes)
								{
									await SdFormat();
									Thread.Sleep(1500);
									guncellemeBaslat_bt_Click(null, null);
								}

								return;
							}

							mod = Mod.DosyaOlustur;
							break;

						case Mod.DosyaOlustur:
						case Mod.PaketYukle:
							MonitorGoster(FindResource("DosyaYukleniyor").ToString());
							await DosyaYukle();
							// version.txt is written after every upload attempt, before the upload
							// result is checked.
							versiyontxt();
							if (!_dosyaYukleBasarili)
							{
								MonitorGoster(FindResource("DosyaYukleniyor").ToString());
								await YardimciMetotlar.ModulCik();
								await YardimciMetotlar.Delay(10000);
								guncellemeBaslat_bt.IsEnabled = true;
								localGuncellemeBaslat_bt.IsEnabled = true;
								_isl = Islem.Canceled;
								if (Singleton.RemovalSd)
								{
									formaterAc();
								}
								else if (MessageBox.Show(
											 FindResource("SdFormatUyari1") + "\r\n" +
											 FindResource("SdFormatUyari2") + "\r\n" +
											 FindResource("SdFormatUyari3") + "\r\n" +
											 FindResource("SdFormatUyari4") + "\r\n" +
											 FindResource("SdFormatUyari5"), "MELSAREL",
											 MessageBoxButton.YesNo, MessageBoxImage.Question) ==
										 MessageBoxResult.Yes)
								{
									await SdFormat();
									Thread.Sleep(1500);
									guncellemeBaslat_bt_Click(null, null);
								}

								return;
							}

							_isl = Islem.Complated;
							break;
					}
				}

				#endregion

				// The temp folder is removed only after every step has succeeded.
				DosyaIslemleri.SdTempSil();

				Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
				{
					ledR_elp.Visibility = Visibility.Collapsed;
					ledL_elp.Visibility = Visibility.Collapsed;
				}));

				MonitorGoster(FindResource("ZedFullRestart").ToString());
				// Clears the resume point so that the next run starts from the beginning, and
				// marks the update as finished.
				Properties.Settings.Default.DevamDosyaNo = 0;
				Properties.Settings.Default.ModDurum = 0;
				Properties.Settings.Default.Tamamlandi = true;
				Properties.Settings.Default.Save();
				// Updates the device's SD version record only when one was loaded, keeping its ID
				// and active flag and writing the version ID of the installed SD version.
				if (Singleton.CihazSdVersiyon != null)
					Singleton.CihazSdVersiyonDegistir(
						new MelveTra._00.SdService.CIHAZ_SD_VERSIYON
						{
							CIHAZ_ID = Singleton.SeriNo,
							GUNCELLEME_AKTIF = Singleton.CihazSdVersiyon.GUNCELLEME_AKTIF,
							ID = Singleton.CihazSdVersiyon.ID,
							VERSIYON_ID = _ym.VersiyonId(Singleton.SdVersiyon)
						});
				guncellemeBaslat_bt.IsEnabled = true;
				localGuncellemeBaslat_bt.IsEnabled = true;
				Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
				{
					pb1.Visibility = Visibility.Hidden;
					pb1_lb.Visibility = Visibility.Hidden;
					pb2.Visibility = Visibility.Hidden;
					pb2_lb.Visibility = Visibility.Hidden;
				}));
				await YardimciMetotlar.ModulCik();
				// The shutdown checkbox has priority: when it is checked the computer shuts down
				// at once and no success message is shown.
				if (bilgisayariKapat_cb.IsChecked == true)
					Process.Start("shutdown", "/s /t 0");
				else if (_dosyaYukleBasarili && !Singleton.IptalEdildi)
				{
					MonitorGoster(FindResource("GuncellemeBasarili").ToString());
					MessageBox.Show(FindResource("GuncellemeBasarili").ToString());
				}

				break;
			}

			#endregion

			// Reached only after three failed serial reads; the user is told, the companion
			// executable next to this one is started and the app shuts down.
			if (_isl == Islem.DeviceNotFind)
			{
				_isl = Islem.Complated;
				MonitorGoster(FindResource("ZedfullBulunamadi").ToString() + FindResource("KontrolEt"));
				MessageBox.Show(FindResource("ZedfullBulunamadi") + "\r\n" + FindResource("KontrolEt"));
				ZedFullAc();
			}
		}

		#region Veri Okuyucu Methodlar

		/// <summary>
		/// Bizden gelen seri numarasinin dogrulugunu kontrol eden method. Seri numarasi okunamazsa true doner.
		/// </summary>
		/// <returns></returns>
		private async Task<bool> SeriNoKontrol(int baglantiTest)
		{
			// Returns false as soon as the serial number has been read; otherwise it waits until
			// the port has been silent for 5 s and reports the failure.
			if (await SeriNumarasıKontrol())
				return false;

			wait_uc.Visibility = Visibility.Visible;
			MonitorGoster(FindResource("SeriportBekle").ToString());
			// _sw restarts on every DataReceived, so the loop below keeps calling Oku until 5000
			// ms pass with no incoming data, not simply for 5 s.
			_sw.Reset();
			_sw.Start();
			// Sets DeviceNotFind on the third call (baglantiTest is 2); the caller's `continue`
			// then exits its while loop.
			if (baglantiTest > 1)
				_isl = Islem.DeviceNotFind;
			await Task.Factory.StartNew(() =>
			{
				while (_sw.ElapsedMilliseconds < 5000) Singleton.SeriPort.Oku();
			});
			await YardimciMetotlar.ModulCik();
			MonitorGoster(FindResource("SeriPortAcilamadi").ToString());
			guncellemeBaslat_bt.IsEnabled = true;
			localGuncellemeBaslat_bt.IsEnabled = true;
			await YardimciMetotlar.Delay(10000);
			wait_uc.Visibility = Visibility.Collapsed;
			return true;
		}

		/// <summary>
		/// Cihazda bulunan memzorinin bilgilerini yakalamakta kullanilan method
		/// </summary>
		private async Task<bool> SeriNumarasıKontrol()
		{
			// On success the label shows the serial number stored in Singleton by SeriNoCek.
			if (!await _ym.SeriNoCek()) return false;

			SeriNo_lb.Text = FindResource("SeriNo") + " : " + Singleton.SeriNo;

			return true;
		}

		private void MonitorGoster(string log)
		{
			// Invoke is synchronous, so the worker tasks can log through this and each line is
			// appended before they go on.
			Dispatcher.Invoke(new Action(() =>
			{
				log_rtb.AppendText(DateTime.Now.ToLongTimeString() + "\t: " + log + "\r");
				log_rtb.ScrollToEnd();
			}));
		}

		#endregion

		#region Servis'den Gelen Veriler Dogrultusunda Gerekli Methodlar

		/// <summary>
		/// Guncelleme dosyalarini hazirlayip silinecek, olusturulacak ve yuklenecek dosyalari belirleyen method
		/// </summary>
		private async Task<bool> Basla()
		{
			MonitorGoster(FindResource("MevcutDosyaOkunuyor").ToString());
			// Reading the device's file list starts here but is awaited only after the archive has
			// been prepared, so the two run at the same time.
			var mevcutDosyaListesi = YardimciMetotlar.MevcutDosyaListesi();
			// DosyaVar is false for a normal online update, and true after the local button, the
			// DRV keyword or the second internet-warning button.
			if (!Singleton.DosyaVar)
			{
				MonitorGoster(FindResource("DownloadRar").ToString());
				// Runs bgw_DoWork and waits for it to finish. A cancelled download, or one whose
				// downloaded size differs from the total size, counts as a failure.
				await DownloadFile.RunWorkerTaskAsync(_bgw);
				if (_df.isCancelled || _df.TotalSize != _df.DownloadedSize)
				{
					wait_uc.Visibility = Visibility.Visible;
					MonitorGoster(FindResource("SeriportBekle").ToString());
					wait_uc.Visibility = Visibility.Collapsed;
					Properties.Settings.Default.Manuel = true;
					Properties.Settings.Default.Save();
					if (Properties.Settings.Default.Dil == "tr-TR")
						MessageBox.Show(
							@"Dosya indirme aşamasında problem oluştu. Lütfen cihazı kapatıp açtıktan sonra diğer server seçeneklerimizi deneyiniz.");
					else
						MessageBox.Show(
							@"A problem occured while downloading files. Please restart your device then try other server options.");
					InitializeComponent();
					Close();
					return false;
				}

				MonitorGoster(FindResource("Downloadedunrar").ToString());
				// The download is always saved as sd.rar in the temp folder, so extraction reads
				// it from there.
				Singleton.RarPathDegistir(Singleton.TmpYol + "\\sd.rar");
				// Extraction runs off the UI thread; Unrar reports progress itself through the
				// Dispatcher.
				if (!await Task.Factory.StartNew(() => Unrar()))
				{
					guncellemeBaslat_bt.IsEnabled = true;
					localGuncellemeBaslat_bt.IsEnabled = true;
					await YardimciMetotlar.ModulCik();
					return false;
				}
				MonitorGoster(FindResource("UnrarBasarili").ToString());
			}
			else
			{
				// For a local archive the temp folder is recreated before the user picks a file;
				// when SdTempSil fails, the folder is not recreated.
				if (DosyaIslemleri.SdTempSil())
					DosyaIslemleri.SdTempEkle();

				var dosyaSec = new Microsoft.Win32.OpenFileDialog();
				if (dosyaSec.ShowDialog() == true)
				{
					MonitorGoster(FindResource("Unrar").ToString());
					Singleton.RarPathDegistir(dosyaSec.FileName);
					if (!await Task.Factory.StartNew(() => Unrar()))
					{
						guncellemeBaslat_bt.IsEnabled = true;
						localGuncellemeBaslat_bt.IsEnabled = true;
						await YardimciMetotlar.ModulCik();
						return false;
					}
					MonitorGoster(FindResource("UnrarBasarili").ToString());
				}
				else
				{
					MonitorGoster(FindResource("KullaniciIptal").ToString());
					// Closing the file dialog marks the run as cancelled, which also suppresses
					// the success message at the end of the start handler.
					Singleton.IptalEdildiDegistir(true);
					guncellemeBaslat_bt.IsEnabled = true;
					localGuncellemeBaslat_bt.IsEnabled = true;
					await YardimciMetotlar.ModulCik();
					return false;
				}
			}

			pb2_lb.Text = FindResource("MevcutDosyaOkunuyor").ToString();
			if (!await mevcutDosyaListesi)
			{
				guncellemeBaslat_bt.IsEnabled = true;
				localGuncellemeBaslat_bt.IsEnabled = true;
				MonitorGoster(FindResource("MevcutDosyaOkunamadi").ToString());
				YardimciMetotlar.ErrorLogOlustur(
					"MainWindow - Basla :  Cihazda Bulunan Mevcut Dosya Listesi Alınamadı.");
				return false;
			}

			MonitorGoster(FindResource("GerekliDegisiklikKontrol").ToString());
			MonitorGoster(FindResource("GuncellemeDosyaKarsılastir").ToString());
			// The file and folder comparisons start together and are both awaited before the
			// delete list is built, because that list depends on their results.
			var tumDosyalar = YardimciMetotlar.TumDosyalar();
			MonitorGoster(FindResource("KlasorTespit").ToString());
			var tumKlasorler = YardimciMetotlar.TumKlasorler();
			await tumDosyalar;
			await tumKlasorler;
			await YardimciMetotlar.SilinecekDosyaListesi();
			MonitorGoster(FindResource("SilinecekDosyaTespit").ToString());
			MonitorGoster(FindResource("YuklenecekDosyaTespit").ToString());
			if (await YardimciMetotlar.YuklenecekDosyaListesi())
				return true;

			MonitorGoster(FindResource("YuklenecekDosyaTespitEdilemedi").ToString());
			await YardimciMetotlar.ModulCik();
			guncellemeBaslat_bt.IsEnabled = true;
			localGuncellemeBaslat_bt.IsEnabled = true;
			return false;
		}

		private bool InternetServerKontrol(bool similator)
		{
			return _ic.InternetKontrol() && _ic.ServiceKontrol();
		}

		/// <summary>
		/// Sends a delete command for every path listed under the newest version in the card
		/// database. A failure of a single command is ignored, and any exception ends the method
		/// silently.
		/// </summary>
		private void Dosya_sil_SP()
		{
			try
			{
				var dtVersiyon =
					Sp.SQLCalistirSD("SELECT TOP 1 VERSIYON FROM VERSIYON ORDER BY ID DESC").Tables[0];
				var dt =
					Sp.SQLCalistirSD(
						"SELECT DosyaYolu FROM SilinecekDosyalar where VersiyonNo='" +
						dtVersiyon.Rows[0][0].ToString().Replace("'", "''") + "'").Tables[0];
				if (dt.Rows.Count != 0)
					for (var i = 0; i < dt.Rows.Count; i++)
						YardimciMetotlar.SdIslem(Komutlar.DosyaSil(dt.Rows[i][0].ToString()));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Kendisinden once bulunan dosya listesindeki tüm dosyaları SD karttan silen method
		/// </summary>
		private Task DosyaSil()
		{
			#region Degisken İlklendirme

			// The mode is saved before any deletion, so an interrupted run restarts at DosyaSil
			// with the saved DevamDosyaNo.
			Properties.Settings.Default.ModDurum = (int)Mod.DosyaSil;
			Properties.Settings.Default.Tamamlandi = false;
			Properties.Settings.Default.Save();

			var hataNo = 0;
			_dosyaSilBasarili = false;

			#endregion

			pb2.Maximum = 100;
			// Both branches run the same loop; when pb2 is hidden, it and its label are first made
			// visible here on the calling thread before the task starts.
			if (pb2.Visibility == Visibility.Visible)
				return Task.Factory.StartNew(() =>
				{
					try
					{
						// DevamDosyaNo is both the loop index and the saved resume point. It is
						// saved after each deleted file, so a restart skips the files already
						// deleted.
						while (Properties.Settings.Default.DevamDosyaNo < Singleton.SilinecekDosyalar.Count)
						{
							// For example, with 10 files and DevamDosyaNo 2, yuzde is 3/10 and the
							// bar shows 30 once that file is deleted.
							var yuzde =
								(double)(Properties.Settings.Default.DevamDosyaNo + 1) /
								Singleton.SilinecekDosyalar.Count;
							if (YardimciMetotlar.SdIslem(
								Komutlar.DosyaSil(
									Singleton.SilinecekDosyalar[Properties.Settings.Default.DevamDosyaNo])))
							{
								//Eger iletisimde hata yoky ise hata sayisi sifirlaniyor
								hataNo = 0;
								Properties.Settings.Default.DevamDosyaNo++;
								Properties.Settings.Default.Save();
								Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
								{
									pb2.SetValue(RangeBase.ValueProperty, yuzde * 100);
									pb2_lb.Text = FindResource("DosyaSiliniyor") + " : " +
												  Properties.Settings.Default.DevamDosyaNo + " / " +
												  Singleton.SilinecekDosyalar.Count;
								}));
							}
							else
							{
								//eger dosya silinemediginde iletisimdeki hata kadar tekrar etmesini sagliyor
								hataNo++;
								// Each success resets the counter, so four failures in a row on
								// the same file end the task with _dosyaSilBasarili still false.
								if (hataNo >= 4)
									return;
							}
						}

						// The shared index goes back to 0 because the next step, KlasorOlustur,
						// uses the same setting for its own list.
						Properties.Settings.Default.DevamDosyaNo = 0;
						Properties.Settings.Default.Save();
						_dosyaSilBasarili = true;
					}
					catch (Exception)
					{
						_dosyaSilBasarili = false;
					}
				});

			pb2.Visibility = Visibility.Visible;
			pb2_lb.Visibility = Visibility.Visible;
			return Task.Factory.StartNew(() =>
			{
				try
				{
					while (Properties.Settings.Default.DevamDosyaNo < Singleton.SilinecekDosyalar.Count)
					{
						var yuzde = (double)(Properties.Settings.Default.DevamDosyaNo + 1) /
									Singleton.SilinecekDosyalar.Count;
						if (YardimciMetotlar.SdIslem(
							Komutlar.DosyaSil(
								Singleton.SilinecekDosyalar[Properties.Settings.Default.DevamDosyaNo])))
						{
							//Eger iletisimde hata yoky ise hata sayisi sifirlaniyor
							hataNo = 0;
							Properties.Settings.Default.DevamDosyaNo++;
							Properties.Settings.Default.Save();
							Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
							{
								pb2.SetValue(RangeBase.ValueProperty, yuzde * 100);
								pb2_lb.Text = FindResource("DosyaSiliniyor") + " : " +
											  Properties.Settings.Default.DevamDosyaNo + " / " +
											  Singleton.SilinecekDosyalar.Count;
							}));
						}
						else
						{
							//eger dosya silinemediginde iletisimdeki hata kadar tekrar etmesini sagliyor
							hataNo++;
							if (hataNo >= 4)
								return;
						}
					}

					Properties.Settings.Default.DevamDosyaNo = 0;
					Properties.Settings.Default.Save();
					_dosyaSilBasarili = true;
				}
				catch (Exception)
				{
					_dosyaSilBasarili = false;
				}
			});
		}

		/// <summary>
		/// Listedeki klasorleri olusturmak icin kullanilan method
		/// </summary>
		private Task KlasorOlustur()
		{
			// The mode is set here but saved only once a folder succeeds; the Save inside the loop
			// writes it.
			Properties.Settings.Default.ModDurum = (int)Mod.KlasorOlustur;

			#region Değişken İlklendirme

			var hataNo = 0;
			_klasorOlusturBasarili = false;

			#endregion

			pb2.Maximum = 100;
			return Task.Factory.StartNew(() =>
			{
				try
				{
					// Uses the same DevamDosyaNo resume index that DosyaSil reset to 0; a run
					// resumed in this mode continues from the saved folder index.
					while (Properties.Settings.Default.DevamDosyaNo < Singleton.TumKlasorler.Count)
					{
						var yuzde =
							(double)(Properties.Settings.Default.DevamDosyaNo + 1) /
							Singleton.TumKlasorler.Count;
						if (YardimciMetotlar.SdIslem(
							Komutlar.KlasorOlustur(
								Singleton.TumKlasorler[Properties.Settings.Default.DevamDosyaNo])))
						{
							//Eger iletisimde hata yoky ise hata sayisi sifirlaniyor
							hataNo = 0;
							Properties.Settings.Default.DevamDosyaNo++;
							Properties.Settings.Default.Save();
							Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
							{
								pb2.SetValue(RangeBase.ValueProperty, yuzde * 100);
								pb2_lb.Text =
									FindResource("KlasorOlusturuluyor") + " : " +
									Properties.Settings.Default.DevamDosyaNo + " / " +
									Singleton.TumKlasorler.Count;
							}));
						}
						else
						{
							//eger klasor olusturulamadiginda iletisimdeki hata kadar tekrar etmesini sagliyor
							hataNo++;
							// Four failures in a row, or a cancel, end the step inside the task
							// itself. It leaves module mode, waits 10 s, re-enables the buttons,
							// sets Canceled and then opens the formatter or asks to format, as the
							// start handler does.
							if (hataNo >= 4 || Singleton.IptalEdildi)
							{
								MonitorGoster(FindResource("DosyaYukleniyor").ToString());
								YardimciMetotlar.ModulCik().Wait();
								YardimciMetotlar.Delay(10000).Wait();
								guncellemeBaslat_bt.IsEnabled = true;
								localGuncellemeBaslat_bt.IsEnabled = true;
								_isl = Islem.Canceled;

								if (Singleton.RemovalSd)
								{
									formaterAc();
								}
								else if (MessageBox.Show(
											 FindResource("SdFormatUyari1") + "\r\n" +
											 FindResource("SdFormatUyari2") + "\r\n" +
											 FindResource("SdFormatUyari3") + "\r\n" +
											 FindResource("SdFormatUyari4") + "\r\n" +
											 FindResource("SdFormatUyari5"), "MELSAREL",
											 MessageBoxButton.YesNo, MessageBoxImage.Question) ==
										 MessageBoxResult.Yes)
								{
									SdFormat().Wait();
									Thread.Sleep(1500);
									guncellemeBaslat_bt_Click(null, null);
								}

								return;
							}
						}
					}

					// The index is reset for DosyaYukle, which walks the upload list with the same
					// setting.
					Properties.Settings.Default.DevamDosyaNo = 0;
					_klasorOlusturBasarili = true;
				}
				catch (Exception)
				{
					_klasorOlusturBasarili = false;
				}
			});
		}

		/// <summary>
		/// Cihaza belirlenen dosyaları SD kart icinden yuklemek icin kullanilan method
		/// </summary>
		private Task DosyaYukle()
		{
			// pb1 shows the packets within the current file, and pb2 shows the files completed.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				pb1.Visibility = Visibility.Visible;
				pb1_lb.Visibility = Visibility.Visible;
				pb1.Maximum = 100;
			}));

			#region Degisken İlklendirme

			Properties.Settings.Default.ModDurum = (int)Mod.DosyaOlustur;
			var hataNo = 0;
			_dosyaYukleBasarili = false;

			#endregion

			pb2.Maximum = 100;
			return Task.Factory.StartNew(() =>
			{
				try
				{
					Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
					{
						pb2.SetValue(RangeBase.ValueProperty, 0.0);
						pb2_lb.Text = FindResource("DosyaYukleniyor") + ": " +
									  Properties.Settings.Default.DevamDosyaNo + " / " +
									  Singleton.YuklenecekDosyalar.Count;
					}));
					// For each file a create command is sent for Yol+Ad, then every packet from
					// Singleton.PaketNo up to PaketSayi, then a close. DevamDosyaNo advances only
					// after the close has been attempted.
					while (Properties.Settings.Default.DevamDosyaNo < Singleton.YuklenecekDosyalar.Count)
					{
						Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
						{
							pb2_lb.Text = FindResource("DosyaYukleniyor") + ": " +
										  Properties.Settings.Default.DevamDosyaNo + " / " +
										  Singleton.YuklenecekDosyalar.Count;
						}));

						var yuzde = (double)(Properties.Settings.Default.DevamDosyaNo + 1) /
									Singleton.YuklenecekDosyalar.Count;
						// The mode is saved as DosyaOlustur before the create and as PaketYukle
						// after it, so the saved state shows which stage was interrupted.
						Properties.Settings.Default.ModDurum = (int)Mod.DosyaOlustur;
						Properties.Settings.Default.Save();
						//Dosya Oluşturuluyor. Yönetici Modundaki dosya oluşturma.
						if (YardimciMetotlar.SdIslem(
							Komutlar.DosyaOlustur(
								Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].Yol +
								Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].Ad)))
						{
							Properties.Settings.Default.ModDurum = (int)Mod.PaketYukle;
							Properties.Settings.Default.Save();
							//Paket Yükleniyor. Yetkili Modunda paket gönderimi
							hataNo = 0;
							// PaketNo lives in Singleton and returns to 0 only after a successful
							// close, so after a restart the same file continues from the last sent
							// packet.
							while (Singleton.PaketNo <
								   Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].PaketSayi)
							{
								// For example, with PaketSayi 40 and PaketNo 9, paketYuzde is
								// 10/40 and pb1 shows 25 once packet 9 is sent.
								var paketYuzde =
									(double)(Singleton.PaketNo + 1) /
									Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].PaketSayi;
								if (
									!YardimciMetotlar.SdIslem(
										Komutlar.PaketYukle(
											Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].Yol +
											Singleton.YuklenecekDosyalar[Properties.Settings.Default.DevamDosyaNo].Ad,
											Singleton.PaketNo)))
								{
									//Eger iletisimde hata olduysa tekrar etmesini sagliyor
									hataNo++;
									// hataNo is reset only after a successful create and not after
									// each packet, so four failed packets in the same file ask for
									// an app restart and end the task with _dosyaYukleBasarili
									// false.
									if (hataNo <= 3) continue;
									Singleton.UygulamaRestartDegistir(true);
									return;
								}

								Singleton.PaketNoDegistir(Singleton.PaketNo + 1);
								Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
								{
									pb1.SetValue(RangeBase.ValueProperty, paketYuzde * 100);
									pb1_lb.Text = FindResource("Yukleniyor") + " : " + Singleton.PaketNo +
												  " / " +
												  Singleton.YuklenecekDosyalar[Properties.Settings.Default
													  .DevamDosyaNo].PaketSayi;
								}));
							}

							// When the close fails, PaketNo keeps its value while DevamDosyaNo
							// still advances.
							if (YardimciMetotlar.SdIslem(Komutlar.DosyaKapat))
								Singleton.PaketNoDegistir(0);
							Properties.Settings.Default.DevamDosyaNo++;
							Properties.Settings.Default.Save();
							Dispatcher.BeginInvoke(DispatcherPriority.Background,
								new Action(() => { pb2.SetValue(RangeBase.ValueProperty, yuzde * 100); }));
						}
						else
						{
							//Gerekirse tekrar etmesini sagliyor
							hataNo++;
							// Four create failures in a row (with no packet phase in between) end
							// the task unsuccessfully.
							if (hataNo >= 4)
								return;
						}
					}

					_dosyaYukleBasarili = true;
				}
				catch (Exception)
				{
					_dosyaYukleBasarili = false;
				}
			});
		}

		/// <summary>
		/// Runs synchronously on the calling thread and writes \version.txt to the card as one file
		/// with a single packet 0.
		/// </summary>
		private void versiyontxt()
		{
			var hataNo = 0;

			var versiyonTxtYolu = @"\version.txt";

			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				pb2_lb.Text = FindResource("DosyaYukleniyor") + ": " +
							  Properties.Settings.Default.DevamDosyaNo + " / " +
							  Singleton.YuklenecekDosyalar.Count;
			}));

			Properties.Settings.Default.ModDurum = (int)Mod.DosyaOlustur;
			Properties.Settings.Default.Save();
			//Dosya Oluşturuluyor. Yönetici Modundaki dosya oluşturma.
			if (YardimciMetotlar.SdIslem(
				Komutlar.DosyaOlustur(versiyonTxtYolu)))
			{
				Properties.Settings.Default.ModDurum = (int)Mod.PaketYukle;
				Properties.Settings.Default.Save();
				//Paket Yükleniyor. Yetkili Modunda paket gönderimi
				hataNo = 0;
				// The send is repeated until it succeeds. The check runs after each failure with
				// the old value, so the fifth failure (hataNo 4 > 3) asks for an app restart and
				// stops.
				while (!YardimciMetotlar.SdIslem(Komutlar.PaketYukle(versiyonTxtYolu, 0)))
					if (hataNo++ > 3)
					{
						Singleton.UygulamaRestartDegistir(true);
						return;
					}

				if (YardimciMetotlar.SdIslem(Komutlar.DosyaKapat))
					Singleton.PaketNoDegistir(0);
			}
		}

		#endregion

		#endregion

		#region BGW Methodlar

		/// <summary>
		///     Downloadtream ın isi bittiginde calisan methad
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// isCancelled is set by the stall watchdog in bgw_DoWork; ListCanceled is read by the
			// start handler to choose its cancel branch.
			if (_df.isCancelled)
			{
				Singleton.ListCanceledDegistir(true);
				return;
			}

			pb2.Value = 0;
			MonitorGoster(FindResource("DosyaIndirTamam").ToString());
			pb2_lb.Text = FindResource("Downloadedunrar").ToString();
		}

		/// <summary>
		///     Downloadtream ReportProgress methadı tetiklendiginde calısan event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			pb2.Value = e.ProgressPercentage;
			// UserState is the "downloaded / total" text built in bgw_DoWork.
			pb2_lb.Text = e.UserState.ToString();
		}

		/// <summary>
		///     Downloadtream methadı tetiklendiginde calisan methad. Bu methadda dosyanın indirme instanceı hazırlanır.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			byte counter = 0;
			long oldDownloaded = 0;
			// Cleared at the start so a cancel left over from an earlier run does not stop this
			// download.
			Singleton.ListCanceledDegistir(false);

			Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				pb2.Visibility = Visibility.Visible;
				pb2_lb.Visibility = Visibility.Visible;
			}));
			// The temp folder is recreated first; when SdTempSil fails, SdTempEkle is skipped.
			if (DosyaIslemleri.SdTempSil())
				DosyaIslemleri.SdTempEkle();

			Properties.Settings.Default.Turkey = false;
			try
			{
				_df = new DownloadFile(Properties.Settings.Default.Turkey ? Degiskenler.Link : Degiskenler.Link,
					Singleton.TmpYol + "\\sd.rar");
			}
			catch(Exception)
			{
				_df = new DownloadFile(Properties.Settings.Default.Turkey
					? $"http://{Degiskenler.IP_LINK}:8083/Service/Files/sd.rar"
					: $"http://{Degiskenler.IP_LINK}:8083/Service/Files/sd.rar",
					Singleton.TmpYol + "\\sd.rar");
			}
			//Bu method ile dosyanın indirilmesi saglanir.
			_df.Save();
			while (!_df.isCompleted)
			{
				//Eger islem iptal edilmisse e.Cancel true yapiliyor
				if (_bgw.CancellationPending || Singleton.ListCanceled)
				{
					e.Cancel = true;
					break;
				}

				// A pass with no new bytes sleeps here and again at the end of the loop, about 2
				// s, so 30 stalled passes take about a minute before the watchdog cancels.
				if (_df.DownloadedSize == oldDownloaded)
				{
					//Boyutlar birbirine esitse 30 sn boyunca dosya indirme boyutunda degisiklik yapilip yapilmadigi kontrol ediliyor.
					//Esit ise _df.Cancel() islemi gerceklestiriliyor
					if (counter != 30)
					{
						counter++;
						Thread.Sleep(1000);
					}
					else
					{
						YardimciMetotlar.ErrorLogOlustur(
							"MainWindow - bgw_DoWork - Mode : " + Islem.Canceled.ToString("G") +
							"\t : Internet bağlantısı kesildi.");
						counter = 0;
						// CancelAsync makes CancellationPending true, so the next pass sets
						// e.Cancel and exits; _df.Cancel sets isCancelled, which
						// bgw_RunWorkerCompleted and Basla read.
						_bgw.CancelAsync();
						_df.Cancel();
					}
				}
				else
				{
					_bgw.ReportProgress(_df.ProgressPercentage,
						FindResource("Indirilen") + " " + _df.DownloadedSize + " / " + _df.TotalSize);
					// Progress is reported only when the size changed, and the new size becomes
					// the baseline for the stall check.
					oldDownloaded = _df.DownloadedSize;
				}

				Thread.Sleep(1000);
			}
		}

		#endregion

		private void SeriPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Restarting the stopwatch on each chunk of serial data lets SeriNoKontrol wait for 5
			// s of silence; Ledler shows the activity.
			_sw.Reset();
			Ledler();
			_sw.Start();
		}

		private void Ledler()
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				// Each call fills two LEDs with six random bytes as RGB colours, so the LEDs
				// flicker while data arrives.
				var r = new Random();
				var b = new byte[6];
				r.NextBytes(b);
				var myColor1 = Color.FromRgb(b[0], b[1], b[2]);
				var myColor2 = Color.FromRgb(b[3], b[4], b[5]);
				ledR_elp.Fill = new SolidColorBrush(myColor1);
				ledL_elp.Fill = new SolidColorBrush(myColor2);
			}));
		}

		private void MainWindow_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			AnahtarKelimeKontrol(e.Text);
		}

		#region Uygulama Kapatıldığı zaman yapycakları belirleyen Methodlar

		/// <summary>
		/// Leaves module mode, waits 10 s on the UI thread, sets OtoBasla and starts a new
		/// updater.exe before shutting down. If updater.exe is not next to this assembly, the app
		/// stays open.
		/// </summary>
		private async void UygulamaKapat()
		{
			await YardimciMetotlar.ModulCik();
			Thread.Sleep(10000);
			Properties.Settings.Default.OtoBasla = true;
			Properties.Settings.Default.Save();
			var path = Assembly.GetExecutingAssembly().Location.Replace("updater.exe", "");
			if (File.Exists(path + "updater.exe"))
			{
				Process.Start(path + "updater.exe");
				kapat_bt_Click(null, null);
			}
		}

		private static void ZedFullAc()
		{
			var path = Assembly.GetExecutingAssembly().Location.Replace("updater.exe", "");
			if (File.Exists(path + "Zed-FULL.exe"))
				Process.Start(path + "Zed-FULL.exe");
			// Shuts down whether or not the other executable was found.
			Application.Current.Shutdown();
		}

		#endregion

		#region Backspace ek özellikler

		/// <summary>
		/// Checks the whole buffer in upper case after every character, so keywords can be typed in
		/// any case and after other text (for example "xxdrv" matches DRV). When several keywords
		/// appear in the buffer, only the first match in this order runs.
		/// </summary>
		private async void AnahtarKelimeKontrol(string str)
		{
			_keyPress.Append(str);
			if (_keyPress.ToString().ToUpper().IndexOf("SFM", StringComparison.Ordinal) > -1)
			{
				// The buffer is not cleared here, because opening the formatter closes this
				// window.
				formaterAc();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("FRM", StringComparison.Ordinal) > -1)
			{
				await SdFormat();
				_keyPress.Clear();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("PRS", StringComparison.Ordinal) > -1)
			{
				PortSecGelAnim();
				_keyPress.Clear();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("DRV", StringComparison.Ordinal) > -1)
			{
				MonitorGoster(FindResource("BilgisayardanYukle").ToString());
				// Later runs take the local-file path in Basla instead of downloading.
				Singleton.DosyaVarDegistir(true);
				_keyPress.Clear();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("SFR", StringComparison.Ordinal) > -1)
			{
				Temizle(TemizleDerinlik.ListeTemizle | TemizleDerinlik.BaslangicTemizle |
						TemizleDerinlik.DosyaBilgiTemizle);
				MonitorGoster(FindResource("Temizle").ToString());
				_keyPress.Clear();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("TESTARGE", StringComparison.Ordinal) > -1)
			{
				Singleton.TestmiDegistir(true);
				MonitorGoster("Ar-Ge Test Version Active");
				_keyPress.Clear();
			}
			else if (_keyPress.ToString().ToUpper().IndexOf("SMLT", StringComparison.Ordinal) > -1)
			{
				// The flag is toggled in memory only and is not saved.
				Properties.Settings.Default.Similator = !Properties.Settings.Default.Similator;
				MonitorGoster(Properties.Settings.Default.Similator ? "Similator Update" : "Zed-FULL Sd Update");
				_keyPress.Clear();
			}
		}

		/// <summary>
		///     Temizleme isleminin derinligine gore belirtilen metodlari kullanarak arayuzu temizleyen methodu kapsayan method.
		/// </summary>
		private static void Temizle(TemizleDerinlik td)
		{
			try
			{
				// Each flag is tested on its own, so the callers in this class clear lists, resume
				// settings and file info together by passing all three.
				if ((td & TemizleDerinlik.ListeTemizle) == TemizleDerinlik.ListeTemizle)
				{
					Singleton.SilinecekDosyalar.Clear();
					Singleton.YuklenecekDosyalar.Clear();
					Singleton.MevcutDosyalar.Clear();
					Singleton.TumKlasorler.Clear();
				}

				if ((td & TemizleDerinlik.BaslangicTemizle) == TemizleDerinlik.BaslangicTemizle)
				{
					Properties.Settings.Default.ModDurum = 0;
					Properties.Settings.Default.OtoBasla = false;
					Properties.Settings.Default.DevamDosyaNo = 0;
					Properties.Settings.Default.Save();
				}

				// Without DosyaBilgiTemizle the method ends here; otherwise the local-file flag,
				// serial number, packet index and stored SD version are reset.
				if ((td & TemizleDerinlik.DosyaBilgiTemizle) != TemizleDerinlik.DosyaBilgiTemizle) return;

				Singleton.DosyaVarDegistir(false);
				Singleton.SeriNoDegistir("");
				Singleton.PaketNoDegistir(0);
				Singleton.SdVersiyonDegistir("0.0.0");
			}
			catch (Exception ex)
			{
				// Error code -004 marks a failure while clearing, with the exception text
				// appended.
				if (Properties.Settings.Default.Dil == "tr-TR")
					MessageBox.Show(
						@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-004." +
						ex.Message);
				else
					MessageBox.Show(
						@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-004." +
						ex.Message);
			}
		}

		#endregion

		#region Minimize, Kapat ve Montage butonlarının Buton methodları

		private void PortSecGelAnim()
		{
			var sb = (Storyboard)FindResource("PortSecGel");
			BeginStoryboard(sb);
		}

		private void Border_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The port list is refreshed each time the port panel becomes visible, so newly
			// connected ports appear.
			if (PortSec_bdr.IsVisible)
				portName_cb.ItemsSource = SerialPort.GetPortNames();
		}

		private void portAyarKaydet_bt_Click(object sender, RoutedEventArgs e)
		{
			var sb = (Storyboard)FindResource("PortSecGit");
			// An empty port name or a baud rate that is not a number leaves the current setting
			// unchanged; the panel closes in either case.
			if (!string.IsNullOrEmpty(portName_cb.Text))
				Singleton.PortNameDegistir(portName_cb.Text);
			if (int.TryParse(baudRate_tb.Text, out var baudRate))
				Singleton.BaudRateDegistir(baudRate);
			BeginStoryboard(sb);
		}

		private void bilgisayariKapat_lb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the label toggles the checkbox through its own handler.
			bilgisayariKapat_cb.rtg_PreviewMouseLeftButtonDown(null, null);
		}

		#endregion

		#region SD KART FORMATLAMA

		/// <summary>
		/// kullanıcı sd kartı formatlayabilmesi
		/// </summary>
		private async void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			await SdFormat();
		}

		/// <summary>
		/// Sd kartının formatının bozlması durumunda olusan bir hatayı gidermek icin kullandık.
		/// </summary>
		/// <returns></returns>
		private async Task SdFormat()
		{
			MonitorGoster(FindResource("Format").ToString());
			wait_uc.Visibility = Visibility.Visible;

			// The helper's result is cast to SdFormatDurum; any value outside the three cases logs
			// nothing.
			switch ((SdFormatDurum)await YardimciMetotlar.SdFormat())
			{
				case SdFormatDurum.Formatlanamadi:
					MonitorGoster(FindResource("Formatlanamadi").ToString());
					break;
				case SdFormatDurum.Formatlandi:
					MonitorGoster(FindResource("Formatlandi").ToString());
					break;
				case SdFormatDurum.BaglantiYok:
					MonitorGoster(FindResource("Formatlanamadi").ToString());
					MonitorGoster(FindResource("SeriPortAcilamadi").ToString());
					break;
			}

			// After every format attempt, success or not, all lists, resume settings and file info
			// are cleared, so the next update starts from scratch.
			Temizle(TemizleDerinlik.ListeTemizle | TemizleDerinlik.BaslangicTemizle |
					TemizleDerinlik.DosyaBilgiTemizle);
			wait_uc.Visibility = Visibility.Collapsed;
		}

		#endregion

		#region SD KART SERI NO COPYALAMA

		private void SeriNo_lb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a double-click copies the serial number shown in the label.
			if (e.ClickCount == 2)
			{
				Clipboard.SetData(DataFormats.Text, Singleton.SeriNo);
			}
		}
		#endregion

		#region Quick değisiklikleri

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			try
			{
				#region Sayfanin acilisinda yapilan islemler

				// The start button stays disabled until the clearing and saving below have
				// finished.
				guncellemeBaslat_bt.IsEnabled = false;
				_adim = "0";
				versiyon_lb.Text = Title;

				_adim = "1";
				// A freshly opened window always begins with empty lists and a zero resume point.
				Temizle(TemizleDerinlik.ListeTemizle | TemizleDerinlik.BaslangicTemizle |
						TemizleDerinlik.DosyaBilgiTemizle);

				_adim = "2";
				Properties.Settings.Default.Manuel = false;
				Properties.Settings.Default.Save();
				guncellemeBaslat_bt.IsEnabled = true;

				#endregion

				// Returns here while Manuel is false, which the line above has just saved.
				if (!Properties.Settings.Default.Manuel) { _adim = "3"; return; }

				_adim = "4";
				if (!InternetServerKontrol(Properties.Settings.Default.Similator))
				{
					_adim = "5";
					MonitorGoster(FindResource("InternetKontrolEt").ToString());
					_adim = "6";
					guncellemeBaslat_bt.IsEnabled = true;
					_adim = "7";
					localGuncellemeBaslat_bt.IsEnabled = true;
					_adim = "8";
					return;
				}

				_adim = "9";
				// Loads the server version record; the Server1 and Server2 buttons open its
				// SERVER1 and SERVER2 values.
				Singleton.VersiyonDegistir(_ym.GetServer());
				_adim = "10";
				var storyboard = (Storyboard)FindResource("internetUyari1Gel");
				_adim = "11";
				uyari1tb.Text = FindResource("UpdateLocalUyari") + "\r\n" + FindResource("UpdateLocalUyari1");
				_adim = "12";
				BeginStoryboard(storyboard);
				_adim = "13";
				Properties.Settings.Default.Manuel = false;
				_adim = "14";
				Properties.Settings.Default.Save();
				_adim = "15";
			}
			catch (Exception ex)
			{
				if (Properties.Settings.Default.Dil == "tr-TR")
					MessageBox.Show(
						@"SD kartınız ile ilgili sorun olduğundan, lütfen sistemimizde yer alan 'Kart Okuyucu İle Güncelleme' uygulamamızı deneyerek güncellemenizi yapınız. Eğer ki SD kartınız cihazınızın içinde ise distributörünüz ile iletişime geçiniz.-005." +
						ex.Message + "-" + _adim);
				else
					MessageBox.Show(
						@"SD card communication problem! Please try to make SD card update from 'Update with Card Reader' section. If your SD card is not removable please contact with your distributor.-005." +
						ex.Message + "-" + _adim);
				Close();
			}
		}
		#endregion

		#region Rar Methodu

		/// <summary>
		///     Rar dosyasını SD kart belleğinde bulunan temp klasorune cıkartır.
		/// </summary>
		private bool Unrar()
		{
			// GiveDirectoryEntries makes directory entries appear in Entries, so the loop below
			// creates them with CreateDirectory.
			var rar = RarArchive.Open(Singleton.RarPath, RarOptions.GiveDirectoryEntries);
			var dosyaSayisi = rar.Entries.Count;
			var indexNo = 0;

			foreach (var entry in rar.Entries) //Tüm dosyalar
			{
				indexNo++;
				try
				{
					// The entry path is split into folder and name; for example a\b\c.txt gives
					// dosyaAdi c.txt and fullPath TmpYol\a\b\.
					var dosyaAdi = Path.GetFileName(entry.FilePath);
					if (dosyaAdi != null)
					{
						var fullPath = Singleton.TmpYol + "\\" +
									   entry.FilePath.Replace(dosyaAdi, "");
						var anaKlasor = Path.GetFullPath(Singleton.TmpYol + "\\");
						// Entries whose folder or file resolves outside the temp folder are
						// skipped; for example ..\x.txt resolves above TmpYol and is not written.
						if (!Path.GetFullPath(fullPath).StartsWith(anaKlasor, StringComparison.OrdinalIgnoreCase) ||
							!Path.GetFullPath(fullPath + dosyaAdi).StartsWith(anaKlasor, StringComparison.OrdinalIgnoreCase))
							continue;
						if (!Directory.Exists(fullPath))
							Directory.CreateDirectory(fullPath);

						Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
						{
							pb2.Visibility = Visibility.Visible;
							pb2_lb.Visibility = Visibility.Visible;
							// Integer percentage of entries handled; for example entry 3 of 7
							// gives 300/7 = 42.
							pb2.Value = (indexNo * 100) / dosyaSayisi;
							pb2_lb.Text = entry.FilePath;
						}));
						if (entry.IsDirectory)
							Directory.CreateDirectory(fullPath + dosyaAdi);
						else
							entry.WriteToFile(fullPath + dosyaAdi, ExtractOptions.ExtractFullPath | ExtractOptions.Overwrite);
					}
				}
				catch (Exception ex)
				{
					// The first entry that fails stops the extraction; its message appears under
					// pb2, the archive is disposed and false makes Basla abort.
					Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => pb2_lb.Text = ex.Message));
					rar.Dispose();
					return false;
				}
			}

			rar.Dispose();
			return true;
		}

		#endregion

		private void Info_bt_Click(object sender, RoutedEventArgs e)
		{
			var path = Assembly.GetExecutingAssembly().Location.Replace("updater.exe", "");
			// The troubleshooting tool is chosen by language, Turkish or English, and is started
			// only if it is next to this assembly.
			var s = Properties.Settings.Default.Dil == "tr-TR" ? "SdcardTroubleshooting.exe" : "SdcardTroubleshooting_en.exe";
			if (File.Exists(path + s))
				Process.Start(path + s);
		}

		private void localGuncellemeBaslat_bt_Click(object sender, RoutedEventArgs e)
		{
			// Marks the run as local, so Basla asks for an archive file instead of downloading.
			Singleton.DosyaVarDegistir(true);
			guncellemeBaslat_bt_Click(null, null);
		}

		private void İnternetUyariileri1bt_OnClick(object sender, RoutedEventArgs e)
		{
			var storyboard = (Storyboard)FindResource("internetUyari2Gel");
			BeginStoryboard(storyboard);
		}

		private void Server2DownBt_OnClick(object sender, RoutedEventArgs e)
		{
			// Opens the SERVER2 value of the record loaded in Window_ContentRendered;
			// Process.Start hands it to the shell.
			Process.Start(Singleton.Versiyon.SERVER2);
		}

		private void Server1DownBt_OnClick(object sender, RoutedEventArgs e)
		{
			Process.Start(Singleton.Versiyon.SERVER1);
		}

		private void İnternetUyariileri2bt_OnClick(object sender, RoutedEventArgs e)
		{
			// Switches to the local-archive path, closes the warning panel and starts the update
			// at once.
			Singleton.DosyaVarDegistir(true);
			MonitorGoster(FindResource("BilgisayardanYukle").ToString());
			var storyboard = (Storyboard)FindResource("internetUyari2Git");
			BeginStoryboard(storyboard);
			guncellemeBaslat_bt_Click(null, null);
		}

		private void İnternetUyariGeribt_OnClick(object sender, RoutedEventArgs e)
		{
			var storyboard = (Storyboard)FindResource("internetUyari2Geri");
			BeginStoryboard(storyboard);
		}

		private void RmvPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Rmv_rb.IsChecked = true;
		}

		private void UnRmvPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			UnRmv_rb.IsChecked = true;
		}

		private void SelectSdTypeBt_Click(object sender, RoutedEventArgs e)
		{
			var storyboard = (Storyboard) FindResource("TipSecGit");
			BeginStoryboard(storyboard);

			// RemovalSd is true unless the non-removable option is checked; it decides whether
			// failures open the formatter window or ask to format in place.
			Singleton.RemovalSdChange(!(UnRmv_rb.IsChecked == true));
			MonitorGoster((UnRmv_rb.IsChecked == false) ? "Removable Sdcard" : "UnRemovable Sdcard");
		}

		private void formaterAc()
		{
			// The formatter opens as a separate window, and this window closes.
			var frm = new SdFormater();
			frm.Show();
			this.Close();
		}
	}
}
