using System.Windows;
using System.Windows.Input;
using Freedb2;

namespace iCon
{
    /// <summary>
    /// Lets the user pick one of several CD database matches. The chosen QueryResult is
    /// listboxCDEntries.SelectedItem after ShowDialog returned true.
    /// </summary>
    public partial class wndSelectCD : Window
    {
        public wndSelectCD(QueryResultCollection results)
        {
            this.InitializeComponent();

            foreach (QueryResult result in results)
            {
                listboxCDEntries.Items.Add(result);
            }
            listboxCDEntries.SelectedIndex = 0;
        }

        /// <summary>
        /// Move the window, when the left mousebutton is down
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (listboxCDEntries.SelectedItem == null)
            {
                return;
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void listboxCDEntries_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnOK_Click(null, null);
        }
    }
}
