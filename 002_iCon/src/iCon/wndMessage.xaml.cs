using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace iCon
{
    public partial class wndMessage : Window
    {
        public wndMessage(string message)
        {
            this.InitializeComponent();
            this.txtMessage.Text = message;
            // Insert code required on object creation below this point.
        }

        #region cover_window_handler
        /// <summary>
        /// Move the window, when the left mousebutton is down
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which requires it to have been opened with
            // ShowDialog.
            DialogResult = false;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Hidden keeps the button's layout space. The X button remains and closes the window with
        /// DialogResult false.
        /// </summary>
        public void HideButtons()
        {
            btnAboutOK.Visibility = Visibility.Hidden;
        }
    }
}
