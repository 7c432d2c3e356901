/*
 * A message dialog that shows the text passed to its constructor and can be dragged by its body.
 * OK sets DialogResult to true, while Close and Cancel both set it to false, so callers can only
 * tell confirm apart from anything else.
 */
using System.Windows;
using System.Windows.Input;

namespace iCon
{
    /// <summary>
    /// Interaktionslogik für wndClosing.xaml
    /// </summary>
    public partial class wndClosing : Window
    {
        #region Constructor

        public wndClosing(string message)
        {
            // Required to initialize variables
            InitializeComponent();

            txtMessage.Text = message;
        }

        #endregion Constructor

        #region MouseDown Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region Button Events
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnAboutCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
