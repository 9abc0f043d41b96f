/*
 * A clickable check box that keeps its state in a nullable field; the IsChecked setter shows the
 * mark only for true, and the left-click handler flips the state through that setter.
 */
using System.Windows;
using System.Windows.Input;

namespace MelveTra._00.MyComponent
{
    /// <summary>
    /// Tıklandıkça işaretlenen / işareti kalkan kutu.
    /// </summary>
    public partial class myCheckBox
    {
        private bool? _isChecked = false;

        public myCheckBox()
        {
            InitializeComponent();
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // Both null and false hide the mark; Hidden keeps its layout space.
                isaret_pt.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// İşareti değiştirir; etiketten null argümanlarla da çağrılır.
        /// </summary>
        public void rtg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Null counts as unchecked, so a click from null sets true.
            IsChecked = IsChecked != true;
        }
    }
}
