/*
 * Page whose close button offers to open a video, then asks the user to move the device's SD card
 * into the computer and closes its host window; a second button opens the same video directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelveTra._00
{
    /// <summary>
    /// Interaction logic for FormaterManuel.xaml
    /// </summary>
    /// 
    public partial class FormaterManuel : Page
    {
        private void kapat_bt_Click(object sender, RoutedEventArgs e)
        {
            
            // Only Yes opens the video; No goes straight to the SD card instruction.
            if (MessageBox.Show("Videomuzu seyretmek istermisiniz?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=fT4XVSpQkYs");
            }
            // Shown either way and blocks until dismissed, so closing waits for the user.
            MessageBox.Show("Lütfen şimdi Zed-FULL cihazınızdan sd kartınızını çıkartıp, sd kart okuyucu veya adaptörü ile bilgisayarınıza takınız. Yoksa işlem yapılamayacaktır. Eğer bilgisayarınıza takmışsanız 'Tamam' butonuna basınız.");
            // Nothing closes unless the page is the direct content of a Window.
            Window window = this.Parent as Window;
            if (window != null)
                window.Close();
            
        }

        

        private void sonKullanici_rtb_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void server1_btn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=fT4XVSpQkYs");
        }


        public FormaterManuel()
        {
            this.InitializeComponent();
        }
    }
}
