namespace MelveTra._00
{
    /// <summary>
    /// İşlem sürerken gösterilen bekleme çubuğu.
    /// </summary>
    public partial class WaitingBar_uc
    {
        public WaitingBar_uc()
        {
            InitializeComponent();
        }
    }
}
