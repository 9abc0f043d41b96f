/*
 * Shows a draggable warning window for when there is no internet connection. Once its content has
 * rendered, it applies the saved language, merges the matching string dictionary, fills the text
 * box from the InternetYokUyari resource, and fetches the server addresses that the two server
 * buttons open.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace MelveTra._00
{
    public partial class InternetUyari
    {

        /// <summary>
        /// Stays null until Window_ContentRendered runs, so both server buttons depend on that call
        /// having completed first.
        /// </summary>
        private SdService.VERSIYON _vers;
        private readonly YardimciMetotlar _ym = new YardimciMetotlar();

        public InternetUyari()
        {
            InitializeComponent();
        }

        private void Move_Window(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so the exception is shown
                // in a message box and does not escape the handler.
                DragMove();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void server1_btn_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start passes the string to the shell, which opens it with its default
            // handler, such as a browser for a web address.
            Process.Start(_vers.SERVER1);
        }

        private void server2_btn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_vers.SERVER2);
        }

        private void tamam_btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

            var ci = new CultureInfo(Properties.Settings.Default.Dil);
            // This sets only the thread's formatting culture; the visible text comes from the
            // dictionary merged next.
            Thread.CurrentThread.CurrentCulture = ci;
            DilDosyasıSec();
            // The resource stores line breaks as literal backslash sequences, which are turned
            // into real CR and LF characters here.
            var s = FindResource("InternetYokUyari").ToString().Replace("\\r", "\r").Replace("\\n", "\n");
            // Clearing first keeps a repeated render from adding a second paragraph.
            rt2.Document.Blocks.Clear();
            rt2.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(s)));
            _vers = _ym.GetServer();
        }

        private void DilDosyasıSec()
        {
            var rd = new ResourceDictionary();
            // Any language code not listed falls to the default case and loads the neutral
            // StringResource.xaml.
            switch (Properties.Settings.Default.Dil)
            {
                case "cs-CZ":
                    rd.Source = new Uri("..\\Resources\\StringResource.cs-CZ.xaml", UriKind.Relative);
                    break;
                case "el-GR":
                    rd.Source = new Uri("..\\Resources\\StringResource.el-GR.xaml", UriKind.Relative);
                    break;
                case "en-US":
                    rd.Source = new Uri("..\\Resources\\StringResource.en-US.xaml", UriKind.Relative);
                    break;
                case "es-ES":
                    rd.Source = new Uri("..\\Resources\\StringResource.es-ES.xaml", UriKind.Relative);
                    break;
                case "it-IT":
                    rd.Source = new Uri("..\\Resources\\StringResource.it-IT.xaml", UriKind.Relative);
                    break;
                case "pl":
                    rd.Source = new Uri("..\\Resources\\StringResource.pl.xaml", UriKind.Relative);
                    break;
                case "pt-PT":
                    rd.Source = new Uri("..\\Resources\\StringResource.pt-PT.xaml", UriKind.Relative);
                    break;
                case "ru-RU":
                    rd.Source = new Uri("..\\Resources\\StringResource.ru-RU.xaml", UriKind.Relative);
                    break;
                case "tr-TR":
                    rd.Source = new Uri("..\\Resources\\StringResource.tr-TR.xaml", UriKind.Relative);
                    break;
                default:
                    rd.Source = new Uri("..\\Resources\\StringResource.xaml", UriKind.Relative);
                    break;
            }
            // The dictionary is merged into the window's own resources, so the FindResource call
            // that follows resolves the localized key.
            Resources.MergedDictionaries.Add(rd);
        }
    }
}
