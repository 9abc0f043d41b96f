using System;
using System.Windows;

namespace MelveTra._00
{
    /// <summary>
    /// Güncelleme sunucusunun SERVER1 / SERVER2 bağlantılarından birini seçtirir: Degiskenler.Link
    /// seçilen arşiv bağlantısı, Degiskenler.IP_LINK onun sunucusu olur. Seçim yapılmadan
    /// kapatılırsa ilki kalır.
    /// </summary>
    public partial class ServerSecim
    {
        private readonly SdService.VERSIYON _vers;

        public ServerSecim()
        {
            InitializeComponent();
            _vers = new YardimciMetotlar().GetServer();
            if (_vers != null)
                Sec(_vers.SERVER1);
        }

        private static void Sec(string link)
        {
            Uri uri;
            if (!Uri.TryCreate(link, UriKind.Absolute, out uri))
                return;
            Degiskenler.Link = link;
            Degiskenler.IP_LINK = uri.Host;
        }

        private void server1_btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void server2_btn_Click(object sender, RoutedEventArgs e)
        {
            if (_vers != null)
                Sec(_vers.SERVER2);
            Close();
        }
    }
}
