namespace MelveTra._00.WrapperClasses
{
    /// <summary>
    /// Kart okuyucu ile güncellemenin talimat sayfasını (FormaterManuel) gösteren pencere;
    /// sayfa kendi Kapat butonuyla bu pencereyi kapatır.
    /// </summary>
    public partial class PageGoster
    {
        public PageGoster()
        {
            InitializeComponent();
            Content = new FormaterManuel();
        }
    }
}
