using System.Windows;

namespace MelveTra._00
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Başlatan programın verdiği argümanlar (PORT,DIL[,simulator][,turkey]); argüman yoksa null.
        /// </summary>
        public static string[] _args;

        protected override void OnStartup(StartupEventArgs e)
        {
            Dumy.CreateSetting();
            _args = e.Args.Length > 0 ? e.Args : null;
            base.OnStartup(e);
        }
    }
}
